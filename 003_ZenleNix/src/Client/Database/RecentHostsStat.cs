/*
 * Holds traffic figures for one host: last access time, bytes in and out beside separate running
 * totals, a request count and the RuleAction recorded for it. Every property reads and writes its
 * field directly, so nothing keeps the counts non-negative or keeps BytesIn within TotalBytesIn;
 * callers set each value.
 */
using System;
using ZenleNix.Core;

namespace ZenleNix.Client.Database {
    public class RecentHostsStat {
        private string host;
        private DateTime lastAccess;
        /// <summary>
        /// Unlike HitStat, these byte counts are plain long, so an unset value reads as zero rather
        /// than null.
        /// </summary>
        private long bytesIn;
        private long bytesOut;
        /// <summary>
        /// Kept apart from BytesIn and BytesOut; the class never adds one to the other.
        /// </summary>
        private long totalBytesIn;
        private long totalBytesOut;
        private long requests;
        /// <summary>
        /// RuleAction comes from ZenleNix.Core, which is why that namespace is imported.
        /// </summary>
        private RuleAction accessType;
        
        public string Host {
            get {
                return host;
            }
            set {
                host = value;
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
        
        public long BytesIn {
            get {
                return bytesIn;
            }
            set {
                bytesIn = value;
            }
        }
        
        public long BytesOut {
            get {
                return bytesOut;
            }
            set {
                bytesOut = value;
            }
        }
        
        public long TotalBytesIn {
            get {
                return totalBytesIn;
            }
            set {
                totalBytesIn = value;
            }
        }
        
        public long TotalBytesOut {
            get {
                return totalBytesOut;
            }
            set {
                totalBytesOut = value;
            }
        }
        
        public long Requests {
            get {
                return requests;
            }
            set {
                requests = value;
            }
        }
        
        public RuleAction AccessType {
            get {
                return accessType;
            }
            set {
                accessType = value;
            }
        }
    }
}
