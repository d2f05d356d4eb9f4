namespace ZenleNix.Core
{
	/// <summary>
	/// The outcome of a rule or of a request check. Stored as INT (rule.action, log.accesstype).
	/// The parts spell one outcome several ways; names of one meaning share one value.
	/// </summary>
	public enum RuleAction
	{
		Default = 0,
		None = 0,
		ObjectNotFound = 0,
		Unknown = 0,

		AllowedHost = 1,
		Allowed = 1,
		Allow = 1,
		AllowedByRule = 1,
		Rule_Allowed = 1,

		BlockedHost = 2,
		Blocked = 2,
		Block = 2,
		BlockedByRule = 2,
		Rule_Blocked = 2,

		FilteredHost = 3,
		Filtered = 3,
		FilteredByRule = 3,
		Rule_FilterList = 3,

		AllowedByProcess = 4,
		Process_Allowed = 4,
		Allow_ByUser = 4,

		BlockedByProcess = 5,
		Process_Blocked = 5,
		Block_ByUser = 5,

		AllowedBySettingToAllowSSL = 6,
		Allow_Default = 6,

		BlockedBySettingToBlockSSL = 7,
		BlockedByHTTPS = 7,
		Block_Default = 7,

		BlockedBySettingToBlockUnknown = 8,
		BlockedUnknown = 8,
		Block_UnknownDomain = 8,

		Ask = 9,
		ExecutableAllowed = 10,
		BlockDownload = 11
	}
}
