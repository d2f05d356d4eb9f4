/*
 * Fills five top-stats panels: recent allowed hosts, recent blocked hosts, top hosts by bytes out,
 * top hosts by bytes in, and recent allowed URIs. Init adds each panel's control to a WrapPanel,
 * fills the panels once, and starts a DispatcherTimer that refreshes them over a one-day window.
 * Each refresh reads the host list from the database once and re-sorts it for the host panels. It
 * then scans the LogWatcher for the URI panel, so Init must run before any UpdateStats call.
 */
using ZenleNix.Client.Database;
using ZenleNix.Client.SQL;
using ZenleNix.ControlCenter.Statistics.UI;
using ZenleNix.Core;
using ZenleNix.ControlCenter.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ZenleNix.ControlCenter.Statistics
{
    public class TopStats
    {
        #region Internal 

        List<RecentHostsStat> hostHitStatList = new List<RecentHostsStat>();

        DispatcherTimer dispatcherTimer = new DispatcherTimer();

        const int REFRESH_TOPSTATS       = 10;		// How many rows to show in top stats lists

        /// <summary>
        /// Pairs a TopStatsControl with the collection shown in its grid. DataGrid reads the
        /// control's grid, so it exists as soon as the control is constructed.
        /// </summary>
        class StatsControl
        {
            public DataGrid DataGrid
            {
                get
                {
                    return TopStatsControl.GetStatsDataGrid;
                }
            }
            public TopStatsControl TopStatsControl = new TopStatsControl();
            /// <summary>
            /// The same collection is cleared and refilled on every refresh. Because it is an
            /// ObservableCollection, the bound grid sees each Clear and Add.
            /// </summary>
            public ObservableCollection<TopStatsItem> TopStatsItemList = new ObservableCollection<TopStatsItem>();
        }

        StatsControl RecentAllowedURIs   = new StatsControl();
        StatsControl RecentAllowedHosts  = new StatsControl();
        StatsControl RecentBlockedHosts  = new StatsControl();
        StatsControl TopHostsBytesOut    = new StatsControl();
        StatsControl TopHostsBytesIn     = new StatsControl();

        System.Windows.Controls.WrapPanel TopStatsPanel;

        LogWatcher LogWatcher;

        #endregion

        #region Events

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // One day, the same default UpdateStats uses.
            UpdateStats(TimeSpan.TicksPerDay);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Forwards to UpdateTopHosts. When no argument is given, the window is one day.
        /// </summary>
        public void UpdateStats(long ticks = TimeSpan.TicksPerDay)
        {    
            UpdateTopHosts(ticks);
        }

        public void Init(WrapPanel topStatsPanel, LogWatcher log)
        {
            TopStatsPanel   = topStatsPanel;
            LogWatcher      = log;

            RecentAllowedURIs.TopStatsControl.Width     = 520;      // width to account for the FQDN of the URIs

            // Add the control to the panel
            RecentAllowedHosts.TopStatsControl.AddControlToPanel(Resources.TopStats_AllowedHosts, TopStatsPanel);
            RecentAllowedURIs.TopStatsControl.AddControlToPanel(Resources.TopStats_AllowedURIs, TopStatsPanel);
            RecentBlockedHosts.TopStatsControl.AddControlToPanel(Resources.TopStats_BlockedHosts, TopStatsPanel);
            TopHostsBytesOut.TopStatsControl.AddControlToPanel(Resources.TopStats_TopHostsOut, TopStatsPanel);
            TopHostsBytesIn.TopStatsControl.AddControlToPanel(Resources.TopStats_TopHostsIn, TopStatsPanel);

            // Populate top hosts list
            UpdateStats();

            // Init should run once. A second call would add the controls to the panel again and
            // attach a second Tick handler.
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            // REFRESH_TOPSTATS also sets the timer interval in seconds: new TimeSpan(0, 0, 10) is
            // ten seconds. The Tick handler runs on the dispatcher thread, so it can update the
            // grids directly.
            dispatcherTimer.Interval = new TimeSpan(0, 0, REFRESH_TOPSTATS);
            dispatcherTimer.Start();
        }

        #endregion

        #region Properties

        public long Count
        {
            get
            {
                return hostHitStatList.Count;
            }
        }
        #endregion

        #region Update Methods

        public void UpdateTopHosts(long ticks)
        {
            hostHitStatList.Clear();

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            using (var reader = new StatsDB_Reader())
            {
                hostHitStatList = reader.GetRecentHosts(ticks);
            }

            stopwatch.Stop();

            // Newest first. A host last seen at 12:05 sorts before one seen at 12:00, so the first
            // rows of each filtered list are the most recent.
            hostHitStatList.Sort(delegate (RecentHostsStat x, RecentHostsStat y)
            {
                if (x == null && y == null) return 0;
                else
                {
                    // descending
                    return y.LastAccess.CompareTo(x.LastAccess);
                }
            });

            #region RecentAllowedHosts

            // Gather only recent ALLOWED hosts
            List<RecentHostsStat> allowedRecentHosts = hostHitStatList.Where(p => RuleAction_Check.IsAllowed(p.AccessType) == true || RuleAction_Check.IsNone(p.AccessType) == true).ToList();

            // Print recent ALLOWED hosts
            int rowCount = Math.Min(allowedRecentHosts.Count(), REFRESH_TOPSTATS);

            // Where keeps the recency order. rowCount caps the rows at ten: three matching hosts
            // give three rows, and 25 give ten.
            RecentAllowedHosts.TopStatsItemList.Clear();
            for (int i = 0; i < rowCount; ++i)
            {
                RecentAllowedHosts.TopStatsItemList.Add(new TopStatsItem(allowedRecentHosts[i].Host, DateTimeEx.GetPrettyDateTime(allowedRecentHosts[i].LastAccess)));
            }

            // The same collection is reassigned each refresh, so the binding stays on one
            // instance.
            RecentAllowedHosts.DataGrid.ItemsSource = RecentAllowedHosts.TopStatsItemList;

            #endregion

            #region RecentBlockedHosts

            // Gather only recent BLOCKED hosts
            List<RecentHostsStat> blockedRecentHosts = hostHitStatList.Where(p => RuleAction_Check.IsBlocked(p.AccessType) == true || RuleAction_Check.IsFiltered(p.AccessType) == true).ToList();

            // Print recent BLOCKED hosts
            rowCount = Math.Min(blockedRecentHosts.Count(), REFRESH_TOPSTATS);

            // Hosts with either a blocked or a filtered action count as blocked here.
            RecentBlockedHosts.TopStatsItemList.Clear();
            for (int i = 0; i < rowCount; ++i)
            {
                RecentBlockedHosts.TopStatsItemList.Add(new TopStatsItem(blockedRecentHosts[i].Host, DateTimeEx.GetPrettyDateTime(blockedRecentHosts[i].LastAccess)));
            }

            RecentBlockedHosts.DataGrid.ItemsSource = RecentBlockedHosts.TopStatsItemList;

            #endregion

            #region TopHosts

            // Computed once from the whole list and used for both byte panels. Re-sorting does not
            // change the count.
            rowCount = Math.Min(hostHitStatList.Count(), REFRESH_TOPSTATS);

            // Re-arrange the sort order
            hostHitStatList.Sort(delegate (RecentHostsStat x, RecentHostsStat y)
            {
                // Largest sender first. This sorts hostHitStatList in place and discards the
                // recency order, so both recency panels must be filled before this point.
                return y.TotalBytesOut.CompareTo(x.TotalBytesOut);
            });

            TopHostsBytesOut.TopStatsItemList.Clear();
            for (int i = 0; i < rowCount; ++i)
            {
                TopHostsBytesOut.TopStatsItemList.Add(new TopStatsItem(hostHitStatList[i].Host, Converter.ConvertBytes(hostHitStatList[i].TotalBytesOut, 2)));
            }

            TopHostsBytesOut.DataGrid.ItemsSource = TopHostsBytesOut.TopStatsItemList;

            // Re-arrange the sort order
            hostHitStatList.Sort(delegate (RecentHostsStat x, RecentHostsStat y)
            {
                // Largest receiver first. The list is re-sorted again, replacing the bytes-out
                // order.
                return y.TotalBytesIn.CompareTo(x.TotalBytesIn);
            });

            TopHostsBytesIn.TopStatsItemList.Clear();
            for (int i = 0; i < rowCount; ++i)
            {
                TopHostsBytesIn.TopStatsItemList.Add(new TopStatsItem(hostHitStatList[i].Host, Converter.ConvertBytes(hostHitStatList[i].TotalBytesIn, 2)));
            }

            TopHostsBytesIn.DataGrid.ItemsSource = TopHostsBytesIn.TopStatsItemList;

            #endregion

            #region RecentAllowedURIs

            RecentAllowedURIs.TopStatsItemList.Clear();
            int outputCounter = 0;
            int j = 0;
            string lastURI = "";
            // Scans the log from index 0 and stops after ten rows or at the end of the log.
            while (outputCounter < REFRESH_TOPSTATS && j < LogWatcher.Count)
            {
                // Only a repeat of the last emitted URI is skipped. Entries a, a, b, a give rows
                // a, b, a. Entries that are not allowed do not update lastURI.
                if (LogWatcher[j].FullURIPath != lastURI && LogWatcher[j].IsAllowed)
                {
                    lastURI = LogWatcher[j].FullURIPath;
                    // false hides the colour swatch for URI rows.
                    RecentAllowedURIs.TopStatsItemList.Add(new TopStatsItem(LogWatcher[j].FullURIPath, DateTimeEx.GetPrettyDateTime(LogWatcher[j].LastAccessed), false));
                    ++outputCounter;
                }
                ++j;
            }

            RecentAllowedURIs.DataGrid.ItemsSource = RecentAllowedURIs.TopStatsItemList;

            #endregion

        }

        #endregion

    }

}
