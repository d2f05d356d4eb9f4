namespace ZenleNix.Client.SQL
{
    /// <summary>
    /// The rule database: rules, categories, sources, processes and the rule2process links.
    /// </summary>
    public class RuleDB_Base : DB_Base
    {
        public const string TABLE_RULE = "rule";
        public const string TABLE_CATEGORY = "category";
        public const string TABLE_SOURCE = "source";
        public const string TABLE_RULE2PROCESS = "rule2process";
        public const string TABLE_PROCESS = "process";

        public static string Filename
        {
            get { return Config.RULEDB_FILENAME; }
        }

        public RuleDB_Base(bool readOnly) : base(Filename, readOnly)
        {
        }
    }
}
