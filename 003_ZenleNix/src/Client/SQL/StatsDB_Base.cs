namespace ZenleNix.Client.SQL
{
    /// <summary>
    /// The statistics database; StatsDB_Writer creates its tables, StatsDB_Reader reads them.
    /// </summary>
    public class StatsDB_Base : DB_Base
    {
        public static string Filename
        {
            get { return Config.STATSDB_FILENAME; }
        }

        public StatsDB_Base(bool readOnly) : base(Filename, readOnly)
        {
        }

        protected bool IsDatabaseExisting()
        {
            return DatabaseExists();
        }
    }
}
