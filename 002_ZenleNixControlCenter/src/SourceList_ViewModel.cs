/*
 * Lists the rule sources as view models in a DataGrid, which InitListView binds and fully loads.
 * Update rebuilds the list from the global source list, dropping sources by usage and by name
 * filter. It attaches hit counts that it reads from the stats database on every call. AddSource
 * and UpdateSource change single rows without a rebuild, and SetFilter rebuilds only when the
 * usage filter or the text changes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using ZenleNix.Core;
using ZenleNix.Client;
using ZenleNix.Client.SQL;
using ZenleNix.Client.Database;
using System.Linq;

namespace ZenleNix.ControlCenter
{
    public class SourceList_ViewModel : ObservableCollection<Source_ViewModel>
    {
        private DataGrid dataGrid;
        private List<HitStat> SourceHitStats = new List<HitStat>();
        private Source.UsageFilter SourceUsageFilter;
        private string Filter = "";
        
        public void InitListView(DataGrid value)
        {
            this.dataGrid = value;
            this.dataGrid.ItemsSource = this;
            this.Clear();
            Update(true);
        }

        public void AddSource(Source_ViewModel sourceVM)
        {
            // New sources go to the top of the list rather than into the order that Update
            // produces.
            this.Insert(0, sourceVM);
        }

        public void UpdateSource(Source_ViewModel sourceVM)
        {
            // The row is found by Source Guid, so the replacement may be a different instance,
            // such as an edited clone; when there is no match, nothing changes.
            Source_ViewModel oldSourceVM = this.FirstOrDefault(p => p.Source.Guid == sourceVM.Source.Guid);
            if (oldSourceVM != null)
            {
                int index = this.IndexOf(oldSourceVM);
                // Removing the old row shifts the grid's selection, so the selected index is saved
                // first and set again after the new row takes the same position.
                int selectedIndex = this.dataGrid.SelectedIndex;
                this.Remove(oldSourceVM);
                this.Insert(index, sourceVM);
                this.dataGrid.SelectedIndex = selectedIndex;
            }
        }


        public void Update(bool ReloadSourcesFromDB)
        {
            using (WaitCursor cursor = new WaitCursor())
            {
                this.SourceHitStats.Clear();
                this.Clear();

                if (ReloadSourcesFromDB)
                {
                    Globals.Sources.Init();
                }

                using (var sqlStats = new StatsDB_Reader())
                {
                    this.SourceHitStats = sqlStats.GetSourceHitStats();
                }

                foreach (Source ruleSource in Globals.Sources)
                {
                    Source_ViewModel sourceVM = new Source_ViewModel(ruleSource);

                    // The continue statements skip to the next source in the foreach. OnlyUsed
                    // drops sources with no associated rules, OnlyUnused drops those with any, and
                    // any other filter value keeps every source.
                    switch (SourceUsageFilter)
                    {
                        case Source.UsageFilter.OnlyUsed:
                            if (sourceVM.AssociatedRulesCount == 0)
                            {
                                continue;
                            }
                            break;
                        case Source.UsageFilter.OnlyUnused:
                            if (sourceVM.AssociatedRulesCount > 0)
                            {
                                continue;
                            }
                            break;
                    }

                    // An empty filter keeps every name; otherwise the display name must contain
                    // the text, and the culture-sensitive IndexOf(string) makes the match
                    // case-sensitive.
                    if ((Filter == "") || (sourceVM.DisplayName.IndexOf(Filter) >= 0))
                    {
                        HitStat hitStat = SourceHitStats.Find(p => p.Guid == ruleSource.Guid);
                        if (hitStat != null)
                        {
                            sourceVM.Hits = hitStat.Hits;
                            sourceVM.Date_LastAccessed = hitStat.LastAccess;
                        }
                        this.Add(sourceVM);
                    }
                }
            }
        }

        public void SetFilter(Source.UsageFilter sourceUsageFilter, string filter = "")
        {
            if ((this.Filter != filter) || (this.SourceUsageFilter != sourceUsageFilter))
            {
                this.Filter = filter;
                this.SourceUsageFilter = sourceUsageFilter;
                Update(false);
            }
        }
    }
}
