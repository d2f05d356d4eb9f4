/*
 * Keeps a DataGrid filled with rule rows shown against one selected process. Rows are built from
 * the global rule list, newest modification first, joined with general hit statistics and narrowed
 * by a case-insensitive pattern filter. InitListView only binds the grid. Rows appear once
 * SetParentProcess or SetFilter triggers an Update with a process set. Both setters rebuild from
 * rules already in memory and do nothing when the value is unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.ServiceModel;
using System.Collections.ObjectModel;
using System.Windows;

using Microsoft.Win32;

using MicroMVVM;

using ZenleNix.Core;
using ZenleNix.Core.XmlHelper;
using ZenleNix.Client;
using ZenleNix.Client.SQL;
using ZenleNix.Client.Database;

namespace ZenleNix.ControlCenter
{
    public class ProcessRuleList_ViewModel : ObservableCollection<ProcessRule_ViewModel>
    {
        System.Windows.Controls.DataGrid ProcessRuleDataGrid;
        List<GeneralHitStat> HitStats = new List<GeneralHitStat>();
        ZenleNix.Core.Process ParentProcess = null;

        string Filter = "";

        public void InitListView(System.Windows.Controls.DataGrid value)
        {
            this.ProcessRuleDataGrid = value;
            this.ProcessRuleDataGrid.ItemsSource = this;
        }

        /// <summary>
        /// When ReloadRulesFromDB is true, Globals.Rules is re-initialised before the rows are
        /// built. The wait cursor is disposed in finally, so it is restored even if a read throws.
        /// </summary>
        public void Update(bool ReloadRulesFromDB)
        {
            // With no process selected the list is emptied, so no rows of the previous process
            // stay in it.
            if (this.ParentProcess == null) { Clear(); return; };

            WaitCursor waitCursor = new WaitCursor();
            try
            {
                // Clear previous data
                HitStats.Clear();
                Clear();

                // reload rules from db
                if (ReloadRulesFromDB)
                {
                    Globals.Rules.Init();
                }

                // Get Hits for general rule Hit Count
                using (StatsDB_Reader dbstats = new StatsDB_Reader())
                {
                    HitStats = dbstats.GetGeneralHitStats();
                }

                // Get Rules from global list and add it to the UI list
                List<Rule> ruleList = Globals.Rules.GetRulesByFilter(RuleAction.None);

                AddRuleItems(ruleList);
            }
            finally
            {
                waitCursor.Dispose();
            }
        }


        private void AddRuleItems(List<Rule> rules)
        {
            // Most recently modified rules come first. Each row gets ParentProcess, so it can be
            // shown relative to the selected process.
            foreach (Rule rule in rules.OrderByDescending(p => p.Date_LastModified))
            {
                ProcessRule_ViewModel newRuleItem = new ProcessRule_ViewModel(rule, this.ParentProcess);

                // Substring match that ignores case under the current culture. For example, the
                // filter "Track" keeps a pattern "mytracker.net". An empty filter keeps every
                // rule.
                if (Filter == ""
                    || newRuleItem.Pattern.IndexOf(Filter, StringComparison.CurrentCultureIgnoreCase) >= 0
                    )
                {
                    GeneralHitStat hitStat;
                    
                    // Rules without a stats row keep their default hit count and last access. When
                    // rows share a GUID, the first one wins.
                    hitStat = HitStats.Find(p => p.RuleGuid == newRuleItem.Rule.Guid);
                    if (hitStat != null)
                    {
                        newRuleItem.Hits = hitStat.Hits;
                        newRuleItem.Date_LastAccessed = hitStat.LastAccessed;
                    }

                    Add(newRuleItem);
                }
            }
        }

        public void SetParentProcess(Core.Process process)
        {
            // Setting the same process again does nothing. Setting a different process, including
            // null, rebuilds the rows.
            if (this.ParentProcess != process)
            {
                this.ParentProcess = process;
                Update(false);
            }
        }

        public void SetFilter(string filter = "")
        {
            if (Filter != filter)
            {
                Filter = filter;
                Update(false);
            }
        }
    }
}
