using System;
using System.Data.SQLite;

namespace ZenleNix.Client.SQL
{
    /// <summary>
    /// Adds the rows that SystemDB_Reader reads; the first row creates the database and its table,
    /// as the service logs its start before any other database is set up.
    /// </summary>
    public class SystemDB_Writer : SystemDB_Base
    {
        /// <summary>
        /// Watcher on the database file; each write pauses it.
        /// </summary>
        public static FileWatcher FileWatcher = new FileWatcher();

        public SystemDB_Writer() : base(false)
        {
        }

        public void InsertServiceStart(DateTime time)
        {
            Insert(EventType.ServiceStart, time, "");
        }

        public void InsertServiceStop(DateTime time, string cause)
        {
            Insert(EventType.ServiceStop, time, cause);
        }

        public void InsertPowerResume(DateTime time, string status)
        {
            Insert(EventType.PowerResume, time, status);
        }

        public void InsertPowerSuspend(DateTime time, string status)
        {
            Insert(EventType.PowerSuspend, time, status);
        }

        private void Insert(EventType type, DateTime time, string comment)
        {
            using (PauseFileWatcher pause = new PauseFileWatcher(FileWatcher))
            {
                if (Connection == null)
                    CreateDatabase();
                if (!TableExists(TABLE_SYSTEM))
                    new SQLiteCommand("CREATE TABLE system (type INT, comment TEXT, date_created DATETIME)", Connection).ExecuteNonQuery();

                using (SQLiteCommand command = new SQLiteCommand("INSERT INTO system (type, comment, date_created) VALUES (@type, @comment, @date_created)", Connection))
                {
                    command.Parameters.Add(new SQLiteParameter("@type", (int)type));
                    command.Parameters.Add(new SQLiteParameter("@comment", comment));
                    command.Parameters.Add(new SQLiteParameter("@date_created", time.ToUniversalTime()));
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
