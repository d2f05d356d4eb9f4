using System.Collections.Generic;
using ZenleNix.Client.Database;
using ZenleNix.Client.SQL;
using ZenleNix.Core;
using ZenleNix.Client.Helper;

namespace ZenleNix.Client
{
	/// <summary>
	/// This class is used to contain the lists of rules which are expensive to read from DB all the time, but 
	/// are used heavily, for checking hosts and url.
	/// Globals.Init() must be called once before any proxy implementation uses globals. The GUIs wll need to 
	/// refresh the lists as needed.
	/// </summary>
	public static class Globals
	{
		/// <summary>
		/// How many regex instances are kept in the cache.
		/// </summary>
		public const int REGEX_CACHESIZE = 1000; //how many regex instances are to be cached 

		/// <summary>
		/// Load categories, sources and rules from DB. 
		/// Needs to be called before anything else
		/// </summary>
		public static void Init()
		{
			// Categories and sources are loaded before rules and processes.
			Categories.Init();
			Sources.Init();
			Rules.Init();
			Processes.Init();
		}

		#region Accessors and Lists

		/// <summary>
		/// Each of these looks the entry up by its fixed GUID on every call; nothing is cached
		/// here.
		/// </summary>
		public static Category DefaultCategory
		{
			get { return Categories.GetByGUID(Category.DefaultCategoryGUID); }
		}

		public static Source DefaultSource
		{
			get { return Sources.GetByGUID(Source.DefaultSourceGUID); }
		}

		public static Source UserTrainingSource
		{
			get { return Sources.GetByGUID(Source.UserTrainingSourceGUID); }
		}

		public static Source AutomaticLearningSource
		{
			get { return Sources.GetByGUID(Source.AutomaticLearningSourceGUID); }
		}

		public static CategoryList Categories = new CategoryList();
		public static SourceList Sources = new SourceList();
		public static RuleList Rules = new RuleList();
		public static ProcessList Processes = new ProcessList();

		//This is cached until the next save of stats data, then it is cleared 
		//and refilled with stat info from DB
		public static List<HitStat> ProcessHitStats = new List<HitStat>();			//[processGuid]

		#endregion Accessors and Lists

	}//end class
}
