/*
 * Keeps a WPF DataGrid filled with one row per category, built from the global category list and
 * joined with hit counts read from the statistics database. InitListView binds the grid to this
 * collection and does a first load that re-reads categories from the database. SetFilter stores a
 * usage filter and a name filter and rebuilds from the categories already in memory. Every rebuild
 * clears the rows and the hit statistics, then adds each category that passes both filters.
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
    public class CategoryList_ViewModel : ObservableCollection<Category_ViewModel>
    {
        System.Windows.Controls.DataGrid dataGrid;
        List<CategoryHitStat> categoryHitStats = new List<CategoryHitStat>();

        Category.UsageFilter CategoryUsageFilter;
        string Filter = "";

        
        

        // UI Helper

        public void InitListView(System.Windows.Controls.DataGrid value)
        {
            this.dataGrid = value;
            this.dataGrid.ItemsSource = this;
            this.Clear();
            Update(true);
        }


        /// <summary>
        /// Clears both lists before anything is read, so a failed stats read leaves an empty grid
        /// rather than stale rows. When ReloadCategoriesFromDB is true, Globals.Categories is
        /// re-initialised first. The wait cursor is disposed in finally, so it is restored even if
        /// a database read throws.
        /// </summary>
        public void Update(bool ReloadCategoriesFromDB)
        {
            WaitCursor waitCursor = new WaitCursor();
            try
            {
                // Clear previous data
                this.categoryHitStats.Clear();
                this.Clear();

                if (ReloadCategoriesFromDB)
                {
                    Globals.Categories.Init();
                }


                // Get Hits for general category Hit Count [from service statsdb]
                using (StatsDB_Reader dbstats = new StatsDB_Reader())
                {
                    this.categoryHitStats = dbstats.GetCategoryHitStats();
                }


                // Get Categories from global list and add it to the UI list
                foreach (ZenleNix.Core.Category ruleCategory in Globals.Categories)
                {
                    Category_ViewModel categoryVM = new Category_ViewModel(ruleCategory);

                    // Filter by usage, i.e. number of rules selection
                    if (categoryVM.FilterMatch(CategoryUsageFilter, Filter))
                    {
                        CategoryHitStat hitStat;

                        // Linear search for each category. A category with no stats row keeps Hits
                        // at 0 and LastAccessed at null from its constructor. If several rows
                        // share a GUID, only the first is used.
                        hitStat = categoryHitStats.Find(p => p.CategoryGUID == ruleCategory.Guid);
                        if (hitStat != null)
                        {
                            categoryVM.Hits = hitStat.Hits;
                            categoryVM.LastAccessed = hitStat.LastAccess;
                        }
                        this.Add(categoryVM);
                    }
                }
            }
            finally
            {
                waitCursor.Dispose();
            }
        }




        /// <summary>
        /// A rebuild happens only when the usage filter or the text differs from the stored one. It
        /// passes false, so categories are filtered again from memory and not reloaded.
        /// </summary>
        public void SetFilter(Category.UsageFilter categoryUsageFilter, string filter = "")
        {
            if (Filter != filter
                || CategoryUsageFilter != categoryUsageFilter
                )
            {
                CategoryUsageFilter = categoryUsageFilter;
                Filter = filter;
                Update(false);
            }
        }
    }
}
