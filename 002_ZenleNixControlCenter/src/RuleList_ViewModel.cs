/*
 * Keeps a DataGrid filled with rules of one action type. Each row carries general hit counts from
 * the statistics database and must pass a pattern filter. Update rebuilds every row, newest
 * modification first, and can re-read rules from the database. AddRule, UpdateRule and
 * RemoveBySource change single rows in place without a rebuild. SetFilter and SetRuleAction store
 * the new value and rebuild from memory, only when it differs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;


using MicroMVVM;

using ZenleNix.ControlCenter.Properties;
using ZenleNix.Core;
using ZenleNix.Core.Helper;
using ZenleNix.Client;
using ZenleNix.Client.SQL;
using ZenleNix.Client.Database;
using ZenleNix.ControlCenter.Logic;

using Microsoft.Win32;



namespace ZenleNix.ControlCenter
{
    public class RuleList_ViewModel : ObservableCollection<Rule_ViewModel>
    {
        List<GeneralHitStat> HitStats = new List<GeneralHitStat>();
        /// <summary>
        /// Holds the enum's default value until SetRuleAction is called. It is passed to
        /// GetRulesByFilter on every rebuild.
        /// </summary>
        RuleAction Action;
        System.Windows.Controls.DataGrid dataGrid;

        string Filter = "";



        // UI Helpers

        public void SetFilter(string filter)
        {
            if (Filter != filter)
            {
                Filter = filter;
                Update(false);
            }
        }

        public void SetRuleAction(RuleAction action)
        {
            if (this.Action != action)
            {
                this.Action = action;
                Update(false);
            }
        }

        /// <summary>
        /// Must be called before UpdateRule, which reads the grid's selection.
        /// </summary>
        public void InitListView(System.Windows.Controls.DataGrid value)
        {
            this.dataGrid = value;
            this.dataGrid.ItemsSource = this;
            this.Clear();
            Update(true);
        }

        /// <summary>
        /// Inserts at the top to match the newest-first order. Neither the current action nor the
        /// filter is checked.
        /// </summary>
        public void AddRule(Rule_ViewModel ruleVM)
        {
            this.Insert(0, ruleVM);
        }

        /// <summary>
        /// Finds the row by rule Guid and puts the new view model at the same index. The grid's
        /// selected index is saved and restored, because removing the selected row clears the
        /// selection. For example, with row 4 selected and replaced, row 4 is selected again. If no
        /// row has the Guid, nothing is added.
        /// </summary>
        public void UpdateRule(Rule_ViewModel ruleVM)
        {
            Rule_ViewModel oldRule = this.FirstOrDefault(p => p.Rule.Guid == ruleVM.Rule.Guid);

            if (oldRule != null)
            {
                var pos = this.IndexOf(oldRule);
                var selectedIndex = this.dataGrid.SelectedIndex;

                this.Remove(oldRule);
                this.Insert(pos, ruleVM);

                this.dataGrid.SelectedIndex = selectedIndex;
            }
        }


        // Update

        public void Update(bool ReloadRulesFromDB)
        {
            WaitCursor waitCursor = new WaitCursor();
            try
            {
                // Clear previous data
                this.HitStats.Clear();
                this.Clear();

                // reload rules from db
                if (ReloadRulesFromDB)
                {
                    Globals.Rules.Init();
                }

                // Get Hits for general rule Hit Count
                using (StatsDB_Reader dbstats = new StatsDB_Reader())
                {
                    this.HitStats = dbstats.GetGeneralHitStats();
                }

                // Get Rules from global list and add it to the UI list
                List<Rule> ruleList = Globals.Rules.GetRulesByFilter (this.Action);

                AddRuleItems(ruleList);
            }
            finally
            {
                waitCursor.Dispose();
            }
        }


        public void RemoveBySource (Source source)
        {
            // ToList takes a snapshot, because removing items while enumerating this collection
            // would throw.
            var sublist = this.Where(p => p.Source.Guid == source.Guid).ToList();
            foreach (Rule_ViewModel i in sublist)
            {
                this.Remove(i);
            }
        }

        private void AddRuleItems(List<Rule> rules)
        {
            foreach (Rule rule in rules.OrderByDescending(p => p.Date_LastModified))
            {
                Rule_ViewModel newRuleItem = new Rule_ViewModel(rule);

                // Case-insensitive substring test on the pattern. An empty filter keeps every
                // rule.
                if (newRuleItem.FilterMatch (Filter))
                {
                    GeneralHitStat hitStat;

                    hitStat = HitStats.Find(p => p.RuleGuid == newRuleItem.Rule.Guid);
                    if (hitStat != null)
                    {
                        newRuleItem.Hits = hitStat.Hits;
                        newRuleItem.Date_LastAccessed = hitStat.LastAccessed;
                    }
                    
                    this.Add(newRuleItem);
                }
            }
        }
    }
}
