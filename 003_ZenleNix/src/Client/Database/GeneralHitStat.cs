using System;

namespace ZenleNix.Client.Database {
    /// <summary>
    /// Hits of one rule from the stats log, split by outcome.
    /// </summary>
    public class GeneralHitStat {
        public Guid RuleGuid { get; set; }
        public DateTime LastAccessed { get; set; }
        public long HitsAllowed { get; set; }
        public long HitsBlocked { get; set; }

        public long Hits {
            get {
                return HitsAllowed + HitsBlocked;
            }
        }
    }
}
