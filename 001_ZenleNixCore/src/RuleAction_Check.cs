/*
 * Sorts RuleAction values into allowed, blocked, filtered or none through extension methods, each
 * comparing the value against a fixed set of members, so a member left out of every set makes all
 * four return false.
 */
namespace ZenleNix.Core
{
	/// <summary>
	///  A helper class for RuleAction that can help coallesce "Allow" or "Block" or etc sets.
	/// </summary>
	public static class RuleAction_Check
	{
		public static bool IsAllowed ( this RuleAction ruleAction )
		{
			return 
			
				ruleAction == RuleAction.AllowedByProcess ||
				ruleAction == RuleAction.AllowedByRule ||
				ruleAction == RuleAction.AllowedBySettingToAllowSSL;
			
		}

		/// <summary>
		/// Blocked covers setting-driven outcomes as well as process and rule matches, mirroring
		/// IsAllowed.
		/// </summary>
		public static bool IsBlocked ( this RuleAction ruleAction )
		{
			return 
			
				ruleAction == RuleAction.BlockedByProcess ||
				ruleAction == RuleAction.BlockedByRule ||
				ruleAction == RuleAction.BlockedBySettingToBlockSSL ||
				ruleAction == RuleAction.BlockedBySettingToBlockUnknown;
		}

		public static bool IsFiltered ( this RuleAction ruleAction )
		{
			return 
				
				ruleAction == RuleAction.FilteredByRule;
		}

		public static bool IsNone ( this RuleAction ruleAction )
		{
			return
			
				ruleAction == RuleAction.None;
		}
	}
}
