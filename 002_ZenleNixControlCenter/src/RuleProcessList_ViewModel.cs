/*
 * Lists every known process as a view model paired with one selected rule, in a DataGrid bound by
 * InitListView. Update clears the list, optionally reloads the global process list, and then adds
 * each process whose view model passes the text filter, copying in its hit statistics when a
 * record exists. SetParentRule and SetFilter store their value and rebuild only when it differs
 * from the stored one.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;
using ZenleNix.Core;
using ZenleNix.Client;
using ZenleNix.Client.Database;
using System;

namespace ZenleNix.ControlCenter
{
    public class RuleProcessList_ViewModel : ObservableCollection<RuleProcess_ViewModel>
    {
        private DataGrid RuleProcessesDataGrid;
        private Rule ParentRule;
        private string Filter = "";

        public void InitListView(DataGrid value)
        {
            this.RuleProcessesDataGrid = value;
            this.RuleProcessesDataGrid.ItemsSource = this;
        }

        public void Update(bool ReloadSourcesFromDB)
        {
            using (WaitCursor cursor = new WaitCursor())
            {
                this.Clear();

                if (ReloadSourcesFromDB)
                {
                    Globals.Processes.Init();
                }

                // With no rule selected, the list stays empty.
                if (ParentRule != null)
                {
                    foreach (Process process in Globals.Processes)
                    {
                        RuleProcess_ViewModel processVM = new RuleProcess_ViewModel(process, ParentRule);

                        if (processVM.FilterMatch(Filter))
                        {
                            // Statistics are matched by process Guid; a process without a record
                            // keeps the view model's default hits, bytes and last-access values.
                            HitStat hitStat = Globals.ProcessHitStats.Find(p => p.Guid == process.Guid);
                            if (hitStat != null)
                            {
                                processVM.Hits = hitStat.Hits;
                                processVM.BytesIn = hitStat.BytesIn;
                                processVM.BytesOut = hitStat.BytesOut;
                                processVM.Date_LastAccessed = hitStat.LastAccess;
                            }
                            this.Add(processVM);
                        }
                    }
                }
            }
        }

        public void SetParentRule(Rule rule)
        {
            if (ParentRule != rule)
            {
                ParentRule = rule;
                Update(false);
            }
        }

        public void SetFilter(string filter = "")
        {
            if (this.Filter != filter)
            {
                this.Filter = filter;
                Update(false);
            }
        }
    }
}
