/*
 * Reads the statistics SQLite database and turns its rows into lists of hit, host, domain and
 * log-entry objects, plus one running AccessStats total. Most query methods build their SQL by
 * appending optional WHERE, GROUP BY and ORDER BY clauses. They bind the matching parameters, read
 * each row through the base class's SafeGet helpers, and on any exception keep whatever rows were
 * already collected. Category and source statistics are built on top of GetGeneralHitStats and the
 * rule lookup in Globals. GetAccessStats keeps state in this instance across calls so that each
 * call reads only newer rows. Deleting rows goes through a second, writable instance, while
 * DeleteDB disposes this one before removing the file.
 */
using ZenleNix.Client.Database;
using ZenleNix.ControlCenter;
using ZenleNix.ControlCenter.Logic;
using ZenleNix.Core;
using ZenleNix.Client;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Runtime.CompilerServices;
using ZenleNix.Client.Helper;

namespace ZenleNix.Client.SQL
{
    /// <summary>
    /// Query front end for the statistics database. The fields below belong only to GetAccessStats,
    /// so an instance used for that must be kept alive between calls for its incremental counting
    /// to work.
    /// </summary>
    public class StatsDB_Reader : StatsDB_Base
    {
        /// <summary>
        /// Highest log rowid already counted by GetAccessStats. Zero means nothing has been counted
        /// since the last reset, so the next query falls back to filtering by service start time.
        /// </summary>
        private long maxrowid = 0;
        /// <summary>
        /// Running totals returned by GetAccessStats. The same object is returned on every call and
        /// only replaced when a service restart is detected, so callers see one instance whose
        /// counters keep growing.
        /// </summary>
        private AccessStats accessStats = new AccessStats();
        /// <summary>
        /// Service start time seen at the last reset. When SystemStats.StartTime no longer equals
        /// it, GetAccessStats clears maxrowid and accessStats and starts counting again.
        /// </summary>
        private DateTime? LastServiceStartTime = DateTime.MinValue;


        /// <summary>
        /// CallerMemberName makes the compiler fill in the calling method's name, so callers write
        /// LogStart() with no argument.
        /// </summary>
        protected void LogStart([CallerMemberName] string memberName = "")
        {
            Log.Debug("{0} started", memberName);
        }

        /// <summary>
        /// Pairs with LogStart. A method that leaves early through an exception path may skip this
        /// call, as DeleteLogEntries does on failure.
        /// </summary>
        protected void LogFinish([CallerMemberName] string memberName = "")
        {
           Log.Debug("{0} finished", memberName);
        }

        /// <summary>
        /// Passes true to the base, which opens the ordinary read-only connection.
        /// </summary>
        public StatsDB_Reader():
            base(true){}

        // DeleteLogEntries writes through one of these; the public reader is read-only.
        private StatsDB_Reader(bool readOnly):
            base(readOnly){}


        /// <summary>
        /// Gives one HitStat per process with its request count and summed byte totals. It does not
        /// call LogStart/LogFinish, and any failure returns the rows read so far.
        /// </summary>
        public List<HitStat> GetProcessHitStats()
        {
            List<HitStat> list_stats = new List<HitStat>();
            try
            {
                // date_created is not aggregated, so for each process group SQLite takes it from
                // one of the group's rows. The descending order is by that per-group value.
                string query = "SELECT process, date_created, COUNT(rowid) as requests, SUM(bytesin) as totalbytesin, SUM(bytesout) as totalbytesout FROM log";
                query += " GROUP BY process ORDER BY DATETIME(date_created) DESC";

                using SQLiteCommand command = new SQLiteCommand(query, Connection);

                using SQLiteDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    HitStat stat = new HitStat();

                    stat.Guid = SafeGetGUID(reader, "process");
                    stat.LastAccess = SafeGetDateTime(reader, "date_created");
                    // Byte sums go through SafeGetLongWithNull because SUM yields NULL when every
                    // value in the group is NULL.
                    stat.BytesIn = SafeGetLongWithNull(reader, "totalbytesin");
                    stat.BytesOut = SafeGetLongWithNull(reader, "totalbytesout");
                    stat.Hits = SafeGetLong(reader, "requests");

                    list_stats.Add(stat);
                }
            }
            catch { }

            return list_stats;
        }

        /// <summary>
        /// Groups log rows by host and access type. lastticksrange is a span in ticks counted back
        /// from now; zero or a negative value returns all rows. For example,
        /// TimeSpan.FromHours(1).Ticks keeps only the last hour.
        /// </summary>
        public List<RecentHostsStat> GetRecentHosts(long lastticksrange)
        {
            LogStart();
            List<RecentHostsStat> list_stats = new List<RecentHostsStat>();

            try
            {
                string query; 

                query = "SELECT host, accesstype, date_created, bytesin, bytesout, COUNT(rowid) as requests, SUM(bytesin) as totalbytesin, SUM(bytesout) as totalbytesout FROM log";
                if (lastticksrange > 0)
                {
                    // The filter is added only for a positive range, and the parameter below is
                    // bound under the same test, so the placeholder and its value always appear
                    // together.
                    query += " WHERE (DATETIME(date_created) >= DATETIME(@mintimestamp))";
                }
                query += " GROUP BY host, accesstype ORDER BY DATETIME(date_created) DESC";

                using SQLiteCommand command = new SQLiteCommand(query, Connection);
                if (lastticksrange > 0)
                {
                    // The cutoff is computed from local time and converted to UTC before binding,
                    // so it is compared in the same form the log's date_created is queried with
                    // elsewhere in this class.
                    DateTime time = DateTime.Now.Subtract(TimeSpan.FromTicks(lastticksrange));
                    command.Parameters.Add(new SQLiteParameter("@mintimestamp", time.ToUniversalTime()));
                }

                using SQLiteDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    RecentHostsStat stat = new RecentHostsStat();

                    stat.Host = SafeGetString(reader, "host");
                    stat.LastAccess = SafeGetDateTime(reader, "date_created");
                    // bytesin and bytesout are plain columns inside a group, so they come from one
                    // row of the group. The totals come from the SUM columns.
                    stat.BytesIn = SafeGetLong(reader, "bytesin");
                    stat.BytesOut = SafeGetLong(reader, "bytesout");
                    stat.TotalBytesIn = SafeGetLong(reader, "totalbytesin");
                    stat.TotalBytesOut = SafeGetLong(reader, "totalbytesout");
                    stat.Requests = SafeGetLong(reader, "requests");
                    // The stored integer is cast straight to RuleAction with no range check, so an
                    // unknown number becomes an unnamed enum value.
                    stat.AccessType = (RuleAction)SafeGetLong(reader, "accesstype");

                    list_stats.Add(stat);
                }
            }
            catch { }

            LogFinish();
            return list_stats;
        }

        /// <summary>
        /// Starts with one zeroed entry per category in Globals.Categories, then adds each rule's
        /// hits to its category. Hits whose rule no longer exists, or whose category is not in the
        /// list, are dropped.
        /// </summary>
        public List<CategoryHitStat> GetCategoryHitStats()
        {
            LogStart();
            var hitstats = GetGeneralHitStats();
            var category_hits = new List<CategoryHitStat>();

            foreach (var cat in Globals.Categories)
            {
                var stat = new CategoryHitStat();
                stat.CategoryGUID = cat.Guid;
                category_hits.Add(stat);
            }

            foreach (var stat in hitstats)
            {
                // Example: two GeneralHitStat rows for rules A and B, both in category C, with 3
                // and 4 allowed hits, leave C with HitsAllowed 7 and the later of the two
                // last-access times.
                var rule = Globals.Rules.FindByGuid(stat.RuleGuid);
                if (rule != null)
                {
                    var category = category_hits.Find(p => p.CategoryGUID == rule.Category.Guid);
                    if (category != null)
                    {
                        category.HitsAllowed += stat.HitsAllowed;
                        category.HitsBlocked += stat.HitsBlocked;
                        if (category.LastAccess < stat.LastAccessed)
                        {
                            category.LastAccess = stat.LastAccessed;
                        }
                    }
                }
            }

            LogFinish();
            return category_hits;
        }

        /// <summary>
        /// Same two-pass pattern as GetCategoryHitStats, keyed by each rule's Source instead of its
        /// Category. It starts from one empty HitStat per entry in Globals.Sources.
        /// </summary>
        public List<HitStat> GetSourceHitStats()
        {
            LogStart();
            var hitstats = GetGeneralHitStats();
            var source_hits = new List<HitStat>();

            foreach (var src in Globals.Sources)
            {
                var stat = new HitStat();
                stat.Guid = src.Guid;
                source_hits.Add(stat);
            }

            foreach (var stat in hitstats)
            {
                var rule = Globals.Rules.FindByGuid(stat.RuleGuid);
                if (rule != null)
                {
                    var source = source_hits.Find(p => p.Guid == rule.Source.Guid);
                    if (source != null)
                    {
                        // Only Hits is summed here; bytes and the allowed/blocked split are not
                        // carried over to sources.
                        source.Hits += stat.Hits;
                        if (source.LastAccess < stat.LastAccessed)
                        {
                            source.LastAccess = stat.LastAccessed;
                        }
                    }
                }
            }

            LogFinish();
            return source_hits;
        }

        /// <summary>
        /// Reads view_hitstats and folds its rows into one GeneralHitStat per rule GUID, with hits
        /// split into allowed and blocked.
        /// </summary>
        public List<GeneralHitStat> GetGeneralHitStats()
        {
            LogStart();
            List<GeneralHitStat> list_stats = new List<GeneralHitStat>();

            try
            {
                string query;
                query = "SELECT * FROM view_hitstats";

                using SQLiteCommand command = new SQLiteCommand(query, Connection);

                using SQLiteDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    GeneralHitStat stat = new GeneralHitStat();

                    stat.RuleGuid = SafeGetGUID(reader, "rule_guid_applied");
                    var accesstype = (RuleAction)SafeGetLong(reader, "accesstype");
                    // None counts as allowed, and every other non-allowed action, including
                    // filtered and unknown-domain, counts as blocked.
                    if (accesstype.IsAllowed() || accesstype.IsNone())
                    {
                        // Convert.ToUInt32 throws on a negative count or one above uint.MaxValue.
                        // The catch below then ends the read and returns the rules merged so far.
                        stat.HitsAllowed = Convert.ToUInt32(SafeGetLong(reader, "hits"));
                    }
                    else
                    {
                        stat.HitsBlocked = Convert.ToUInt32(SafeGetLong(reader, "hits"));
                    }
                    stat.LastAccessed = SafeGetDateTime(reader, "lasthit");


                    // List.Find is a linear scan, so merging costs grows with the square of the
                    // number of rules. A rule seen twice, for example once allowed with 5 and once
                    // blocked with 2, ends as one entry with HitsAllowed 5 and HitsBlocked 2.
                    var hit_stat = list_stats.Find(p => p.RuleGuid == stat.RuleGuid);

                    if (hit_stat != null)
                    {
                        // last accessed
                        if (stat.LastAccessed > hit_stat.LastAccessed)
                        {
                            hit_stat.LastAccessed = stat.LastAccessed;
                        }
                        hit_stat.HitsAllowed += stat.HitsAllowed;
                        hit_stat.HitsBlocked += stat.HitsBlocked;
                    }
                    else
                    {
                        list_stats.Add(stat);
                    }
                }
            }
            catch { }

            LogFinish();
            return list_stats;
        }

        /// <summary>
        /// Counts log rows by access type since the service started and adds them to the kept
        /// accessStats. Each call after the first reads only rows with a rowid above maxrowid.
        /// </summary>
        public AccessStats GetAccessStats()
        {
            LogStart();

            // Every known action starts at zero, so the sums after the try block can index all of
            // them even when the query returns nothing or fails.
            Dictionary<RuleAction, long> ruleActionCount = new Dictionary<RuleAction, long>();
            ruleActionCount[RuleAction.Allow] = 0;
            ruleActionCount[RuleAction.Allow_ByUser] = 0;
            ruleActionCount[RuleAction.Allow_Default] = 0;
            ruleActionCount[RuleAction.Block] = 0;
            ruleActionCount[RuleAction.Block_ByUser] = 0;
            ruleActionCount[RuleAction.Block_Default] = 0;
            ruleActionCount[RuleAction.Block_UnknownDomain] = 0;
            ruleActionCount[RuleAction.Filtered] = 0;
            ruleActionCount[RuleAction.None] = 0;

            try
            {
                string query;

                // Runs on the first call, because the field starts at DateTime.MinValue, and again
                // after every service restart.
                if (LastServiceStartTime != SystemStats.StartTime)
                {
                    // if service was restarted, reset all stats
                    maxrowid = 0;
                    accessStats = new AccessStats();

                    LastServiceStartTime = SystemStats.StartTime; // reset last start time
                }

                query = "SELECT MAX(rowid) as maxid, accesstype, COUNT(accesstype) AS hits, SUM(bytesin) as bytesin, SUM(bytesout) as bytesout FROM log";
                // With no rowid counted yet, rows are chosen by time since service start; after
                // that, only by rowid. Example: the first call sees rows 1 to 50 and sets maxrowid
                // to 50, and the next call then counts only rows 51 and up.
                if (maxrowid == 0)
                {
                    query += " WHERE DATETIME(date_created) >= DATETIME(@mintimestamp)";
                }
                else
                {
                    query += " WHERE rowid > @rowid";
                }
                query += " GROUP BY accesstype"; // we need to get max row id, so accesstype group is applied

                using SQLiteCommand command = new SQLiteCommand(query, Connection);

                if (maxrowid == 0)
                {
                    command.Parameters.Add(new SQLiteParameter("@mintimestamp", LastServiceStartTime.Value.ToUniversalTime()));
                }
                else
                {
                    command.Parameters.Add(new SQLiteParameter("@rowid", maxrowid));
                }

                using SQLiteDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    long batchMaxRowId = SafeGetLong(reader, "maxid");
                    // Each group reports its own MAX(rowid), so the largest across all groups
                    // becomes the new cutoff.
                    if (batchMaxRowId > maxrowid)
                    {
                        maxrowid = batchMaxRowId;
                    }

                    RuleAction accesstype = (RuleAction)SafeGetLong(reader, "accesstype");
                    // The indexer set adds the action even when it was not pre-filled. The counts
                    // are this call's increment only; they reach accessStats through the += sums
                    // below.
                    ruleActionCount[accesstype] = SafeGetLong(reader, "hits");

                    accessStats.BytesIn += SafeGetLong(reader, "bytesin");
                    accessStats.BytesOut += SafeGetLong(reader, "bytesout");
                }

                {
                    // The process count is always taken over all rows since service start, not
                    // just the new ones, so it is assigned rather than added.
                    string query2 = "SELECT COUNT(DISTINCT process) as processcount FROM log WHERE DATETIME(date_created) >= DATETIME(@mintimestamp)";

                    using SQLiteCommand command2 = new SQLiteCommand(query2, Connection);
                    command2.Parameters.Add(new SQLiteParameter("@mintimestamp", LastServiceStartTime.Value.ToUniversalTime()));

                    using (SQLiteDataReader reader2 = command2.ExecuteReader())
                    if (reader2.Read())
                    {
                        accessStats.Processes = SafeGetLong(reader2, "processcount");
                    }
                }
            }
            catch 
            {
            }

            // These additions run even when the try block failed, adding zero in that case.
            // Allow_ByUser and Block_ByUser are counted both here and in the ByProcesses totals.
            accessStats.AllowedHosts += ruleActionCount[RuleAction.Allow];
            accessStats.AllowedHosts += ruleActionCount[RuleAction.Allow_ByUser];
            accessStats.AllowedHosts += ruleActionCount[RuleAction.Allow_Default];

            accessStats.BlockedHosts += ruleActionCount[RuleAction.Block];
            accessStats.BlockedHosts += ruleActionCount[RuleAction.Block_ByUser];
            accessStats.BlockedHosts += ruleActionCount[RuleAction.Block_Default];

            accessStats.AllowedByProcesses += ruleActionCount[RuleAction.Allow_ByUser];
            accessStats.BlockedByProcesses += ruleActionCount[RuleAction.Block_ByUser];

            accessStats.None += ruleActionCount[RuleAction.None];

            accessStats.UnknownBlocked += ruleActionCount[RuleAction.Block_UnknownDomain];
            accessStats.Filtered += ruleActionCount[RuleAction.Filtered];

            LogFinish();
            return accessStats;
        }

        /// <summary>
        /// Fills HeaderSent and HeaderReceived of the given entry from the log row with its RowID.
        /// It returns true even when no row matches, leaving the entry unchanged, and false only
        /// when the query throws.
        /// </summary>
        public bool GetHttpHeaders(ref LogEntry_ViewModel logEntry)
        {
            LogStart();

            try
            {
                string query = "SELECT rowid, response, request " +
                                "FROM log " +
                                "WHERE rowid = @rowid";
                using SQLiteCommand command = new SQLiteCommand(query, Connection);
                command.Parameters.Add(new SQLiteParameter("@rowid", logEntry.RowID));

                using SQLiteDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    logEntry.HeaderSent = SafeGetString(reader, "request");
                    logEntry.HeaderReceived = SafeGetString(reader, "response");
                }

                LogFinish();
                return true;
            }
            catch
            {
                LogFinish();
                return false;
            }
        }

        /// <summary>
        /// Returns view_log rows, optionally limited by the selected time span. A RowID of zero or
        /// more makes it an update call that returns only rows after that rowid; the default of -1
        /// returns everything in the span.
        /// </summary>
        public List<LogEntry_ViewModel> GetAccessLog(LogWatcherParameters param, long RowID = -1)
        {
            LogStart();

            List<LogEntry_ViewModel> list_log = new List<LogEntry_ViewModel>();
            try
            {
                string query = "SELECT rowid, * " +
                                "FROM view_log";
                if (RowID >= 0) // wants to update
                {
                    query += " WHERE (rowid > @rowid)";
                }
                if (param.timeSpanSelected.HasMinTimeSpan)
                {
                    // The minimum-time clause opens the WHERE itself unless the rowid filter
                    // already did.
                    query += (RowID >= 0) ? " AND" : " WHERE";
                    query += " (DATETIME(date_created) >= DATETIME(@mintimestamp))";
                }
                if (param.timeSpanSelected.HasMaxTimeSpan)
                {
                    query += " AND (DATETIME(date_created) <= DATETIME(@maxtimestamp))";
                }
                // Ascending order leaves the highest rowid last, which is the value a later update
                // call passes as RowID.
                query += " ORDER BY rowid ASC";

                using SQLiteCommand command = new SQLiteCommand(query, Connection);
                if (RowID >= 0)
                {
                    command.Parameters.Add(new SQLiteParameter("@rowid", RowID));
                }
                if (param.timeSpanSelected.HasMinTimeSpan)
                {
                    DateTime mintimestamp = param.timeSpanSelected.GetMinTimeStamp();
                    command.Parameters.Add(new SQLiteParameter("@mintimestamp", mintimestamp.ToUniversalTime()));
                }
                if (param.timeSpanSelected.HasMaxTimeSpan)
                {
                    DateTime maxtimestamp = param.timeSpanSelected.GetMaxTimeStamp();
                    command.Parameters.Add(new SQLiteParameter("@maxtimestamp", maxtimestamp.ToUniversalTime()));
                }

                using SQLiteDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    var entry = new LogEntry_ViewModel();
                    entry.RowID = SafeGetLong(reader, "rowid");
                    entry.SubDomain = SafeGetString(reader, "subdomain");
                    entry.Domain = SafeGetString(reader, "host");
                    entry.Path = SafeGetString(reader, "path");

                    entry.RuleGuidApplied = SafeGetGUID(reader, "rule_guid_applied");

                    entry.UserAgent = MapUserAgent.TranslateHttpUserAgentToDisplayname(SafeGetString(reader, "useragent"));
                    // The process GUID is resolved to the object held in Globals.Processes.
                    entry.Process = Globals.Processes.Find(SafeGetGUID(reader, "process"));

                    // Convert.ToUInt32 throws on a negative stored value. The catch then ends the
                    // read and returns the entries built so far.
                    entry.AccessType = (RuleAction)Convert.ToUInt32(SafeGetLong(reader, "accesstype"));
                    entry.LastAccessed = SafeGetDateTime(reader, "date_created");
                    entry.BytesIn = SafeGetLongWithNull(reader, "bytesin");
                    entry.BytesOut = SafeGetLongWithNull(reader, "bytesout");
                    // Referrer is rebuilt from its subdomain and host parts joined with nothing
                    // between them.
                    entry.Referrer = SafeGetString(reader, "referrersubdomain") + SafeGetString(reader, "referrerhost");
                    entry.Port = SafeGetLongWithNull(reader, "port");


                    list_log.Add(entry);
                }
            }
            catch {}

            LogFinish();
            return list_log;
        }

        /// <summary>
        /// Wraps _GetDomainStats. For process grouping, the process GUID string read into Domain is
        /// also parsed into ProcessGuid.
        /// </summary>
        public List<DomainStats> GetDomainStats(DomainStatsList parentList, TimeSpanSelected timeSpanSelected, DomainStats.GroupBy groupBy)
        {
            LogStart();
            List<DomainStats> list_domains = _GetDomainStats(parentList, timeSpanSelected, groupBy);
            if (groupBy == DomainStats.GroupBy.Process)
            {
                foreach (var item in list_domains)
                {
                    // new Guid throws on a string that is not a GUID. This loop has no catch, so
                    // that exception reaches the caller.
                    item.ProcessGuid = new Guid(item.Domain); // hack to set ProcessGUID differently
                }
            }
            LogFinish();
            return list_domains;
        }

        /// <summary>
        /// Builds one of four queries over view_log. Time gives one row per log entry, newest
        /// first, each with hits = 1. Host, Subdomain and Process aggregate requests, last hit and
        /// bytes per group, ordered by hit count.
        /// </summary>
        private List<DomainStats> _GetDomainStats(DomainStatsList parentList, TimeSpanSelected timeSpanSelected, DomainStats.GroupBy groupBy)
        {
            LogStart();
            List<DomainStats> list_domains = new List<DomainStats>();

            try
            {
                string query = "";
                if (groupBy == DomainStats.GroupBy.Time)
                {
                    query += "SELECT port, accesstype, 1 AS hits, date_created AS lasthit, bytesin, bytesout FROM ";
                }
                else
                {
                    if (groupBy == DomainStats.GroupBy.Host)
                    {
                        query += "SELECT host, ";
                    }
                    else if (groupBy == DomainStats.GroupBy.Subdomain)
                    {
                        query += "SELECT host, subdomain, ";
                    }
                    else if (groupBy == DomainStats.GroupBy.Process)
                    {
                        query += "SELECT process, ";
                    }
                    // port and accesstype are plain columns, and for Process grouping they are not
                    // in the GROUP BY, so each process row takes them from one of its log rows.
                    query += "port, accesstype, COUNT(host) AS hits, MAX(date_created) AS lasthit, SUM(bytesin) as bytesin, SUM(bytesout) as bytesout FROM ";
                }
                query += "view_log";

                if (timeSpanSelected.HasMinTimeSpan)
                {
                    query += " WHERE (DATETIME(date_created) >= DATETIME(@mintimestamp))";
                }
                if (timeSpanSelected.HasMaxTimeSpan)
                {
                    query += " AND (DATETIME(date_created) <= DATETIME(@maxtimestamp))";
                }

                if (groupBy == DomainStats.GroupBy.Host)
                {
                    query += " GROUP BY host, port ORDER BY hits DESC";
                }
                else if (groupBy == DomainStats.GroupBy.Subdomain)
                {
                    query += " GROUP BY host, subdomain, port ORDER BY hits DESC";
                }
                else if (groupBy == DomainStats.GroupBy.Process)
                {
                    query += " GROUP BY process ORDER BY hits DESC";
                }
                else if (groupBy == DomainStats.GroupBy.Time)
                {
                    query += " ORDER BY DATETIME(date_created) DESC";
                }

                using SQLiteCommand command = new SQLiteCommand(query, Connection);

                if (timeSpanSelected.HasMinTimeSpan)
                {
                    DateTime mintimestamp = timeSpanSelected.GetMinTimeStamp();
                    command.Parameters.Add(new SQLiteParameter("@mintimestamp", mintimestamp.ToUniversalTime()));
                }
                if (timeSpanSelected.HasMaxTimeSpan)
                {
                    DateTime maxtimestamp = timeSpanSelected.GetMaxTimeStamp();
                    command.Parameters.Add(new SQLiteParameter("@maxtimestamp", maxtimestamp.ToUniversalTime()));
                }

                using SQLiteDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    var stats = new DomainStats(parentList);

                    // In Time mode Domain and Subdomain are left unset; only per-entry fields are
                    // filled.
                    if (groupBy == DomainStats.GroupBy.Host || groupBy == DomainStats.GroupBy.Subdomain)
                    {
                        stats.Domain = SafeGetString(reader, "host");
                    }
                    else if (groupBy == DomainStats.GroupBy.Process)
                    {
                        stats.Domain = SafeGetString(reader, "process");
                    }

                    if (groupBy == DomainStats.GroupBy.Subdomain)
                    {
                        stats.Subdomain = SafeGetString(reader, "subdomain");
                    }

                    // Convert.ToUInt32 throws on a negative or oversize count. The catch then
                    // returns the groups read so far.
                    stats.Requests = Convert.ToUInt32(SafeGetLong(reader, "hits"));
                    stats.Date_LastAccessed = SafeGetDateTime(reader, "lasthit");
                    stats.BytesIn = SafeGetLong(reader, "bytesin");
                    stats.BytesOut = SafeGetLong(reader, "bytesout");
                    stats.AccessType = (RuleAction)SafeGetLong(reader, "accesstype");
                    stats.Port = SafeGetLong(reader, "port");

                    list_domains.Add(stats);
                }
            }
            catch{}

            LogFinish();
            return list_domains;
        }

        /// <summary>
        /// Deletes the log rows older than lastticksrange (a span in ticks back from now, as the
        /// "Older than" items say), or all rows for -1.
        /// </summary>
        public bool DeleteLogEntries(long lastticksrange)
        {
            // LogFinish is only reached on success; the error path logs and returns false first.
            LogStart();
            try
            {
                // The private constructor opens a writable connection for the delete. The using
                // blocks dispose both the command and that second instance when done.
                using (var writer = new StatsDB_Reader(false))
                using (var command = new SQLiteCommand("DELETE FROM log", writer.Connection))
                {
                    // Zero or any negative range, including -1, adds no WHERE clause, so every row
                    // is deleted. Example: TimeSpan.FromDays(7).Ticks keeps the last week and
                    // deletes older rows.
                    if (lastticksrange > 0)
                    {
                        command.CommandText += " WHERE (DATETIME(date_created) < DATETIME(@maxtimestamp))";
                        DateTime time = DateTime.Now.Subtract(TimeSpan.FromTicks(lastticksrange));
                        command.Parameters.Add(new SQLiteParameter("@maxtimestamp", time.ToUniversalTime()));
                    }
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while deleting log entries");
                return false;
            }
            LogFinish();
            return true;
        }

        /// <summary>
        /// Deletes the statistics database file once the service is stopped; its next start
        /// creates a new one. After this reader's own connection is closed, a collection runs, so
        /// nothing that awaits finalization still holds the file when it is deleted.
        /// </summary>
        public bool DeleteDB()
        {
            try
            {
                // After Dispose this instance is not reused here. The path is Path and Filename
                // joined as strings with nothing between them, and File.Delete does not throw when
                // the file is already gone, so that case returns true.
                Dispose();
                GC.Collect();
                GC.WaitForPendingFinalizers();
                System.IO.File.Delete(Path + Filename);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while deleting the statistics database");
                return false;
            }
            return true;
        }
    }
}
