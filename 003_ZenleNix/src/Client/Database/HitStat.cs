/*
 * Holds hit figures for one Guid: a hit count, optional byte totals in each direction and the time
 * of the last access. Each property reads and writes its field directly, with no checks or derived
 * values.
 */
using System;

namespace ZenleNix.Client.Database {
    public class HitStat {
        private Guid guid;
        private long hits;
        /// <summary>
        /// Nullable, so a record can carry a hit count with no byte figure; null here is distinct
        /// from zero.
        /// </summary>
        private System.Nullable<long> bytesIn;
        private System.Nullable<long> bytesOut;
        private DateTime lastAccess;
        
        public Guid Guid {
            get {
                return guid;
            }
            set {
                guid = value;
            }
        }
        
        public long Hits {
            get {
                return hits;
            }
            set {
                hits = value;
            }
        }
        
        public System.Nullable<long> BytesIn {
            get {
                return bytesIn;
            }
            set {
                bytesIn = value;
            }
        }
        
        public System.Nullable<long> BytesOut {
            get {
                return bytesOut;
            }
            set {
                bytesOut = value;
            }
        }
        
        public DateTime LastAccess {
            get {
                return lastAccess;
            }
            set {
                lastAccess = value;
            }
        }
    }
}
