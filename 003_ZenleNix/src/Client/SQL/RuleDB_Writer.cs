/*
 * Writes the in-memory rules, categories, sources and processes into the SQLite rule database, and
 * creates its tables on first use. Init must run first: it creates the database when Connection is
 * null, then adds any missing table, seeding a default category and three default sources. Each
 * batch insert or delete method takes the static writeToDBLock and wraps its work in a
 * PauseFileWatcher scope on the shared FileWatcher. It then runs every statement of the batch in
 * one transaction on a single reused command. Insert methods choose between INSERT and UPDATE by
 * looking up the item's guid in the Globals collections, not in the database, and the single-item
 * Insert, Update and Delete wrappers all funnel into these batch methods.
 */
using log4net;
using ZenleNix.Client.Helper;
using ZenleNix.Core;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Xml.Serialization;
using ZenleNix.Core.XmlHelper;

namespace ZenleNix.Client.SQL
{
    public class RuleDB_Writer : RuleDB_Base
    {
        /// <summary>
        /// Static, so it is shared by every RuleDB_Writer instance; all batch insert and delete
        /// methods take it, so their transactions run one at a time within the process.
        /// </summary>
        public static readonly object writeToDBLock = new object();
        /// <summary>
        /// One watcher shared by all instances; batch writes and schema creation each wrap their
        /// work in a PauseFileWatcher scope built on it.
        /// </summary>
        public static FileWatcher FileWatcher = new FileWatcher();

        public RuleDB_Writer() : base(false)
        {
        }

        /// <summary>
        /// Stamps a new last-modified time and forces the update path, so the row is rewritten even
        /// if the copy in Globals already carries the same or a newer time. A guid not found in
        /// Globals.Processes is inserted instead.
        /// </summary>
        public void UpdateProcess(Process item)
        {
            item.SetLastModified();
            List<Process> listItem = new List<Process>();
            listItem.Add(item);
            InsertProcesses(listItem, true);
        }

        /// <summary>
        /// Returns true when DeleteProcesses reports one item handled; that count is of list
        /// entries looped over, not rows matched, so a guid with no row still yields true.
        /// </summary>
        public bool DeleteProcess(Process item)
        {
            List<Process> listItem = new List<Process>();
            listItem.Add(item);
            return (DeleteProcesses(listItem) == 1);
        }

        /// <summary>
        /// Deletes one process row per list entry by case-insensitive guid match, inside a single
        /// transaction. Returns the number of entries processed; an empty list returns 0 without
        /// taking the lock or opening a transaction.
        /// </summary>
        public int DeleteProcesses(List<Process> ProcessList)
        {
            int result = 0;
            if (ProcessList.Count > 0)
            {
                lock (writeToDBLock)
                {
                    // Usings are disposed in reverse order: the transaction first, which rolls
                    // back if a statement threw before Commit, then the command, then the watcher
                    // pause, so the pause spans the whole commit.
                    using (PauseFileWatcher pause = new PauseFileWatcher(FileWatcher))
                    using (SQLiteCommand command = new SQLiteCommand(Connection))
                    using (SQLiteTransaction dbTransaction = Connection.BeginTransaction())
                    {
                        foreach (Process process in ProcessList)
                        {
                            // COLLATE NOCASE makes the guid comparison ignore case, so a row
                            // stored with upper-case hex still matches the lower-case text that
                            // Guid.ToString() produces.
                            command.CommandText = "DELETE FROM process WHERE guid = @guid COLLATE NOCASE";
                            command.Parameters.Add(new SQLiteParameter("@guid", process.Guid.ToString()));
                            command.ExecuteNonQuery();

                            Log.Debug("DB: Deleting Process '{0}' (Guid {1})", process.Path, process.Guid);

                            result++;
                        }
                        // Commit runs once after the loop, so either every listed process is
                        // deleted or, if an exception escapes, none are.
                        dbTransaction.Commit();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Uses the non-forced path: an existing process is rewritten only if this item's
        /// Date_LastModified is later than that of the copy in Globals.Processes.
        /// </summary>
        public void InsertProcess(Process item)
        {
            List<Process> listItem = new List<Process>();
            listItem.Add(item);
            InsertProcesses(listItem);
        }

        /// <summary>
        /// Upserts processes in one transaction and returns how many were written; skipped items
        /// are not counted. The Globals.Processes entry with the same guid chooses the path: no
        /// entry means INSERT, an older entry or forceUpdate means UPDATE, and otherwise the item
        /// is skipped. Example: Globals holds 10:00 and the item has 10:05, so it is updated; both
        /// at 10:00 with forceUpdate false means it is skipped and result stays unchanged.
        /// </summary>
        public int InsertProcesses(List<Process> ProcessList, bool forceUpdate = false)
        {
            if (ProcessList.Count == 0)
                return 0;

            Process oldProcess;
            int result = 0;
            lock (writeToDBLock)
            {
                using (PauseFileWatcher pause = new PauseFileWatcher(FileWatcher))
                using (SQLiteCommand command = new SQLiteCommand(Connection))
                using (SQLiteTransaction dbTransaction = Connection.BeginTransaction())
                {
                    foreach (Process process in ProcessList)
                    {
                        oldProcess = Globals.Processes.Find(process.Guid);

                        if (oldProcess != null)
                        {
                            // Strictly later: an equal timestamp without forceUpdate counts as
                            // unchanged.
                            if (oldProcess.Date_LastModified < process.Date_LastModified || forceUpdate)
                            {
                                command.CommandText = "UPDATE process SET image = @image, path = @path, productname = @productname, description = @description, version = @version, enabled = @enabled, date_lastmodified = @date_lastmodified WHERE guid = @guid COLLATE NOCASE";

                                Log.Debug("DB: Updating Process '{0}' (Guid {1})", process.Path, process.Guid);
                            }
                            else
                            {
                                // A skipped item binds no parameters and is not added to result.
                                continue;
                            }
                        }
                        else
                        {
                            // date_created comes from the item's Date_LastModified, so a new row
                            // starts with equal created and modified times; it is set only here,
                            // never on update.
                            command.CommandText = "INSERT INTO process (guid, image, path, productname, description, version, enabled, date_created, date_lastmodified) VALUES (@guid, @image, @path, @productname, @description, @version, @enabled, @date_created, @date_lastmodified)";
                            command.Parameters.Add(new SQLiteParameter("@date_created", process.Date_LastModified.ToUniversalTime()));

                            Log.Debug("DB: Inserting Process '{0}' (Guid {1})", process.Path, process.Guid);
                        }

                        command.Parameters.Add(new SQLiteParameter("@guid", process.Guid.ToString()));
                        // The image and path columns both receive process.Path.
                        command.Parameters.Add(new SQLiteParameter("@image", process.Path));
                        command.Parameters.Add(new SQLiteParameter("@path", process.Path));
                        command.Parameters.Add(new SQLiteParameter("@productname", process.ProductName));
                        command.Parameters.Add(new SQLiteParameter("@description", process.Description));
                        command.Parameters.Add(new SQLiteParameter("@version", process.Version));
                        command.Parameters.Add(new SQLiteParameter("@enabled", process.Enabled));
                        // Times are stored in UTC; for example, 14:00 local time at UTC+2 is
                        // written as 12:00.
                        command.Parameters.Add(new SQLiteParameter("@date_lastmodified", process.Date_LastModified.ToUniversalTime()));

                        command.ExecuteNonQuery();

                        result++;
                    }

                    dbTransaction.Commit();
                }
            }
            return result;
        }

        /// <summary>
        /// Must run before any other write: it creates the database when Connection is null, then
        /// creates whatever tables are still missing. Calling it again on an existing database only
        /// re-checks the tables and seeds nothing new.
        /// </summary>
        public void Init()
        {
            if (Connection == null)
            {
                CreateDB();
            }
            CheckAndCreateTables();
        }

        /// <summary>
        /// Runs CreateDatabase inside a PauseFileWatcher scope on the shared FileWatcher, so the
        /// database file is created within that scope.
        /// </summary>
        private void CreateDB()
        {
            using (PauseFileWatcher pause = new PauseFileWatcher(FileWatcher))
            {
                Log.Debug("Init RuleDB");
                CreateDatabase();
            }
        }

        /// <summary>
        /// Creates each of the five tables only when TableExists reports it missing, so existing
        /// tables are never dropped or altered. Text key columns use COLLATE NOCASE so that guid
        /// and name comparisons ignore case.
        /// </summary>
        private void CheckAndCreateTables()
        {
            using (PauseFileWatcher pause = new PauseFileWatcher(FileWatcher))
            {
            if (!TableExists(TABLE_RULE))
            {
                using (SQLiteCommand command = new SQLiteCommand("CREATE TABLE rule (guid TEXT COLLATE NOCASE, pattern TEXT COLLATE NOCASE, isregex INT, action INT, comment TEXT, enabled INT, category_guid TEXT COLLATE NOCASE, source_guid TEXT COLLATE NOCASE, date_created DATETIME, date_lastmodified DATETIME)", Connection))
                    command.ExecuteNonQuery();
            }

            if (!TableExists(TABLE_CATEGORY))
            {
                using (SQLiteCommand command = new SQLiteCommand("CREATE TABLE category (guid TEXT COLLATE NOCASE, name TEXT COLLATE NOCASE, type INT, comment TEXT, enabled INT, date_created DATETIME, date_lastmodified DATETIME)", Connection))
                    command.ExecuteNonQuery();

                // Seeding happens only when the category table has just been created, so a
                // database that already has the table keeps its own rows. InsertCategory takes the
                // lock, opens its own transaction and starts a nested PauseFileWatcher scope
                // inside the one held here.
                InsertCategory(new Core.Category(Core.Category.DefaultCategoryGUID, "", ""));
            }

            if (!TableExists(TABLE_SOURCE))
            {
                using (SQLiteCommand command = new SQLiteCommand("CREATE TABLE source (guid TEXT COLLATE NOCASE, name TEXT COLLATE NOCASE, format INT, storagelocation INT, sourcepath TEXT COLLATE NOCASE, type INT, owner INT, comment TEXT, enabled INT, public INT, schedule TEXT, date_created DATETIME, date_lastmodified DATETIME)", Connection))
                    command.ExecuteNonQuery();

                // The three built-in sources are created only when the source table is new, each
                // with the flag true, empty strings, CreatorType.Manual and Owner.Global. Each one
                // goes through InsertSource in its own transaction.
                InsertSource(new Source(Source.DefaultSourceGUID, true, "", "", "", Source.CreatorType.Manual, Source.Owner.Global));
                InsertSource(new Source(Source.UserTrainingSourceGUID, true, "", "", "", Source.CreatorType.Manual, Source.Owner.Global));
                InsertSource(new Source(Source.AutomaticLearningSourceGUID, true, "", "", "", Source.CreatorType.Manual, Source.Owner.Global));
            }

            // rule2process links rules to processes by guid; InsertProcessesForRule and
            // DeleteRules keep it in step with the rule table.
            if (!TableExists(TABLE_RULE2PROCESS))
            {
                using (SQLiteCommand command = new SQLiteCommand("CREATE TABLE rule2process (rule_guid TEXT COLLATE NOCASE, process_guid TEXT COLLATE NOCASE)", Connection))
                    command.ExecuteNonQuery();
            }

            if (!TableExists(TABLE_PROCESS))
            {
                using (SQLiteCommand command = new SQLiteCommand("CREATE TABLE process (guid TEXT COLLATE NOCASE, image TEXT COLLATE NOCASE, path TEXT COLLATE NOCASE, productname TEXT COLLATE NOCASE, description TEXT COLLATE NOCASE, version TEXT COLLATE NOCASE, enabled INT, date_created DATETIME, date_lastmodified DATETIME)", Connection))
                    command.ExecuteNonQuery();
            }
            }
        }

        private void CleanUp(string table)
        {
            using (PauseFileWatcher pause = new PauseFileWatcher(FileWatcher))
            {
                SQLiteCommand command = new SQLiteCommand("DELETE FROM " + table, Connection);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Removes from the database every source flagged IsExternalFromConnectNetwork in
        /// Globals.Sources, together with every rule in Globals.Rules whose Source guid matches one
        /// of them. Only database rows change; the Globals collections are not modified here.
        /// </summary>
        public void RemoveExternalsFromDB()
        {
            // Find external Sources
            var externalSources = Globals.Sources.Where(p => p.IsExternalFromConnectNetwork).ToList();

            // Find all Rules from external Sources
            var externalRules = Globals.Rules.Where(p => externalSources.Find(s => s.Guid == p.Source.Guid) != null).ToList();

            // Remove external Sources/Rules from DB
            DeleteRules(externalRules);
            // Runs after DeleteRules, in a separate transaction, so the rule deletions are already
            // committed when the sources are removed.
            DeleteSources(externalSources);
        }

        /// <summary>
        /// Sets a fresh last-modified time and forces the update path, which also replaces the
        /// rule's rule2process links.
        /// </summary>
        public void UpdateRule(Rule item)
        {
            item.SetLastModified();
            List<Rule> listItem = new List<Rule>();
            listItem.Add(item);
            InsertRules(listItem, true);
        }

        /// <summary>
        /// True when DeleteRules reports one item handled, whether or not a row matched.
        /// </summary>
        public bool DeleteRule(Rule item)
        {
            List<Rule> listItem = new List<Rule>();
            listItem.Add(item);
            return (DeleteRules(listItem) == 1);
        }

        /// <summary>
        /// For each rule, deletes its row and then its rule2process links, all in one transaction
        /// committed after the loop. Returns the number of list entries processed; an empty list
        /// returns 0 without touching the database.
        /// </summary>
        public int DeleteRules(List<Rule> ruleList)
        {
            int result = 0;
            if (ruleList.Count > 0)
            {
                lock (writeToDBLock)
                {
                    using (PauseFileWatcher pause = new PauseFileWatcher(FileWatcher))
                    using (SQLiteCommand command = new SQLiteCommand(Connection))
                    using (SQLiteTransaction dbTransaction = Connection.BeginTransaction())
                    {
                        foreach (Rule rule in ruleList)
                        {
                            command.CommandText = "DELETE FROM rule WHERE guid = @guid COLLATE NOCASE";
                            command.Parameters.Add(new SQLiteParameter("@guid", rule.Guid.ToString()));
                            command.ExecuteNonQuery();

                            // The link delete reuses the @guid value bound for the rule delete
                            // just above, so both statements target the same rule.
                            command.CommandText = "DELETE FROM rule2process WHERE rule_guid = @guid COLLATE NOCASE";
                            command.ExecuteNonQuery();

                            Log.Debug("DB: Deleting rule '{0}' (Guid {1})", rule.Pattern, rule.Guid);

                            result++;
                        }
                        dbTransaction.Commit();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Non-forced: an existing rule is rewritten only when this copy is newer than the one in
        /// Globals.Rules.
        /// </summary>
        public void InsertRule(Rule item)
        {
            List<Rule> listItem = new List<Rule>();
            listItem.Add(item);
            InsertRules(listItem);
        }

        /// <summary>
        /// Upserts rules and their process links in one transaction and returns how many rules were
        /// written. The matching guid in Globals.Rules picks INSERT, UPDATE (when the stored copy
        /// is older or forceUpdate is set) or skip, and every written rule then has its
        /// rule2process rows replaced. Example: for three rules, one new, one newer than Globals
        /// and one unchanged, the result is INSERT, UPDATE, skip, and the method returns 2.
        /// </summary>
        public int InsertRules(List<Rule> ruleList, bool forceUpdate = false)
        {
            if (ruleList.Count == 0)
                return 0;

            Rule oldRule;
            int result = 0;
            lock (writeToDBLock)
            {
                using (PauseFileWatcher pause = new PauseFileWatcher(FileWatcher))
                using (SQLiteCommand command = new SQLiteCommand(Connection))
                using (SQLiteTransaction dbTransaction = Connection.BeginTransaction())
                {
                    foreach (Rule rule in ruleList)
                    {
                        oldRule = Globals.Rules.Find(p => p.Guid == rule.Guid);

                        if (oldRule != null)
                        {
                            // Equal timestamps count as unchanged unless the update is forced.
                            if (oldRule.Date_LastModified < rule.Date_LastModified || forceUpdate)
                            {
                                command.CommandText = "UPDATE rule SET category_guid = @category_guid, source_guid = @source_guid, pattern = @pattern, isregex = @isregex, enabled = @enabled, action = @action, comment = @comment, date_lastmodified = @date_lastmodified WHERE guid = @guid COLLATE NOCASE";

                                Log.Debug("DB: Updating rule '{0}' (Guid {1})", rule.Pattern, rule.Guid);
                            }
                            else
                            {
                                continue;
                            }
                        }
                        else
                        {
                            command.CommandText = "INSERT INTO rule (guid, category_guid, source_guid, pattern, isregex, action, comment, enabled, date_created, date_lastmodified) VALUES (@guid, @category_guid, @source_guid, @pattern, @isregex, @action, @comment, @enabled, @date_created, @date_lastmodified)";
                            command.Parameters.Add(new SQLiteParameter("@date_created", rule.Date_LastModified.ToUniversalTime()));

                            Log.Debug("DB: Inserting rule '{0}' (Guid {1})", rule.Pattern, rule.Guid);
                        }

                        command.Parameters.Add(new SQLiteParameter("@guid", rule.Guid.ToString()));
                        command.Parameters.Add(new SQLiteParameter("@enabled", rule.Enabled));
                        command.Parameters.Add(new SQLiteParameter("@pattern", rule.Pattern));
                        command.Parameters.Add(new SQLiteParameter("@isregex", rule.IsRegEx));
                        // Rule.Category and Rule.Source are dereferenced here, so both must be set
                        // on every rule that is written.
                        command.Parameters.Add(new SQLiteParameter("@category_guid", rule.Category.Guid.ToString()));
                        command.Parameters.Add(new SQLiteParameter("@source_guid", rule.Source.Guid.ToString()));
                        command.Parameters.Add(new SQLiteParameter("@action", rule.Action));
                        command.Parameters.Add(new SQLiteParameter("@comment", rule.Comment));
                        command.Parameters.Add(new SQLiteParameter("@date_lastmodified", rule.Date_LastModified.ToUniversalTime()));

                        command.ExecuteNonQuery();

                        // Runs after the rule row is written and before the next rule, sharing
                        // this command, so the link rows commit or roll back together with the
                        // rule.
                        InsertProcessesForRule(command, rule);

                        result++;
                    }

                    dbTransaction.Commit();
                }
            }
            return result;
        }

        /// <summary>
        /// Replaces a rule's process links: removes all existing rule2process rows for the rule,
        /// then inserts one row per guid in Process_Guid_List. An empty list leaves the rule with
        /// no links. It runs on the caller's command and therefore inside the caller's open
        /// transaction.
        /// </summary>
        private void InsertProcessesForRule(SQLiteCommand command, Rule rule)
        {
            command.CommandText = "DELETE FROM rule2process WHERE rule_guid = @rule_guid";
            command.Parameters.Add(new SQLiteParameter("@rule_guid", rule.Guid.ToString()));
            command.ExecuteNonQuery();

            foreach (Guid processGuid in rule.Process_Guid_List)
            {
                command.CommandText = "INSERT INTO rule2process (rule_guid, process_guid) VALUES (@rule_guid, @process_guid)";
                command.Parameters.Add(new SQLiteParameter("@rule_guid", rule.Guid.ToString()));
                command.Parameters.Add(new SQLiteParameter("@process_guid", processGuid.ToString()));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Non-forced insert: an existing category is updated only if this copy is newer than the
        /// one in Globals.Categories.
        /// </summary>
        public void InsertCategory(Core.Category item)
        {
            List<Core.Category> listItem = new List<Core.Category>();
            listItem.Add(item);
            InsertCategories(listItem);
        }

        /// <summary>
        /// Forces the update path; the item's own Date_LastModified is written as it stands,
        /// because no new time is stamped here.
        /// </summary>
        public void UpdateCategory(Core.Category item)
        {
            List<Core.Category> listItem = new List<Core.Category>();
            listItem.Add(item);
            InsertCategories(listItem, true);
        }

        /// <summary>
        /// True when DeleteCategories reports one item handled.
        /// </summary>
        public bool DeleteCategory(Core.Category item)
        {
            List<Core.Category> listItem = new List<Core.Category>();
            listItem.Add(item);
            return (DeleteCategories(listItem) == 1);
        }

        /// <summary>
        /// Deletes category rows by case-insensitive guid in one transaction and returns the count
        /// of list entries processed; rule rows are not touched.
        /// </summary>
        public int DeleteCategories(List<Core.Category> categoryList)
        {
            int result = 0;
            if (categoryList.Count > 0)
            {
                lock (writeToDBLock)
                {
                    using (PauseFileWatcher pause = new PauseFileWatcher(FileWatcher))
                    using (SQLiteCommand command = new SQLiteCommand(Connection))
                    using (SQLiteTransaction dbTransaction = Connection.BeginTransaction())
                    {
                        foreach (Core.Category category in categoryList)
                        {
                            command.CommandText = "DELETE FROM category WHERE guid = @guid COLLATE NOCASE";
                            command.Parameters.Add(new SQLiteParameter("@guid", category.Guid.ToString()));
                            command.ExecuteNonQuery();

                            Log.Debug("DB: Deleting category '{0}' (Guid {1})", category.Name, category.Guid);

                            result++;
                        }
                        dbTransaction.Commit();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Upserts categories in one transaction and returns how many were written. Like
        /// InsertRules, it chooses INSERT, UPDATE or skip from the matching entry in
        /// Globals.Categories and its Date_LastModified.
        /// </summary>
        public int InsertCategories(List<Core.Category> newCategoryList, bool forceUpdate = false)
        {
            if (newCategoryList.Count == 0)
                return 0;

            int result = 0;
            Core.Category oldCategory;
            lock (writeToDBLock)
            {
                using (PauseFileWatcher pause = new PauseFileWatcher(FileWatcher))
                using (SQLiteCommand command = new SQLiteCommand(Connection))
                using (SQLiteTransaction dbTransaction = Connection.BeginTransaction())
                {
                    foreach (Core.Category category in newCategoryList)
                    {
                        oldCategory = Globals.Categories.Find(p => p.Guid == category.Guid);

                        if (oldCategory != null)
                        {
                            if (oldCategory.Date_LastModified < category.Date_LastModified || forceUpdate)
                            {
                                // The update leaves enabled unchanged; that column is written only
                                // on insert and by SetCategoryEnabled.
                                command.CommandText = "UPDATE category SET name = @name, comment = @comment, type = @type, date_lastmodified = @date_lastmodified WHERE guid = @guid COLLATE NOCASE";

                                Log.Debug("DB: Updating category '{0}' (Guid {1})", category.Name, category.Guid);
                            }
                            else
                            {
                                continue;
                            }
                        }
                        else
                        {
                            // Only new rows get date_created and enabled; both are bound here
                            // because the UPDATE statement does not use them.
                            command.CommandText = "INSERT INTO category (guid, name, comment, enabled, type, date_created, date_lastmodified) VALUES (@guid, @name, @comment, @enabled, @type, @date_created, @date_lastmodified)";
                            command.Parameters.Add(new SQLiteParameter("@date_created", category.Date_LastModified.ToUniversalTime()));
                            command.Parameters.Add(new SQLiteParameter("@enabled", category.Enabled));

                            Log.Debug("DB: Inserting category '{0}' (Guid {1})", category.Name, category.Guid);
                        }
                        command.Parameters.Add(new SQLiteParameter("@guid", category.Guid.ToString()));
                        command.Parameters.Add(new SQLiteParameter("@name", category.Name));
                        command.Parameters.Add(new SQLiteParameter("@comment", category.Comment));
                        command.Parameters.Add(new SQLiteParameter("@type", category.CategoryType));
                        command.Parameters.Add(new SQLiteParameter("@date_lastmodified", category.Date_LastModified.ToUniversalTime()));
                        command.ExecuteNonQuery();
                        result++;
                    }

                    dbTransaction.Commit();
                }
            }
            return result;
        }

        /// <summary>
        /// The reload list produced by InsertSources is discarded here.
        /// </summary>
        public void InsertSource(Source item)
        {
            List<Source> listItem = new List<Source>();
            List<Guid> sourceGUIDsToReload;
            listItem.Add(item);
            InsertSources(listItem, out sourceGUIDsToReload);
        }

        /// <summary>
        /// Forces the update path without stamping a new time; the reload list is discarded.
        /// </summary>
        public void UpdateSource(Source item)
        {
            List<Source> listItem = new List<Source>();
            List<Guid> sourceGUIDsToReload;
            listItem.Add(item);
            InsertSources(listItem, out sourceGUIDsToReload, true);
        }

        /// <summary>
        /// True when DeleteSources reports one item handled.
        /// </summary>
        public bool DeleteSource(Source item)
        {
            List<Source> listItem = new List<Source>();
            listItem.Add(item);
            return (DeleteSources(listItem) == 1);
        }

        /// <summary>
        /// Deletes source rows by case-insensitive guid in one transaction and returns the count of
        /// list entries processed. Rules are not deleted here, which is why RemoveExternalsFromDB
        /// removes them first.
        /// </summary>
        public int DeleteSources(List<Source> sourceList)
        {
            int result = 0;
            if (sourceList.Count > 0)
            {
                lock (writeToDBLock)
                {
                    using (PauseFileWatcher pause = new PauseFileWatcher(FileWatcher))
                    using (SQLiteCommand command = new SQLiteCommand(Connection))
                    using (SQLiteTransaction dbTransaction = Connection.BeginTransaction())
                    {
                        foreach (Source source in sourceList)
                        {
                            command.CommandText = "DELETE FROM source WHERE guid = @guid COLLATE NOCASE";
                            command.Parameters.Add(new SQLiteParameter("@guid", source.Guid.ToString()));
                            command.ExecuteNonQuery();

                            Log.Debug("DB: Deleting source '{0}' (Guid {1})", source.Name, source.Guid);

                            result++;
                        }
                        dbTransaction.Commit();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Upserts sources in one transaction, returns how many rows were written, and fills
        /// sourceGUIDsToReload with the guids the caller should reload. The out list is always
        /// assigned and is empty for empty input. A guid is added when the source is new, when it
        /// is updated and Globals.Sources reports it enabled, and when it is skipped as not newer.
        /// Example: with one new source, one updated but disabled and one unchanged, the list holds
        /// the new and unchanged guids and the result is 2.
        /// </summary>
        public int InsertSources(List<Source> newSourceList, out List<Guid> sourceGUIDsToReload, bool forceUpdate = false)
        {
            sourceGUIDsToReload = new List<Guid>();
            if (newSourceList.Count == 0)
                return 0;

            int result = 0;
            Source oldSource;
            lock (writeToDBLock)
            {
                using (PauseFileWatcher pause = new PauseFileWatcher(FileWatcher))
                using (SQLiteCommand command = new SQLiteCommand(Connection))
                using (SQLiteTransaction dbTransaction = Connection.BeginTransaction())
                {
                    foreach (Source source in newSourceList)
                    {
                        oldSource = Globals.Sources.Find(p => p.Guid == source.Guid);

                        if (oldSource != null)
                        {
                            if (oldSource.Date_LastModified < source.Date_LastModified || forceUpdate)
                            {
                                command.CommandText = "UPDATE source SET name = @name, format = @format, storagelocation = @storagelocation, sourcepath = @sourcepath, comment = @comment, type = @type, owner = @owner, public = @public, schedule = @schedule, date_lastmodified = @date_lastmodified WHERE guid = @guid COLLATE NOCASE";

                                // The enabled state is read from Globals.Sources for the existing
                                // guid, not from the incoming item.
                                if(Globals.Sources.IsEnabled(oldSource.Guid))
                                    sourceGUIDsToReload.Add(oldSource.Guid);

                                Log.Debug("DB: Updating source '{0}' (Guid {1})", source.Name, source.Guid);
                            }
                            else
                            {
                                // A source that is not newer is still listed for reload, although
                                // no row is written and result is not increased.
                                sourceGUIDsToReload.Add(oldSource.Guid);
                                continue;
                            }
                        }
                        else
                        {
                            command.CommandText = "INSERT INTO source (guid, name, format, storagelocation, sourcepath, comment, enabled, public, type, owner, schedule, date_created, date_lastmodified) VALUES (@guid, @name, @format, @storagelocation, @sourcepath, @comment, @enabled, @public, @type, @owner, @schedule, @date_created, @date_lastmodified)";
                            command.Parameters.Add(new SQLiteParameter("@date_created", source.Date_LastModified.ToUniversalTime()));
                            command.Parameters.Add(new SQLiteParameter("@enabled", source.Enabled));

                            sourceGUIDsToReload.Add(source.Guid);

                            Log.Debug("DB: Inserting source '{0}' (Guid {1})", source.Name, source.Guid);
                        }
                        command.Parameters.Add(new SQLiteParameter("@guid", source.Guid.ToString()));
                        command.Parameters.Add(new SQLiteParameter("@name", source.Name));
                        command.Parameters.Add(new SQLiteParameter("@format", source.SourceFormat));
                        command.Parameters.Add(new SQLiteParameter("@storagelocation", source.SourceStorageLocation));
                        command.Parameters.Add(new SQLiteParameter("@sourcepath", source.Path));
                        command.Parameters.Add(new SQLiteParameter("@comment", source.Comment));
                        command.Parameters.Add(new SQLiteParameter("@type", source.SourceType));
                        command.Parameters.Add(new SQLiteParameter("@owner", source.SourceOwner));
                        command.Parameters.Add(new SQLiteParameter("@public", source.Public));
                        command.Parameters.Add(new SQLiteParameter("@date_lastmodified", source.Date_LastModified.ToUniversalTime()));
                        // A manual schedule is stored as null; any other schedule is serialized to
                        // XML text through XmlSerializerHelper and stored in the schedule column.
                        if(source.SourceSchedule.IsManual)
                            command.Parameters.Add(new SQLiteParameter("@schedule", null));
                        else
                        {
                            XmlSerializerHelper<Source.Schedule> schedule = new XmlSerializerHelper<Source.Schedule>();
                            command.Parameters.Add(new SQLiteParameter("@schedule", schedule.ToXML( source.SourceSchedule)));
                        }

                        command.ExecuteNonQuery();

                        result++;
                    }

                    dbTransaction.Commit();
                }
            }
            return result;
        }

        /// <summary>
        /// Sets only the enabled flag and a current UTC last-modified time on one process row, in
        /// its own transaction; the in-memory Process is not changed. The nullable value lets
        /// enabled be written as null.
        /// </summary>
        public void SetProcessEnabled(Guid guid, Nullable<bool> value)
        {
            using (SQLiteCommand command = new SQLiteCommand(Connection))
            using (SQLiteTransaction dbTransaction = Connection.BeginTransaction())
            {
                command.CommandText = "UPDATE process SET enabled = @enabled, date_lastmodified = @date_lastmodified WHERE guid = @guid COLLATE NOCASE";
                command.Parameters.Add(new SQLiteParameter("@guid", guid.ToString()));
                command.Parameters.Add(new SQLiteParameter("@enabled", value));
                command.Parameters.Add(new SQLiteParameter("@date_lastmodified", DateTime.Now.ToUniversalTime()));

                command.ExecuteNonQuery();
                dbTransaction.Commit();
            }
        }

        /// <summary>
        /// Writes enabled and a current UTC date_lastmodified for one category row as a single
        /// statement in one transaction. A guid with no matching row changes nothing.
        /// </summary>
        public void SetCategoryEnabled(Guid guid, bool value)
        {
            using (SQLiteCommand command = new SQLiteCommand(Connection))
            using (SQLiteTransaction dbTransaction = Connection.BeginTransaction())
            {
                command.CommandText = "UPDATE category SET enabled = @enabled, date_lastmodified = @date_lastmodified WHERE guid = @guid COLLATE NOCASE";
                command.Parameters.Add(new SQLiteParameter("@guid", guid.ToString()));
                command.Parameters.Add(new SQLiteParameter("@enabled", value));
                command.Parameters.Add(new SQLiteParameter("@date_lastmodified", DateTime.Now.ToUniversalTime()));

                command.ExecuteNonQuery();
                dbTransaction.Commit();
            }
        }

        /// <summary>
        /// Writes enabled and a current UTC date_lastmodified for one source row; apart from the
        /// initial insert, this is the only path here that sets a source's enabled column.
        /// </summary>
        public void SetSourceEnabled(Guid guid, bool value)
        {
            using (SQLiteCommand command = new SQLiteCommand(Connection))
            using (SQLiteTransaction dbTransaction = Connection.BeginTransaction())
            {
                command.CommandText = "UPDATE source SET enabled = @enabled, date_lastmodified = @date_lastmodified WHERE guid = @guid COLLATE NOCASE";
                command.Parameters.Add(new SQLiteParameter("@guid", guid.ToString()));
                command.Parameters.Add(new SQLiteParameter("@enabled", value));
                command.Parameters.Add(new SQLiteParameter("@date_lastmodified", DateTime.Now.ToUniversalTime()));

                command.ExecuteNonQuery();
                dbTransaction.Commit();
            }
        }

        /// <summary>
        /// Writes enabled and a fresh UTC date_lastmodified for one rule row; unlike InsertRules,
        /// it leaves the rule2process links as they are.
        /// </summary>
        public void SetRuleEnabled(Guid guid, bool value)
        {
            using (SQLiteCommand command = new SQLiteCommand(Connection))
            using (SQLiteTransaction dbTransaction = Connection.BeginTransaction())
            {
                command.CommandText = "UPDATE rule SET enabled = @enabled, date_lastmodified = @date_lastmodified WHERE guid = @guid COLLATE NOCASE";
                command.Parameters.Add(new SQLiteParameter("@guid", guid.ToString()));
                command.Parameters.Add(new SQLiteParameter("@enabled", value));
                command.Parameters.Add(new SQLiteParameter("@date_lastmodified", DateTime.Now.ToUniversalTime()));

                command.ExecuteNonQuery();
                dbTransaction.Commit();
            }
        }

        /// <summary>
        /// Changes only the rule's action and its date_lastmodified, stamped with the current UTC
        /// time, in a transaction of its own.
        /// </summary>
        public void SetRuleAction(Guid guid, RuleAction action)
        {
            using (SQLiteCommand command = new SQLiteCommand(Connection))
            using (SQLiteTransaction dbTransaction = Connection.BeginTransaction())
            {
                command.CommandText = "UPDATE rule SET action = @action, date_lastmodified = @date_lastmodified WHERE guid = @guid COLLATE NOCASE";
                command.Parameters.Add(new SQLiteParameter("@guid", guid.ToString()));
                command.Parameters.Add(new SQLiteParameter("@action", action));
                command.Parameters.Add(new SQLiteParameter("@date_lastmodified", DateTime.Now.ToUniversalTime()));

                command.ExecuteNonQuery();
                dbTransaction.Commit();
            }
        }
    }

}
