/*
 * User control that lists recent hosts in HostListDataGrid. UpdateStats hands the grid to a
 * RecentHostItemList, which reads the hosts from the stats database and binds them as the grid's
 * items.
 */
using ZenleNix.Client.Database;
using ZenleNix.Client.SQL;
using System.Windows.Controls;

namespace ZenleNix.ControlCenter
{
    /// <summary>
    /// Interaction logic for RecentHostsControl.xaml
    /// </summary>
    public partial class RecentHostsControl : UserControl
    {
        #region Internal

        Statistics.RecentHostItemList topHostsItemList = new Statistics.RecentHostItemList();

        #endregion

        #region Constructors

        public RecentHostsControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Events

        /// <summary>
        /// ticks is passed unchanged to RecentHostItemList.UpdateTopHosts and from there to the
        /// database reader.
        /// </summary>
        public void  UpdateStats(long ticks)
        {
            topHostsItemList.UpdateTopHosts(ticks, HostListDataGrid);
        }

        #endregion
    }
}
