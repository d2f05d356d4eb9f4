using System;
using System.Collections.Generic;
using System.Data.SQLite;
using ZenleNix.Core;
using ZenleNix.Core.XmlHelper;

namespace ZenleNix.Client.SQL
{
    /// <summary>
    /// Reads the rule database back into objects. A database that does not exist yet reads as
    /// empty. Rules are linked to the categories and sources already in Globals, so those are read
    /// first (Globals.Init does so).
    /// </summary>
    public class RuleDB_Reader : RuleDB_Base
    {
        public RuleDB_Reader() : base(true)
        {
        }

        public List<Category> GetCategoriesFromDB()
        {
            return Read("SELECT * FROM category", reader =>
            {
                var category = new Category(SafeGetGUID(reader, "guid"), SafeGetString(reader, "name"), SafeGetString(reader, "comment"));
                category.CategoryType = (Category.RootType)SafeGetLong(reader, "type");
                category.Enabled = SafeGetBoolWithNull(reader, "enabled") == true;
                return SetDates(category, reader);
            });
        }

        /// <summary>
        /// A NULL schedule is a manual one; any other is the XML that RuleDB_Writer stored.
        /// </summary>
        public List<Source> GetSourcesFromDB()
        {
            return Read("SELECT * FROM source", reader =>
            {
                var source = new Source(SafeGetGUID(reader, "guid"), SafeGetBoolWithNull(reader, "enabled") == true, SafeGetString(reader, "name"), SafeGetString(reader, "sourcepath"), SafeGetString(reader, "comment"), (Source.CreatorType)SafeGetLong(reader, "type"), (Source.Owner)SafeGetLong(reader, "owner"));
                source.SourceFormat = (int)SafeGetLong(reader, "format");
                source.SourceStorageLocation = (Source.StorageLocation)SafeGetLong(reader, "storagelocation");
                source.Public = SafeGetBoolWithNull(reader, "public") == true;
                string schedule = SafeGetString(reader, "schedule");
                if (schedule != null)
                    source.SourceSchedule = new XmlSerializerHelper<Source.Schedule>().FromXML(schedule);
                return SetDates(source, reader);
            });
        }

        public List<Rule> GetRulesFromDB()
        {
            var processesOfRule = new Dictionary<Guid, List<Guid>>();
            foreach (var link in Read("SELECT * FROM rule2process", reader => new KeyValuePair<Guid, Guid>(SafeGetGUID(reader, "rule_guid"), SafeGetGUID(reader, "process_guid"))))
            {
                if (!processesOfRule.ContainsKey(link.Key))
                    processesOfRule[link.Key] = new List<Guid>();
                processesOfRule[link.Key].Add(link.Value);
            }

            return Read("SELECT * FROM rule", reader =>
            {
                var rule = new Rule();
                rule.Guid = SafeGetGUID(reader, "guid");
                rule.Pattern = SafeGetString(reader, "pattern");
                rule.IsRegEx = SafeGetBoolWithNull(reader, "isregex");
                rule.Action = (RuleAction)SafeGetLong(reader, "action");
                rule.Comment = SafeGetString(reader, "comment");
                rule.Enabled = SafeGetBoolWithNull(reader, "enabled");
                rule.Category_Guid = SafeGetGUID(reader, "category_guid");
                rule.Category = Globals.Categories.GetByGUID(rule.Category_Guid);
                rule.Source_Guid = SafeGetGUID(reader, "source_guid");
                rule.Source = Globals.Sources.GetByGUID(rule.Source_Guid);
                if (processesOfRule.ContainsKey(rule.Guid))
                    rule.Process_Guid_List = processesOfRule[rule.Guid];
                return SetDates(rule, reader);
            });
        }

        public List<Process> GetProcessesFromDB()
        {
            return Read("SELECT * FROM process", reader =>
            {
                Version version;
                Version.TryParse(SafeGetString(reader, "version"), out version);
                var process = new Process(SafeGetString(reader, "path") ?? "", SafeGetString(reader, "productname") ?? "", SafeGetString(reader, "description") ?? "", version ?? new Version());
                process.Guid = SafeGetGUID(reader, "guid");
                process.Enabled = SafeGetBoolWithNull(reader, "enabled");
                return SetDates(process, reader);
            });
        }

        /// <summary>
        /// Date_Created first: its setter also sets Date_LastModified.
        /// </summary>
        private static T SetDates<T>(T item, SQLiteDataReader reader) where T : Base<T>
        {
            item.Date_Created = SafeGetDateTime(reader, "date_created");
            item.Date_LastModified = SafeGetDateTime(reader, "date_lastmodified");
            return item;
        }
    }
}
