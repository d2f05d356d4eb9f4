/*
 * Builds the process list shown in a DataGrid. The collection is bound as the grid's items source,
 * and each refresh rebuilds it from the shared Globals.Processes list. Only processes whose view
 * model matches the current filter text are kept, and each kept one gets its hit statistics from
 * the stats database. InitListView must run first to bind the grid, after which SetFilter and
 * Update repopulate the same collection in place.
 */
using System;
using System.Collections.ObjectModel;
using ZenleNix.Client;
using System.Windows;
using System.Windows.Controls;
using ZenleNix.Client.Helper;
using ZenleNix.Client.SQL;

namespace ZenleNix.ControlCenter
{
    public class ProcessList_ViewModel : ObservableCollection<Process_ViewModel>
    {
        private string Filter = "";

        private DataGrid ProcessesDataGrid;

        public ProcessList_ViewModel()
        {

        }

        /// <summary>
        /// Binding comes before Clear and Update, so the grid sees each Add that follows;
        /// Update(true) also reloads the process list from the database.
        /// </summary>
        public void InitListView(DataGrid processesDataGrid)
        {
            this.ProcessesDataGrid = processesDataGrid;
            this.ProcessesDataGrid.ItemsSource = this;
            this.Clear();
            this.Update(true);
        }

        /// <summary>
        /// With false, the processes already in Globals.Processes are reused and only the stats are
        /// reread; SetFilter uses this path.
        /// </summary>
        public void Update(bool ReloadSourcesFromDB)
        {
            using (WaitCursor wait = new WaitCursor())
            {
                Globals.ProcessHitStats.Clear();
                this.Clear();

                if (ReloadSourcesFromDB)
                {
                    Globals.Processes.Init();
                }

                using (StatsDB_Reader statsReader = new StatsDB_Reader())
                {
                    Globals.ProcessHitStats = statsReader.GetProcessHitStats();
                }

                foreach (var process in Globals.Processes)
                {
                    Process_ViewModel process_VM = new Process_ViewModel(process);
                    if (process_VM.FilterMatch(Filter))
                    {
                        // Linear search for each process; a process with no stats row keeps the
                        // view model's defaults of zero hits and null bytes and date.
                        Client.Database.HitStat hitStat = Globals.ProcessHitStats.Find(p => p.Guid == process.Guid);

                        if (hitStat != null)
                        {
                            process_VM.Hits = hitStat.Hits;
                            process_VM.BytesIn = hitStat.BytesIn;
                            process_VM.BytesOut = hitStat.BytesOut;
                            process_VM.Date_LastAccessed = hitStat.LastAccess;
                        }

                        this.Add(process_VM);
                    }
                }
            }
        }

        public void SetFilter(string filter = "")
        {
            // An unchanged filter returns early, so no stats query or rebuild happens.
            if (this.Filter == filter)
                return;

            this.Filter = filter;
            this.Update(false);
        }
    }
}
