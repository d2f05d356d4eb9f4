namespace ZenleNix.Client.SQL
{
    /// <summary>
    /// The system database: one row for each service start and stop and each power resume and
    /// suspend, in the table system (type INT, comment TEXT, date_created DATETIME).
    /// </summary>
    public class SystemDB_Base : DB_Base
    {
        public const string TABLE_SYSTEM = "system";

        public enum EventType
        {
            ServiceStart = 1,
            ServiceStop = 2,
            PowerResume = 3,
            PowerSuspend = 4
        }

        public static string Filename
        {
            get { return Config.SYSTEMDB_FILENAME; }
        }

        public SystemDB_Base(bool readOnly) : base(Filename, readOnly)
        {
        }
    }
}
