using System;
using ZenleNix.Client.SQL;
using ZenleNix.Core;
using ZenleNix.Client.Helper;

namespace ZenleNix.Client
{
    /// <summary>
    /// Configuration info for what to show in log watcher (log tab)
    /// </summary>
	public class LogWatcherParameters
	{
		/// <summary>
		/// Text filter for the entries shown in the log tab; empty shows all.
		/// </summary>
		public string filter = "";
        public TimeSpanSelected timeSpanSelected = null;

        //those bools actually contradict each other
        public bool logNone = true; //host approved or denied automatically or manually (no rules)
        public bool logAllowed = true; //is host approved, by a rule
		public bool logBlocked = true; //is host denied, by rule or unknown hosts
		public bool logFiltered = true; //special filter page for allowed host (from a rule)
        public bool logUnknownBlocked = true; //hosts/requests which had no matching rules

        public LogWatcherParameters(TimeSpanSelected.Range range = TimeSpanSelected.Range.All)
        {
            timeSpanSelected = new TimeSpanSelected(range);
        }

	}//end class
}
