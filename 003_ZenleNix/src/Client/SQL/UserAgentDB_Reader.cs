using System.Collections.Generic;
using ZenleNix.Core;

namespace ZenleNix.Client.SQL
{
    /// <summary>
    /// Reads the user agent database, table useragent (guid, pattern, name, version, comment,
    /// blocked). Nothing in the programs writes it; without the file or the table the list is
    /// empty. The reader closes its connection after reading, as its caller does not dispose it.
    /// </summary>
    public class UserAgentDB_Reader : DB_Base
    {
        public UserAgentDB_Reader() : base(Config.USERAGENTDB_FILENAME, true)
        {
        }

        public IEnumerable<UserAgent> GetUserAgents()
        {
            try
            {
                if (Connection == null || !TableExists("useragent"))
                    return new List<UserAgent>();

                return Read("SELECT * FROM useragent", reader =>
                {
                    var userAgent = new UserAgent(SafeGetGUID(reader, "guid"), SafeGetString(reader, "pattern"), SafeGetString(reader, "name"), SafeGetString(reader, "version"), SafeGetString(reader, "comment"));
                    userAgent.Blocked = SafeGetBoolWithNull(reader, "blocked") == true;
                    return userAgent;
                });
            }
            finally
            {
                Dispose();
            }
        }
    }
}
