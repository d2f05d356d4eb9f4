namespace ZenleNix.Client.Database {
    /// <summary>
    /// Request counts per outcome and the bytes moved since the service started, as the overview
    /// shows them.
    /// </summary>
    public class AccessStats {
        public long AllowedHosts { get; set; }
        public long BlockedHosts { get; set; }
        public long AllowedByProcesses { get; set; }
        public long BlockedByProcesses { get; set; }
        public long None { get; set; }
        public long UnknownBlocked { get; set; }
        public long Filtered { get; set; }
        public long Processes { get; set; }
        public long BytesIn { get; set; }
        public long BytesOut { get; set; }
    }
}
