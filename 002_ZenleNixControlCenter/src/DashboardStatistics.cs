/*
 * Holds the latest access statistics read from the stats database and pushes them into the main
 * window's statistic buttons and the status bar text. Init must run before UpdateStats, because
 * UpdateStats writes through the window and text block that Init stores. LoadStats may run any
 * number of times and only replaces the snapshot.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using ZenleNix.Client;
using ZenleNix.Client.Database;
using ZenleNix.Client.SQL;
using ZenleNix.ControlCenter.Properties;
using ZenleNix.Core;

namespace ZenleNix.ControlCenter
{
    class DashboardStatistics
    {
        /// <summary>
        /// Starts as an empty snapshot, so UpdateStats can run before the first LoadStats.
        /// </summary>
        private AccessStats AccessStats = new AccessStats();
        private MainWindow MainWindow;
        private TextBlock StatusText;

        public void LoadStats(StatsDB_Reader reader)
        {
            AccessStats = reader.GetAccessStats();
        }

        public void UpdateStats()
        {
            // Hosts with no recorded action count as allowed here.
            MainWindow.Stats_AllowedHosts.CurrentValue = AccessStats.AllowedHosts + AccessStats.None;
            MainWindow.Stats_AllowedHosts.TotalValue = Globals.Rules.CountByRuleType(RuleAction.Allowed);

            // Unknown-blocked and filtered hosts count as blocked, in line with the total, which
            // adds the Unknown rules.
            MainWindow.Stats_BlockedHosts.CurrentValue = AccessStats.BlockedHosts + AccessStats.UnknownBlocked + AccessStats.Filtered;
            MainWindow.Stats_BlockedHosts.TotalValue = Globals.Rules.CountByRuleType(RuleAction.Blocked) + Globals.Rules.CountByRuleType(RuleAction.Unknown);

            MainWindow.Stats_Processes.CurrentValue = AccessStats.Processes;
            MainWindow.Stats_Processes.TotalValue = Globals.Processes.Count;

            // Byte counters have no separate total, so both values take the same number.
            MainWindow.Stats_ReceivedBytes.CurrentValue = AccessStats.BytesIn;
            MainWindow.Stats_ReceivedBytes.TotalValue = AccessStats.BytesIn;

            MainWindow.Stats_SentBytes.CurrentValue = AccessStats.BytesOut;
            MainWindow.Stats_SentBytes.TotalValue = AccessStats.BytesOut;

            StatusText.Text = string.Format(Resources.Stats_StatusBar,
                (MainWindow.Stats_AllowedHosts.TotalValue + MainWindow.Stats_BlockedHosts.TotalValue),
                (MainWindow.Stats_AllowedHosts.CurrentValue + MainWindow.Stats_BlockedHosts.CurrentValue), 
                AccessStats.BytesIn + AccessStats.BytesOut);

            MainWindow.ServiceStatus.UpdateStatus();
        }

        public void Init(MainWindow mainWindow, TextBlock status)
        {
            MainWindow = mainWindow;
            StatusText = status;
        }
    }
}
