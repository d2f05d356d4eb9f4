using System;

namespace ZenleNix.Client.Database {
    /// <summary>
    /// Hits of the rules of one category, summed from their GeneralHitStats.
    /// </summary>
    public class CategoryHitStat {
        public Guid CategoryGUID { get; set; }
        public long HitsAllowed { get; set; }
        public long HitsBlocked { get; set; }
        public DateTime LastAccess { get; set; }

        public long Hits {
            get {
                return HitsAllowed + HitsBlocked;
            }
        }
    }
}
