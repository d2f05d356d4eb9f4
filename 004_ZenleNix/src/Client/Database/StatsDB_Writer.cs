namespace ZenleNix.Client.Database
{
    using ZenleNix.Client.SQL;
    using System;
    using System.Collections.Generic;
    using System.Data.SQLite;
    using System.Threading;

    /// <summary>
    /// Writes queued access records and traffic figures to the statistics database. Each instance
    /// is opened, used for one flush and disposed by the logger thread.
    /// </summary>
    public class StatsDB_Writer : StatsDB_Base
    {
        public StatsDB_Writer()
            : base(false)
        {
        }

        /// <summary>
        /// Creates the database and its schema only when the file does not exist yet. An existing
        /// database is left as it is, so new columns or views are not added to it here.
        /// </summary>
        public void Init()
        {
            Log.Debug("Init StatsDB");
            if (IsDatabaseExisting() == false)
            {
                CreateDatabase();

                SQLiteCommand c;
                // Every text column uses NOCASE, so GUID lookups and host grouping ignore letter
                // case. bytesin and bytesout default to 0 so the traffic update can add to them
                // before any traffic is recorded.
                c = new SQLiteCommand("CREATE TABLE log (guid TEXT COLLATE NOCASE, host TEXT COLLATE NOCASE, subdomain TEXT COLLATE NOCASE," +
                        " port INT, path TEXT COLLATE NOCASE, accesstype INT, rule_guid_applied TEXT COLLATE NOCASE, referrerhost TEXT COLLATE NOCASE, referrersubdomain TEXT COLLATE NOCASE, referrerport INT, referrerpath TEXT COLLATE NOCASE, useragent TEXT COLLATE NOCASE, process TEXT COLLATE NOCASE, bytesin UNSIGNED BIG INT DEFAULT 0, bytesout UNSIGNED BIG INT DEFAULT 0, request TEXT, response TEXT, date_created DATETIME)", Connection);
                c.ExecuteNonQuery();

                // The traffic flush looks up rows by guid once per update, so this index keeps
                // those updates from scanning the whole table.
                c = new SQLiteCommand("CREATE INDEX log_index_guid ON log(guid)", Connection);
                c.ExecuteNonQuery();

                c = new SQLiteCommand("CREATE INDEX log_index_process ON log(process)", Connection);
                c.ExecuteNonQuery();

                string SQL = "CREATE VIEW view_log AS SELECT ";
                SQL = SQL + " rowid, guid, port, accesstype, bytesin, bytesout, date_created, host, subdomain, path, rule_guid_applied, referrerhost, referrersubdomain, useragent, process, request, response ";
                SQL = SQL + " FROM log";
                c = new SQLiteCommand(SQL, Connection);
                c.ExecuteNonQuery();

                // Rows without a rule are stored with an empty rule_guid_applied and are left out
                // of the hit counts here.
                c = new SQLiteCommand("CREATE VIEW view_hitstats AS SELECT rule_guid_applied, COUNT(rule_guid_applied) AS hits, MAX(date_created) AS lasthit FROM view_log WHERE rule_guid_applied != '' GROUP BY rule_guid_applied ORDER BY hits DESC", Connection);
                c.ExecuteNonQuery();

                // The domain views group on the host column, which the log flush fills with the
                // extracted domain and not the full host name.
                SQL = "CREATE VIEW view_domainstats AS SELECT view_log.host as domain, COUNT(view_log.host) AS hits, MAX(view_log.date_created) AS lasthit, SUM(bytesin) as bytesin, SUM(bytesout) as bytesout FROM view_log";
                SQL = SQL + " GROUP BY view_log.host ORDER BY hits DESC";
                c = new SQLiteCommand(SQL, Connection);
                c.ExecuteNonQuery();


                SQL = "CREATE VIEW view_subdomainstats AS SELECT view_log.host as domain, view_log.subdomain as subdomain, COUNT(view_log.host) AS hits, MAX(view_log.date_created) AS lasthit, SUM(bytesin) as bytesin, SUM(bytesout) as bytesout FROM view_log";
                SQL = SQL + " GROUP BY view_log.host,view_log.subdomain ORDER BY hits DESC";
                c = new SQLiteCommand(SQL, Connection);
                c.ExecuteNonQuery();

                c = new SQLiteCommand("CREATE VIEW view_accessstats AS SELECT accesstype, COUNT(accesstype) AS hits, SUM(bytesin) as bytesin, SUM(bytesout) as bytesout FROM view_log GROUP BY accesstype ORDER BY hits DESC", Connection);
                c.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Inserts the whole list in one transaction. On an SQLiteException it waits 500 ms and
        /// calls itself with one retry fewer. With the default of 5 that is up to 6 attempts, after
        /// which the batch is logged and dropped. Other exceptions drop the batch at once.
        /// </summary>
        public void FlushEntries_BufferedLog(List<BufferedLogEntry> entryList, int retryCounter = 5)
        {
            try
            {
                if (entryList.Count == 0)
                    return;


                Log.Debug("FlushEntries_BufferedLog: flushing {0} entries...", entryList.Count);
                // The command is shared by all rows, so its parameter collection keeps growing
                // with each entry.
                using (SQLiteCommand c = new SQLiteCommand(Connection))
                using (SQLiteTransaction t = Connection.BeginTransaction())
                {

                    foreach (BufferedLogEntry e in entryList)
                    {
                        c.CommandText = "INSERT INTO log (guid, host, subdomain, port, path, accesstype, rule_guid_applied, referrerhost, referrersubdomain, referrerport, referrerpath, useragent, process, date_created) VALUES (@guid, @host, @subdomain, @port, @path, @accesstype, @rule_guid_applied, @referrerhost, @referrersubdomain, @referrerport, @referrerpath, @useragent, @process, @date_created)";

                        DomainPath.Result DomainInformation = DomainPath.ExtractDomainParts(e.host);
                        DomainPath.Result ReferrerInformation = DomainPath.ExtractDomainAndPathParts(e.referrer);

                        c.Parameters.Add(new SQLiteParameter("@guid", e.guid.ToString()));
                        c.Parameters.Add(new SQLiteParameter("@host", DomainInformation.Domain));
                        c.Parameters.Add(new SQLiteParameter("@subdomain", DomainInformation.Subdomain));
                        c.Parameters.Add(new SQLiteParameter("@port", e.port));
                        c.Parameters.Add(new SQLiteParameter("@path", e.path));
                        c.Parameters.Add(new SQLiteParameter("@accesstype", e.accesstype));
                        c.Parameters.Add(new SQLiteParameter("@rule_guid_applied", e.rule_guid_applied.ToString()));
                        c.Parameters.Add(new SQLiteParameter("@referrerhost", ReferrerInformation.Domain));
                        c.Parameters.Add(new SQLiteParameter("@referrersubdomain", ReferrerInformation.Subdomain));
                        c.Parameters.Add(new SQLiteParameter("@referrerport", ReferrerInformation.Port));
                        c.Parameters.Add(new SQLiteParameter("@referrerpath", ReferrerInformation.Path));
                        c.Parameters.Add(new SQLiteParameter("@useragent", e.useragent));
                        c.Parameters.Add(new SQLiteParameter("@process", e.process.ToString()));
                        // date_created must be set, because Value throws on null. Times are stored
                        // in UTC.
                        c.Parameters.Add(new SQLiteParameter("@date_created", e.date_created.Value.ToUniversalTime()));
                        c.ExecuteNonQuery();
                    }

                    // Nothing is written unless every insert succeeds, so a retry starts again
                    // from the complete list.
                    t.Commit();
                }
                Log.Debug("FlushEntries_BufferedLog: {0} entries successfully flushed", entryList.Count);
            }
            catch (SQLiteException e)
            {
                if (retryCounter > 0)
                {
                    retryCounter--;
                    Log.Debug("FlushEntries_BufferedLog: retries left {0}", retryCounter);
                    Thread.Sleep(500);
                    FlushEntries_BufferedLog(entryList, retryCounter);
                }
                else
                {
                    Log.Error(e, "FlushEntries_BufferedLog - max retries reached");
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "FlushEntries_BufferedLog");
            }
        }

        /// <summary>
        /// Adds byte counts to rows already in the log table, matched by guid. A guid with no row
        /// matches nothing and its figures are lost. Retries work as in the log flush.
        /// </summary>
        public void FlushEntries_BufferedTraffic(List<BufferedTrafficEntry> trafficEntries, int retryCounter = 5)
        {
            try
            {
                if (trafficEntries.Count == 0)
                    return;


                Log.Debug("FlushEntries_BufferedTraffic: flushing {0} entries...", trafficEntries.Count);
                using (SQLiteCommand c = new SQLiteCommand(Connection))
                using (SQLiteTransaction t = Connection.BeginTransaction())
                {

                    foreach (BufferedTrafficEntry e in trafficEntries)
                    {
                        // request and response are only set when not empty, so an update carrying
                        // only byte counts keeps headers stored earlier.
                        c.CommandText = "UPDATE log SET bytesin = bytesin + @bytesin, bytesout = bytesout + @bytesout" + (e.request != "" ? ", request = @request" : "") + (e.response != "" ? ", response = @response" : "") + " WHERE guid = @guid COLLATE NOCASE";
                        c.Parameters.Add(new SQLiteParameter("@bytesin", e.bytesin));
                        c.Parameters.Add(new SQLiteParameter("@bytesout", e.bytesout));
                        c.Parameters.Add(new SQLiteParameter("@guid", e.guid.ToString()));
                        if (e.request != "")
                            c.Parameters.Add(new SQLiteParameter("@request", e.request));
                        if (e.response != "")
                            c.Parameters.Add(new SQLiteParameter("@response", e.response));
                        c.ExecuteNonQuery();
                    }
                    t.Commit();
                }
                Log.Debug("FlushEntries_BufferedTraffic: {0} entries successfully flushed", trafficEntries.Count);
            }
            catch (SQLiteException e)
            {
                if (retryCounter > 0)
                {
                    retryCounter--;
                    Log.Debug("FlushEntries_BufferedTraffic: retries left {0}", retryCounter);
                    Thread.Sleep(500);
                    FlushEntries_BufferedTraffic(trafficEntries, retryCounter);
                }
                else
                {
                    Log.Error(e, "FlushEntries_BufferedTraffic - max retries reached");
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "FlushEntries_BufferedTraffic");
            }
        }
    }
}
