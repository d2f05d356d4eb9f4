using System;
using System.Data.SQLite;

namespace ZenleNix.Client.SQL
{
    /// <summary>
    /// The times of the last rows of each kind; null while there is none.
    /// </summary>
    public class SystemDB_Reader : SystemDB_Base
    {
        public SystemDB_Reader() : base(true)
        {
        }

        public DateTime? GetLastStartTime()
        {
            return GetLastTime(EventType.ServiceStart);
        }

        public DateTime? GetLastStopTime()
        {
            return GetLastTime(EventType.ServiceStop);
        }

        public DateTime? GetLastResumeTime()
        {
            return GetLastTime(EventType.PowerResume);
        }

        private DateTime? GetLastTime(EventType type)
        {
            if (Connection == null || !TableExists(TABLE_SYSTEM))
                return null;

            var times = Read("SELECT date_created FROM system WHERE type = @type ORDER BY rowid DESC LIMIT 1", reader => (DateTime?)SafeGetDateTime(reader, "date_created"), new SQLiteParameter("@type", (int)type));
            return times.Count > 0 ? times[0] : null;
        }
    }
}
