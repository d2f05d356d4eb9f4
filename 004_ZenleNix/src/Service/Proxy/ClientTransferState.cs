namespace ZenleNix.Service.Proxy
{
    using ZenleNix.Client.Database;
    using System;
    using ZenleNix.Client;

    public class ClientTransferState
    {
        /// <summary>
        /// Each transfer gets a new guid in the constructor. That guid is the key joining its log
        /// row to its traffic entries.
        /// </summary>
        public Guid Guid = System.Guid.Empty;
        public string Request { get; set; }
        public string Response { get; set; }

        public ClientTransferState()
        {
            Guid = System.Guid.NewGuid();
        }

        public void WriteBytesOut(Int64 BytesOut, string request)
        {
            // When header logging is off, an empty string is passed, and the writer then leaves
            // the request column untouched.
            StatsDB.Logger.LogOutgoingTraffic(Guid, BytesOut, Config.Settings.LogHttpHeaders ? request : "");

        }

        public void WriteBytesIn(Int64 BytesIn, string response)
        {
            StatsDB.Logger.LogIncomingTraffic(Guid, BytesIn, Config.Settings.LogHttpHeaders ? response : "");

        }


    }
}
