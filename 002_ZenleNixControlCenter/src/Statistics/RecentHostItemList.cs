/*
 * Loads the recent hosts for a tick window from the stats database and binds them to a DataGrid.
 * Each UpdateTopHosts call replaces the list. Count reports how many hosts the last load returned.
 */
using ZenleNix.Client.Database;
using ZenleNix.Client.SQL;
using System.Collections.Generic;
using System.Windows.Controls;

namespace ZenleNix.ControlCenter.Statistics
{
    public class RecentHostItemList
    {
        #region Internal 

        List<RecentHostsStat> hostHitStatList = new List<RecentHostsStat>();

        DataGrid Grid;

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

        #region Methods

        public void UpdateTopHosts(long ticks, DataGrid dataGrid)
        {
            Grid = dataGrid;
            hostHitStatList.Clear();

            // The reader is disposed before binding, and the list it returned is kept.
            using (var reader = new StatsDB_Reader())
            {
                hostHitStatList = reader.GetRecentHosts(ticks);
            }

            // A plain List raises no change notifications. The grid therefore only shows new data
            // because each call assigns a fresh list here.
            dataGrid.ItemsSource = hostHitStatList;
        }

        #endregion
    }
}
