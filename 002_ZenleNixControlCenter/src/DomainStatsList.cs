/*
 * Holds the domain statistics shown in one DataGrid. Init binds the grid and must run first,
 * because LoadStats and UpdateStats return early while no grid is set. Each public entry point
 * stores one setting (filter, grouping mode or time span), reloads the raw rows from the stats
 * database into a private list, and then rebuilds the visible collection from that list. The
 * rebuild either lists matching rows one by one or, in time grouping, sums them into time buckets.
 * It then restores the grid selection and recomputes the column maxima.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using ZenleNix.Core;
using System.Windows.Input;
using ZenleNix.Client.SQL;
using ZenleNix.Client.Helper;
using ZenleNix.ControlCenter.Logic;

namespace ZenleNix.ControlCenter
{
    public class DomainStatsList : ObservableCollection<DomainStats>
    {
        /// <summary>
        /// Raw rows from the last database load; the visible collection is rebuilt from this list
        /// without another query.
        /// </summary>
        List<DomainStats> _DomainStats = new List<DomainStats>();
        private DataGrid dataGrid;
        /// <summary>
        /// Largest Requests, BytesIn and BytesOut among the visible rows, recomputed on every
        /// rebuild that leaves at least one row; a rebuild that yields no rows leaves the earlier
        /// values in place.
        /// </summary>
        public long MaxRequestValue { get; set; }
        public long MaxBytesInValue { get; set; }
        public long MaxBytesOutValue { get; set; }
        private TimeSpanSelected TimeSpanSelected;
        private DomainStats.GroupBy StatsView_GroupBy;
        private string Filter="";

        public void Init(DataGrid value, TimeSpanSelected timeSpanSelected)
        {
            this.dataGrid = value;
            this.dataGrid.ItemsSource = this;

            TimeSpanSelected = timeSpanSelected;
        }


        /// <summary>
        /// Lädt die Statistikdaten aus der Datenbank neu und erstellt die Halbfertigprodukte
        /// Danach wird ein UpdateStats(false) aufgerufen
        /// </summary>
        /// <param name="filter"></param>
        public void SetFilter(string filter)
        {
            Filter = filter;
            using (var sqlStats = new StatsDB_Reader())
            {
                LoadStats(sqlStats);
            }
            UpdateStats(false);
        }

        /// <summary>
        /// Anderer Anzeigemodus
        /// </summary>
        /// <param name="groupBy"></param>
        public void UpdateStatsView(DomainStats.GroupBy groupBy)
        {
            StatsView_GroupBy = groupBy;
            using (var sqlStats = new StatsDB_Reader())
            {
                LoadStats(sqlStats);
            }
            UpdateStats(false);
            
        }

        /// <summary>
        /// Datenbank-Statistikdaten neu laden
        /// </summary>
        /// <param name="timeSpanSelected"></param>
        public void UpdateStats(TimeSpanSelected timeSpanSelected)
        {
            TimeSpanSelected = timeSpanSelected;
            using (var sqlStats = new StatsDB_Reader())
            {
                LoadStats(sqlStats);
            }
            UpdateStats(true);
        }

        /// <summary>
        /// Lädt die Statistikdaten aus der Datenbank
        /// Erstellt die Halbfertigprodukte
        /// </summary>
        public void LoadStats(StatsDB_Reader reader)
        {
            if (dataGrid == null) return;
            // Replaces the raw list with rows for the current time span and grouping mode; the
            // reader is owned and disposed by the caller.
            _DomainStats = reader.GetDomainStats(this, TimeSpanSelected, StatsView_GroupBy);
        }

        /// <summary>
        /// Verändere die Halbfertigprodukte gemäß der Filtereinstellung, erstellt die Liste (this) dann neu
        /// </summary>
        public void UpdateStats(bool reloadData = false)
        {
            if (dataGrid == null) return;

            // The selection is read before Clear, since emptying the bound collection drops the
            // grid's selection.
            DomainStats selectedItem = (DomainStats)dataGrid.SelectedItem;
            this.Clear();
            AddItems(_DomainStats, TimeSpanSelected, Filter);

            //SelectedItem wiederherstellen
            if (selectedItem != null)
            {
                // Rebuilt rows may be new instances, so the old selection is matched by IsEqual
                // rather than by reference; if nothing matches, the grid is left with no
                // selection.
                selectedItem = this.FirstOrDefault(p => p.IsEqual(selectedItem));
                if (selectedItem != null)
                {
                    dataGrid.SelectedItem = selectedItem;
                    dataGrid.ScrollIntoView(selectedItem);
                }
            }
            
            
            if (this.Count > 0)
            {
                MaxRequestValue = this.Max(p => p.Requests);
                MaxBytesInValue = this.Max(p => p.BytesIn);
                MaxBytesOutValue = this.Max(p => p.BytesOut);
            }
        }

        private void AddItems(List<DomainStats> itemList, TimeSpanSelected timeSpanSelected, string filter)
        {
            if (itemList != null)
            {
                if (StatsView_GroupBy == DomainStats.GroupBy.Time)
                {
                    // Each row's last-access ticks are floored to a multiple of TicksMetric by
                    // integer division and multiplication; for example, with TicksMetric 600 and
                    // ticks 1,750, 1,750 / 600 = 2 and 2 × 600 = 1,200, so all ticks from 1,200 to
                    // 1,799 land in one bucket.
                    var groupedStats = itemList
                                        .GroupBy(p => new { Ticks = ((DateTime)p.Date_LastAccessed).Ticks / timeSpanSelected.TicksMetric * timeSpanSelected.TicksMetric })
                                        .Select(g => new
                                        {
                                            Ticks = g.Key.Ticks,
                                            SumBytesIn = g.Sum(p => p.BytesIn),
                                            SumBytesOut = g.Sum(p => p.BytesOut),
                                            Count = g.Count()
                                        }
                                        );

                    foreach (var group in groupedStats)
                    {
                        // One synthetic row per bucket: Date_LastAccessed is the bucket start,
                        // bytes are summed, and Requests counts the rows in the bucket rather than
                        // summing their Requests values.
                        DomainStats item = new DomainStats(this);
                        item.Date_LastAccessed = new DateTime(group.Ticks);
                        item.BytesIn = group.SumBytesIn;
                        item.BytesOut = group.SumBytesOut;
                        item.Requests = group.Count;

                        this.Add(item);
                    }
                }
                else
                {
                    foreach (DomainStats item in itemList)
                    {
                        // In the ungrouped view only rows accepted by FilterMatch are shown; the
                        // stored raw list itself stays unchanged.
                        if (item.FilterMatch(filter))
                        {
                            this.Add(item);
                        }
                    }
                }
            }
        }
    }
}
