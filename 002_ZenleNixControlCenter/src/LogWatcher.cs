/*
 * Keeps a live, filtered view of access-log rows as an observable collection bound to a DataGrid,
 * with new insertions at the top. LoadStats queries rows past the highest RowID seen into
 * AccessLogList. TailLogFile then moves the new rows that pass the filter into the collection, and
 * PurgeLogFile drops rows that are too old or over the row limit. All three share AccessLogList,
 * RowID and LogWatcherParams under one static lock. UpdateStats expects LoadStats to have filled
 * AccessLogList first, and UpdateListView clears everything and runs the full sequence for new
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using ZenleNix.Client;
using ZenleNix.Client.SQL;

namespace ZenleNix.ControlCenter
{
    public class LogWatcher : ObservableCollection<LogEntry_ViewModel>
    {
        /// <summary>
        /// Highest RowID already examined from AccessLogList; -1 means nothing has been examined
        /// yet.
        /// </summary>
        long RowID = -1;
        LogWatcherParameters LogWatcherParams = new LogWatcherParameters(Client.Helper.TimeSpanSelected.Range.min15);

        private DataGrid logDataGrid;

        public void Init(DataGrid dataGrid)
        {
            logDataGrid = dataGrid;
            logDataGrid.ItemsSource = this;
        }

        public void UpdateListView(LogWatcherParameters param)
        {
            Clear();
            RowID = -1;
            LogWatcherParams = param;

            if (logDataGrid != null)
            {
                using (StatsDB_Reader reader = new StatsDB_Reader())
                {
                        LoadStats(reader);
                }

                TailLogFile();
                PurgeLogFile();
            }
        }

        /// <summary>
        /// While paused, LoadStats and TailLogFile do nothing, but PurgeLogFile still removes old
        /// rows.
        /// </summary>
        private bool Paused;
        public void Pause(bool paused)
        {
            Paused = paused;
        }

        List<LogEntry_ViewModel> AccessLogList;
        public void LoadStats(StatsDB_Reader reader)
        {
            if (Paused)
                return;

            lock (tailLogActiveLock)
            {
                List<LogEntry_ViewModel> entriesMissingBytes;
                long rowIDStart = FindMinimumRowIDWithMissingBytesStats(out entriesMissingBytes);

                // rowIDStart is long.MaxValue when no shown row lacks byte counts, so this branch
                // runs only when such rows exist. Example: rows 10 and 12 lack bytes and RowID is
                // 20, so the query is given 9, and the re-read rows have their byte counts copied
                // onto the shown items.
                if (rowIDStart <= RowID)
                {
                    AccessLogList = reader.GetAccessLog(LogWatcherParams, rowIDStart - 1);

                    // Update old entries, where byte information was missing before
                    foreach (var p in entriesMissingBytes)
                    {
                        // A row that the new result no longer holds (e.g. it fell outside the time
                        // span) keeps its missing byte counts.
                        var item = AccessLogList.Find(z => z.RowID == p.RowID);
                        if (item == null)
                            continue;
                        p.BytesIn = item.BytesIn;
                        p.BytesOut = item.BytesOut;
                    }
                }
                else
                    AccessLogList = reader.GetAccessLog(LogWatcherParams, RowID);
            }
        }

        /// <summary>
        /// Static, so every LogWatcher instance shares one lock.
        /// </summary>
        static readonly object tailLogActiveLock = new object();

        private int TailLogFile()
        {
            if (Paused)
                return 0;

            try
            {
                int tailed;

                lock (tailLogActiveLock)
                {
                    foreach (var item in (AccessLogList))
                    {
                        // RowID advances even for rows the filter rejects, so they are not checked
                        // again. Rows re-read by the widened query in LoadStats fail this test and
                        // are not inserted twice.
                        if (item.RowID > RowID)
                        {
                            RowID = item.RowID;
                            if (item.FilterMatch(LogWatcherParams))
                                Insert(0, item);
                        }
                    }
                    
                    // Returns the size of the loaded list, not the number of rows inserted.
                    tailed = AccessLogList.Count;
                }

                return tailed;
            }
            catch
            {
                // A null AccessLogList, before any LoadStats has run, ends here with 0.
                return 0;
            }
        }

        private long FindMinimumRowIDWithMissingBytesStats(out List<LogEntry_ViewModel> accessLogList)
        {
            // PERFORMANCE NOTE: ToList caches loaded logs, when taling to live logs, .Where(null & null)
            // because far cheaper (no new query) than if reader.getLogs would instead be used
            accessLogList = this.Where(p => p.BytesIn is null && p.BytesOut is null).ToList();

            // Get min RowID (where BytesIn && ByteOut is null)
            long rowIDStart = long.MaxValue;
            foreach (var item in accessLogList)
            {
                if (item.RowID < rowIDStart) rowIDStart = item.RowID;
            }

            return rowIDStart;
        }

        private int PurgeLogFile()
        {
            // Check LogWatcher for old events that should be removed
            try
            {
                lock (tailLogActiveLock)
                {
                    int removed = 0;

                    // Purge based on TimeSpan
                    if (LogWatcherParams.timeSpanSelected.HasMinTimeSpan)
                    {
                        var LastAccessedFilter = LogWatcherParams.timeSpanSelected.GetMinTimeStamp();
                        List<LogEntry_ViewModel> purgeList = this.Where(p => p.LastAccessed < LastAccessedFilter).ToList();
                        removed = purgeList.Count;

                        foreach (var p in purgeList)
                        { 
                            Remove(p);
                        }
                    }

                    // Purge max rows
                    if (Config.Settings.MaxLogRows >= 0 && Count > Config.Settings.MaxLogRows)
                    {
                        // Rows are removed from the end, where the earliest insertions sit. With
                        // MaxLogRows 500 and 520 rows, 20 go, and a negative MaxLogRows turns the
                        // cap off.
                        int n = Count - Config.Settings.MaxLogRows;
                        for (int i = 0; i < n; i++)
                        {
                            RemoveItem(Count-1);
                            removed++;
                        }
                    }

                    return removed;
                }
            }
            catch
            {
                return -1;
            }
        }

        public void UpdateStats()
        {
            TailLogFile();
            PurgeLogFile();
        }
    }
}
