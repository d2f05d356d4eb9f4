/*
 * Code-behind for the control center's main window, covering the rules, categories, sources,
 * processes, log, statistics and settings tabs. Most handlers read the selected grid rows, ask
 * through a dialog or MessageBoxEx, change the shared Globals stores or Config, and then refresh
 * the list view models bound to the grids. Window_Loaded runs Init_All, which binds those view
 * models to their grids, loads the statistics database, starts file watchers on the stats and rule
 * databases, and fills the service and proxy controls. The watcher callbacks run their reloads on
 * the UI thread through the application dispatcher. The flags UpdatingServiceStatus and
 * UpdatingSettings mute change handlers while the code sets control values itself, and a
 * WM_GETMINMAXINFO hook keeps the maximized window inside the monitor's working area.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.ServiceProcess;
using Microsoft.Win32;

using ZenleNix.Client;
using ZenleNix.Core;
using ZenleNix.ControlCenter.Logic;
using ZenleNix.ControlCenter.UI_Elements;
using ZenleNix.ControlCenter.UI_Elements.Controls;
using System.Windows.Data;
using ZenleNix.ControlCenter.Helpers;


namespace ZenleNix.ControlCenter
{
    /// <summary>
    /// The main window centering around all settings and features
    /// </summary>
    public partial class MainWindow : Window, IDisposable
    {
        #region Constants

        /// <summary>
        /// Fallback size used by LoadWindowPosition when no usable position is saved, or when a
        /// saved width or height is negative.
        /// </summary>
        private const Int32 WINDOW_DEFAULT_WIDTH = 900;
        private const Int32 WINDOW_DEFAULT_HEIGHT = 650;

        #endregion

        #region Types

        #endregion

        #region Private members (Overview)

        /// <summary>
        /// Bound to CategoryDataGrid in Init_Views. The handlers below call Update(true) after
        /// changes that went to the database, the same flag UpdateAllViews passes as ReloadFromDB.
        /// </summary>
        private CategoryList_ViewModel Category_ItemList = new CategoryList_ViewModel();
        /// <summary>
        /// Set by casting the type combo's SelectedIndex, so the combo's item order must match the
        /// enum's member order. It is kept here so the text filter handler can pass it again with
        /// each new text.
        /// </summary>
        private Category.UsageFilter Category_UsageFilter;
        /// <summary>
        /// Last text typed in the category filter box, starting empty. Every SetFilter call sends
        /// it together with Category_UsageFilter, so changing one filter keeps the other.
        /// </summary>
        private String Category_Filter="";

        /// <summary>
        /// Bound to ProcessDataGrid. The process tab filters by text only, using Process_Filter.
        /// </summary>
        private ProcessList_ViewModel Process_ItemList = new ProcessList_ViewModel();
        private String Process_Filter="";

        /// <summary>
        /// Bound to RuleDataGrid. Category, source and process handlers also refresh it, because
        /// those changes can alter how rules are listed.
        /// </summary>
        private RuleList_ViewModel Rule_ItemList = new RuleList_ViewModel();

        #region Stats

        /// <summary>
        /// Given this window and the Status element in Init_Stats, then filled from the stats
        /// database on each OnStatsDBChanged call.
        /// </summary>
        private DashboardStatistics DashboardStatistics = new DashboardStatistics();
        /// <summary>
        /// Initialized in Init_Stats only after the first stats load, because it reads from
        /// LogWatcher.
        /// </summary>
        private Statistics.TopStats TopStats = new Statistics.TopStats();

        #endregion

        #region Log

        /// <summary>
        /// Feeds LogDataGrid; it is loaded from the stats database together with the domain
        /// statistics and the dashboard.
        /// </summary>
        private LogWatcher LogWatcher = new LogWatcher();
        /// <summary>
        /// Shared filter state for the log grid, starting at the Last_3_Month range. The time-span,
        /// text and log-type handlers each change one part of it, and UpdateLogListView then passes
        /// the whole object to LogWatcher.
        /// </summary>
        private LogWatcherParameters logWatcherParam = new LogWatcherParameters(Client.Helper.TimeSpanSelected.Range.Last_3_Month);

        #endregion

        #region Service

        /// <summary>
        /// Used for the running state and the startup type, and disposed in Dispose(true).
        /// </summary>
        private Service service = new Service();
        #endregion

        #region Settings

        private SourceList_ViewModel Source_ItemList = new SourceList_ViewModel();
        /// <summary>
        /// Cast from the source type combo's SelectedIndex, so the combo order must match the enum
        /// order; sent with Source_Filter on every SetFilter call.
        /// </summary>
        private Source.UsageFilter Source_UsageFilter;
        private String Source_Filter="";
        #endregion

        #endregion


        #region Private members (Statistics)

        /// <summary>
        /// Grouped domain statistics behind StatsDataGrid. Its time range, text filter and grouping
        /// are set by the statistics handlers.
        /// </summary>
        private DomainStatsList DomainStatsList = new DomainStatsList();

        #endregion

        #region Private members

        /// <summary>
        /// Watches the stats database file and calls OnStatsDBChanged when it changes. The rule
        /// database uses RuleDB_Writer.FileWatcher instead.
        /// </summary>
        private FileWatcher FileWatcher = new FileWatcher();

        /// <summary>
        /// True only inside UpdateServiceStatus. Setting ServiceSlider.IsChecked there raises
        /// Checked or Unchecked, and the slider handlers skip their start and stop calls while this
        /// is set.
        /// </summary>
        private Boolean UpdatingServiceStatus=false;
        /// <summary>
        /// True while LoadSettings or LanguageChanged set controls, so that SettingsChanged and a
        /// nested LanguageChanged return early instead of writing the values straight back into
        /// Config.
        /// </summary>
        private Boolean UpdatingSettings=false;

        /// <summary>
        /// Makes a second Dispose call a no-op.
        /// </summary>
        private Boolean disposed;

        #endregion

        #region Private methods (Category)

        // Add new Category
        private void Category_Add_Click(Object sender, RoutedEventArgs e)
        {
            var dlg = new CategoryDialog(true, null);
            dlg.ShowDialog();
            // ShowDialog blocks until the dialog closes, so DialogResult is final here. Only a
            // true result reloads the list; null or false leaves it as it was.
            if (dlg.DialogResult != null && dlg.DialogResult.Value)
            {
                // Reloads the category list from the database, passing true as ReloadFromDB does
                // in UpdateAllViews.
                Category_ItemList.Update(true);
            }
        }

        // Edit Category
        private void Category_Edit_Click(Object sender, RoutedEventArgs e)
        {
            // Read-only categories cannot be edited. This returns without a message;
            // Category_UpdateButtons already disables the button for that case, and the check also
            // covers the double-click path.
            if (Category_IsReadOnlySelected())
                return;

            var categoryVM = (Category_ViewModel)CategoryDataGrid.SelectedItem;
            // Null when no row is selected.
            if (categoryVM == null) return;

            // Passes the model object, not the view model, so the dialog edits the Category
            // itself.
            var dlg = new CategoryDialog(false, categoryVM.Category);
            dlg.ShowDialog();
            if (dlg.DialogResult != null && dlg.DialogResult.Value)
            {
                Category_ItemList.Update(true);
            }
        }

        // Remove Category
        private void Category_Remove_Click(Object sender, RoutedEventArgs e)
        {
            // Read-only categories can still be removed, but only after an extra Yes/No question.
            // No ends here, and Yes continues to the normal confirmation below.
            if (Category_IsReadOnlySelected())
            {
                var resultQuestion = MessageBoxEx.Show(ZenleNix.ControlCenter.Properties.Resources.Source_Delete_ReadOnly_Msg,
                                                 ZenleNix.ControlCenter.Properties.Resources.Source_Delete_Title,
                                                 MessageBoxButton.YesNo,
                                                 MessageBoxImage.Question);
                if (resultQuestion == MessageBoxResult.No)
                    return;
            }

            // Copies the selection into a list first, so the same set of rows is counted,
            // confirmed and removed even if the grid changes in between.
            var categoryVMs = new List<Category_ViewModel>();
            foreach (Category_ViewModel categoryVM in CategoryDataGrid.SelectedItems)
                categoryVMs.Add(categoryVM);

            // Sums the rule counts of all selected categories. Example: two categories linked to 3
            // and 2 rules give numRules 5, and the texts for several categories are used.
            Int64 numRules = 0;
            foreach (var categoryVM in categoryVMs)
                numRules += categoryVM.AssociatedRulesCount;

            // The category count chooses between the single-category and several-category text
            // sets. Each set is handed to Logic.Helper.MessageString together with numRules.
            var resultMsgBox = MessageBoxEx.Show(
                                         categoryVMs.Count == 1 ?
                                             Logic.Helper.MessageString(numRules,
                                                                  ZenleNix.ControlCenter.Properties.Resources.Category_Remove_Msg_Category_1_AssocRules_0,
                                                                  ZenleNix.ControlCenter.Properties.Resources.Category_Remove_Msg_Category_1_AssocRules_1,
                                                                  ZenleNix.ControlCenter.Properties.Resources.Category_Remove_Msg_Category_1_AssocRules_N) :
                                             Logic.Helper.MessageString(numRules,
                                                                  ZenleNix.ControlCenter.Properties.Resources.Category_Remove_Msg_Category_N_AssocRules_0,
                                                                  ZenleNix.ControlCenter.Properties.Resources.Category_Remove_Msg_Category_N_AssocRules_1,
                                                                  ZenleNix.ControlCenter.Properties.Resources.Category_Remove_Msg_Category_N_AssocRules_N),
                                         ZenleNix.ControlCenter.Properties.Resources.Category_Remove_Title,
                                         MessageBoxButton.YesNo,
                                         MessageBoxImage.Question);
            if (resultMsgBox == MessageBoxResult.Yes)
            {
                // The wait cursor lasts only for the removal and reload, and is restored when the
                // using block ends.
                using (new WaitCursor())
                {
                    var categories = new List<ZenleNix.Core.Category>();
                    foreach (var categoryVM in categoryVMs)
                        categories.Add(categoryVM.Category);

                    // Removes the whole selection in one call. Afterwards UpdateAllViews(true)
                    // reloads rules, categories, sources and processes, not only this grid.
                    Globals.Categories.RemoveCategories(categories);

                    // Update rule vm
                    UpdateAllViews(true);
                }
            }
        }

        private void Category_SelectAll_Click(Object sender, RoutedEventArgs e)
        {
        }

        private void Category_UnselectAll_Click(Object sender, RoutedEventArgs e)
        {
        }

        // Change the filter
        private void Category_ShowCategoryType_SelectionChanged(Object sender, RoutedEventArgs e)
        {
            // The ComboBox index maps directly onto the enum, so index 0 is the enum's first
            // member. The stored text filter is passed again so it stays in force.
            Category_UsageFilter = (Category.UsageFilter)((ComboBox)sender).SelectedIndex;
            Category_ItemList.SetFilter(Category_UsageFilter,
                                        Category_Filter);
        }

        // Checks whether any readonly item is selected
        private Boolean Category_IsReadOnlySelected()
        {
            // Checks every selected row, so one read-only category among several makes the result
            // true. With no selection the result is false.
            if (CategoryDataGrid.SelectedItems.Count > 0)
            {
                foreach (Category_ViewModel categoryVM in CategoryDataGrid.SelectedItems)
                {
                    if (categoryVM.Category.IsReadOnly)
                        return (true);
                }
            }

            return (false);
        }

        // Checks/Updates activate/deactivate buttons
        private void Category_DataGrid_SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            Category_UpdateButtons();
        }

        // Filter textbox has changes
        private void Category_FilterControl_UpdateFilterEvent(object sender, EventArgs e)
        {
            var textBox = (TextBox)sender;
            // Stores the text, so that a later change of the type combo still applies it.
            Category_Filter = textBox.Text;
            
            Category_ItemList.SetFilter(Category_UsageFilter,
                                        Category_Filter);
        }

        // Updates the rules view on rule enable/disable click
        private void Category_ActiveSlider_Click(Object sender, RoutedEventArgs e)
        {
            // Refreshes the rule grid with false as ReloadFromDB after a category is switched on
            // or off.
            Rule_ItemList.Update(false);
        }

        // Enables/disables the buttons, E.g. forbid the modification of readonly items
        private void Category_UpdateButtons()
        {
            // Edit needs exactly one selected row, and that row must not be read-only.
            Category_Edit.IsEnabled = (((CategoryDataGrid.SelectedItems.Count == 1) && !Category_IsReadOnlySelected()));
            // Remove stays enabled for read-only rows, because Category_Remove_Click asks an extra
            // question for them.
            Category_Remove.IsEnabled = (CategoryDataGrid.SelectedItems.Count > 0);
        }

        private void Category_DataGrid_MouseDoubleClick(Object sender, MouseButtonEventArgs e)
        {
            // Double-clicking empty grid space leaves SelectedItem null and opens nothing.
            if (CategoryDataGrid.SelectedItem != null)
                Category_Edit_Click(sender, e);
        }
        #endregion

        #region Private methods (Process)

        // Filter textbox has changes
        private void Process_FilterControl_UpdateFilterEvent(object sender, EventArgs e)
        {
            var textBox = (TextBox)sender;
            Process_Filter = textBox.Text;
            // The process list has no type filter, so only the text is passed.
            Process_ItemList.SetFilter(Process_Filter);
        }

        private void ShowEditProcessDialog(Core.Process process)
        {
            // Shown modally. Only a true result reloads the process list from the database.
            var dlg = new ProcessDialog(process);
            dlg.ShowDialog();

            Boolean? dialogResult = dlg.DialogResult;
            if (dialogResult != null && dialogResult.Value)
                Process_ItemList.Update(true);
        }

        // Edit button clicked
        private void Process_Edit_Click(Object sender, RoutedEventArgs e)
        {
            // Null when nothing is selected; in that case no dialog opens.
            var processVM = (Process_ViewModel)ProcessDataGrid.SelectedItem;
            if (processVM != null)
                ShowEditProcessDialog(processVM.Process);
        }

        // Remove button clicked
        private void Process_Remove_Click(Object sender, RoutedEventArgs e)
        {
            // Get question from resources
            string question;

            // One selected row uses the fixed single-process text. Otherwise the many-processes
            // text is formatted with the selection count, so 3 selected rows put 3 into the
            // message.
            if (ProcessDataGrid.SelectedItems.Count == 1)
                question = Properties.Resources.Process_RemoveOneProcess;
            else
                question = String.Format(Properties.Resources.Process_RemoveManyProcesses, ProcessDataGrid.SelectedItems.Count);

            // Display message box
            var result = MessageBoxEx.Show(question,
                                         Properties.Resources.Process_RemoveTitle,
                                         MessageBoxButton.YesNo,
                                         MessageBoxImage.Question);

            // Process message box results ...
            if (result == MessageBoxResult.Yes)
            {
                // Process yes case
                var processes = new List<Core.Process>();
                // Collects the model objects of all selected rows, so the whole selection is
                // deleted in one DeleteProcesses call.
                foreach (Process_ViewModel processVM in ProcessDataGrid.SelectedItems)
                    processes.Add(processVM.Process);

                Globals.Processes.DeleteProcesses(processes);
                // Both the process and the rule grids are refreshed with false as ReloadFromDB
                // after the delete.
                Process_ItemList.Update(false);
                Rule_ItemList.Update(false);
            }
        }

        // Change the filter
        private void Process_ShowSourceType_SelectionChanged(Object sender, RoutedEventArgs e)
        {
            // Applies the current text filter again; this grid has no type filter to change.
            Process_ItemList.SetFilter(Process_Filter);
        }

        // Enables/disables the buttons, E.g. forbid the modification of readonly items
        private void Process_UpdateButtons()
        {
            // Edit needs exactly one row, while Remove works for any non-empty selection.
            Process_Edit.IsEnabled = (ProcessDataGrid.SelectedItems.Count == 1);
            Process_Remove.IsEnabled = (ProcessDataGrid.SelectedItems.Count > 0);
        }

        private void Process_DataGrid_MouseDoubleClick(Object sender, MouseButtonEventArgs e)
        {
            if (ProcessDataGrid.SelectedItem != null)
                Process_Edit_Click(sender, e);
        }

        // Checks/Updates activate/deactivate buttons
        private void Process_DataGrid_SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            Process_UpdateButtons();
        }

        private void Process_Add_Click(Object sender, RoutedEventArgs e)
        {
        }

        private void ProcessDataGrid_ContextMenu_OpenFileInExplorer_Click(Object sender, RoutedEventArgs e)
        {
            // See https://msdn.microsoft.com/en-us/library/aa970539(VS.80).aspx
            var menu_item = (MenuItem)sender;
            // Walks from the clicked menu item to its ContextMenu and then to the grid the menu
            // was opened on.
            var ctx_menu = (ContextMenu)menu_item.Parent;
            var dataGrid = (DataGrid)ctx_menu.PlacementTarget;
            // Uses the item of the first selected cell, so at least one cell must be selected when
            // the menu is used.
            var first_process = (Process_ViewModel)dataGrid.SelectedCells[0].Item;
            first_process.OpenFileInExplorer();
        }

        #endregion

        #region Private methods (Rule)

        // Filter textbox has changed
        private void FilterControl_UpdateFilterEvent(Object sender, EventArgs e)
        {
            var textBox = (TextBox)sender;
            // Passes the text straight to the rule list; this filter text is not kept in a field.
            Rule_ItemList.SetFilter(textBox.Text);
        }

        // Enables/disables the buttons, E.g. forbid the modification of readonly items
        private void Rule_UpdateButtons()
        {
            var selCount = RuleDataGrid.SelectedItems.Count;
            // SelectedIndex is -1 when nothing is selected, so editable starts true only for a
            // non-empty selection.
            Boolean editable = (RuleDataGrid.SelectedIndex >= 0);

            var selItemsList = RuleDataGrid.SelectedItems.Cast<Rule_ViewModel>().ToList();
            // One imported row anywhere in the selection turns editing off for the whole
            // selection.
            var importedItem = selItemsList.Find(p => p.IsImported);
            if (importedItem != null)
                editable = false;

            // Example: three selected rows with one imported disable Edit and Remove, but Export
            // stays enabled, because it only needs a selection.
            Rule_Edit.IsEnabled = (editable) && (selCount >= 1);
            Rule_Remove.IsEnabled = editable;
            Rule_Export.IsEnabled = (selCount > 0);
        }

        // State of an item has changed
        void CheckBox_Click(Object sender, RoutedEventArgs e)
        {
            // Re-evaluates the buttons when a row's checkbox is clicked.
            Rule_UpdateButtons();
        }


        // Edit an existing host
        void rulesDataGrid_MouseDoubleClick(Object sender, MouseButtonEventArgs e)
        {
            // Opens the edit path only when a row is selected; Rule_Edit_Click then chooses single
            // or multiple editing by the selection count.
            if (RuleDataGrid.SelectedItem != null)
                Rule_Edit_Click(sender, e);
        }

        private void Rule_SelectAll_Click(Object sender, RoutedEventArgs e)
        {
            // SelectAll changes the selection, and the buttons are refreshed straight away.
            RuleDataGrid.SelectAll();
            Rule_UpdateButtons();
        }

        private void Rule_UnselectAll_Click(Object sender, RoutedEventArgs e)
        {
            RuleDataGrid.UnselectAll();
            Rule_UpdateButtons();
        }

        // Checks/Updates activate/deactivate buttons
        private void RulesDataGrid_SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            Rule_UpdateButtons();
        }

        // Add button clicked
        private void Rule_Add_Click(Object sender, RoutedEventArgs e)
        {
            // The dialog starts with no rule to copy.
            var ruleDialog = new RuleDialog(RuleDialog.EditType.Add, (Rule)null);
            // Registers ProcessRuleDialogResult, which stores the rule and updates the grid when
            // the dialog reports success.
            ruleDialog.UpdateOnSucess(ProcessRuleDialogResult);
            ruleDialog.Show();
            // Show opens the dialog without waiting for it, so saving is handled by the callback
            // registered above rather than by code after this call.
            if (ruleDialog.DialogResult != null && ruleDialog.DialogResult.Value)
            {
                UpdateAllViews(false);
            }
        }

        /// <summary>
        /// Callback from RuleDialog on success. Add inserts the new rule and appends its view
        /// model; Edit updates the rule and its row. EditMultiple copies the shared fields from the
        /// dialog's merged rule into every selected rule, then reloads the rule list.
        /// </summary>
        private void ProcessRuleDialogResult(Rule_EditViewModel ruleEditVM,
                                             RuleDialog.EditType editType)
        {
            // Add rule?
            if (editType == RuleDialog.EditType.Add)
            {
                Log.Debug("Add user rule to rule set");
                // Stores the rule first and then adds the dialog's view model to the list
                // directly, without reloading the list.
                Globals.Rules.InsertUserRule(ruleEditVM.Rule);

                // Update rule vm
                Rule_ItemList.AddRule(ruleEditVM.RuleVM);
            }
            // Edit rule?
            else if (editType == RuleDialog.EditType.Edit)
            {
                Log.Debug("Edit user rule in rule set");
                // Stores the change and then replaces the matching row with the dialog's view
                // model.
                Globals.Rules.UpdateUserRule(ruleEditVM.Rule);

                // Update rule vm
                Rule_ItemList.UpdateRule(ruleEditVM.RuleVM);
            }
            // Edit multiple rules?
            else if (editType == RuleDialog.EditType.EditMultiple)
            {
                Log.Debug("Edit multiple user rules in rule set");

                // The dialog showed the first rule's processes; ticks changed there go to all rules.
                var firstRuleVM = RuleDataGrid.SelectedItems.Cast<Rule_ViewModel>().FirstOrDefault();
                // SequenceEqual compares order as well as content, so the same process GUIDs in a
                // different order also count as a change and are copied to every rule.
                var processesChanged = firstRuleVM != null && !ruleEditVM.Rule.Process_Guid_List.SequenceEqual(firstRuleVM.Rule.Process_Guid_List);

                // Reads the grid's current selection, which must still be the set of rules the
                // dialog was opened for.
                foreach (Rule_ViewModel ruleVM in RuleDataGrid.SelectedItems)
                {
                    // Only Enabled, Action, Category and Comment are copied, and the processes when
                    // changed. A null value, or an Action of 0, marks a mixed field and leaves each
                    // rule's own value. Pattern, IsRegEx and Source are never changed here.
                    if (ruleEditVM.Rule.Enabled != null)
                        ruleVM.Rule.Enabled = ruleEditVM.Rule.Enabled;
                    if (ruleEditVM.Rule.Action != 0)
                        ruleVM.Rule.Action = ruleEditVM.Rule.Action;
                    if (ruleEditVM.Rule.Category != null)
                        ruleVM.Rule.Category = ruleEditVM.Rule.Category;
                    if (ruleEditVM.Rule.Comment != null)
                        ruleVM.Rule.Comment = ruleEditVM.Rule.Comment;
                    if (processesChanged)
                        ruleVM.Rule.Process_Guid_List = new List<Guid>(ruleEditVM.Rule.Process_Guid_List);
                    // Saves each changed rule with its own UpdateUserRule call.
                    Globals.Rules.UpdateUserRule(ruleVM.Rule);
                }

                // Update rule vm
                Rule_ItemList.Update(true);
            }
        }

        // Remove button clicked
        private void Rule_Remove_Click(Object sender, RoutedEventArgs e)
        {
            // Get question from resources
            string question;

            // One row uses the fixed single-rule text; otherwise the count is formatted into the
            // many-rules text.
            if (RuleDataGrid.SelectedItems.Count == 1)
            {
                question = ZenleNix.ControlCenter.Properties.Resources.Rule_RemoveOneRule;
            }
            else
            {
                question = String.Format(ZenleNix.ControlCenter.Properties.Resources.Rule_RemoveManyRules, RuleDataGrid.SelectedItems.Count);
            }

            // Display message box
            var result = MessageBoxEx.Show(question, ZenleNix.ControlCenter.Properties.Resources.Rule_RemoveTitle, MessageBoxButton.YesNo, MessageBoxImage.Question);

            // Process message box results ...
            if (result == MessageBoxResult.Yes)
            {
                // Process yes case
                using (new WaitCursor())
                {
                    // Collects the selected rules first so they are deleted in one DeleteUserRules
                    // call.
                    var ruleArray = new List<Rule>();
                    foreach (Rule_ViewModel ruleVM in RuleDataGrid.SelectedItems)
                        ruleArray.Add(ruleVM.Rule);

                    // Deletes the rules and then refreshes the rule grid with false as
                    // ReloadFromDB.
                    Globals.Rules.DeleteUserRules(ruleArray);

                    // Update rule vm
                    Rule_ItemList.Update(false);
                }
            }
        }

        // Show an add host dialog
        void Rule_Edit_Click(Object sender, RoutedEventArgs e)
        {
            // With no selection, this acts as Add. One row opens the single-rule editor, and
            // several rows open the merged editor.
            if (RuleDataGrid.SelectedItems.Count == 0)
            {
                // An empty host gives the pattern "/@" in ShowAddRuleDialog.
                ShowAddRuleDialog("", RuleAction.Block);
            }
            else if (RuleDataGrid.SelectedItems.Count == 1)
            {
                var ruleVM = (Rule_ViewModel)RuleDataGrid.SelectedItem;
                // The dialog receives the view model itself, so ProcessRuleDialogResult can pass
                // the updated RuleVM to UpdateRule.
                ShowEditRuleDialog(ruleVM);
            }
            else if (RuleDataGrid.SelectedItems.Count > 1)
            {
                ShowEditMultipleRulesDialog();
            }
        }

        private void ShowEditRuleDialog(Rule_ViewModel ruleVM)
        {
            var ruleDialog = new RuleDialog(RuleDialog.EditType.Edit, ruleVM);
            ruleDialog.UpdateOnSucess(ProcessRuleDialogResult);
            ruleDialog.Show();
        }

        private void ShowEditMultipleRulesDialog()
        {
            // A blank rule that is replaced by a clone of the first selected rule as soon as the
            // loop runs.
            var showRule = new Rule("",
                                    (Category)null,
                                    (Source)null,
                                    RuleAction.Default,
                                    (String)null);

            // Counts rows, so that only the first selected rule is cloned and every later one is
            // compared against the merged result.
            var index = 0;
            foreach (Rule_ViewModel curRuleVM in RuleDataGrid.SelectedItems)
            {
                if (index == 0)
                {
                    // Get from first rule, with a process list of its own
                    showRule = (Rule)curRuleVM.Rule.Clone();
                    showRule.Process_Guid_List = new List<Guid>(showRule.Process_Guid_List);
                }
                else
                {
                    // Clear what differs in the next
                    if (showRule.Pattern != curRuleVM.Rule.Pattern)
                        showRule.Pattern = null;
                    // Each field that differs from any later rule is cleared, and a cleared field
                    // stays cleared. Example: three rules all set to Block, two in category A and
                    // one in B, end with Action Block and Category null, so the dialog shows Block
                    // and a blank category.
                    if (showRule.IsRegEx != curRuleVM.Rule.IsRegEx)
                        showRule.IsRegEx = null;
                    if (showRule.Enabled != curRuleVM.Rule.Enabled)
                        showRule.Enabled = null;
                    // Action cannot be null, so a mixed Action is marked with RuleAction.Default
                    // instead.
                    if (showRule.Action != curRuleVM.Rule.Action)
                        showRule.Action = RuleAction.Default;
                    if (showRule.Category != curRuleVM.Rule.Category)
                        showRule.Category = null;
                    if (showRule.Source != curRuleVM.Rule.Source)
                        showRule.Source = null;
                    if (showRule.Comment != curRuleVM.Rule.Comment)
                        showRule.Comment = null;
                }
                index++;
            }

            // The merged rule goes to the dialog in EditMultiple mode. The callback then copies
            // back only the fields the user left set.
            var ruleDialog = new RuleDialog(RuleDialog.EditType.EditMultiple,
                                            showRule);
            ruleDialog.UpdateOnSucess(ProcessRuleDialogResult);
            ruleDialog.Show();
        }

        private void ShowAddRuleDialog(String host,
                                       RuleAction defaultAction)
        {
            // The host gets "/@" appended. Example: "example.com" becomes the pattern
            // "example.com/@", and an empty host gives "/@".
            var fullPath = host + "/@";
            // New rules start in the global default category and source with an empty comment.
            var showRule = new Rule(fullPath,
                                    Globals.DefaultCategory,
                                    Globals.DefaultSource,
                                    defaultAction,
                                    "");

            var ruleDialog = new RuleDialog(RuleDialog.EditType.Add, showRule);
            ruleDialog.UpdateOnSucess(ProcessRuleDialogResult);
            ruleDialog.Show();
        }

        // Update visiblity on rule enable/disable click
        private void RulesActiveSlider_Click(Object sender, RoutedEventArgs e)
        {
            // Refreshes the rule grid with false as ReloadFromDB.
            Rule_ItemList.Update(false);
        }


        // Change the filter
        private void ShowRuleAction_SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            // The order of the combo items fixes the mapping: 1 is Allow, 2 is Ask, 3 is Block.
            // Index 0, -1 and any other value select RuleAction.Default.
            Int32 index = ((ComboBox)sender).SelectedIndex;

            RuleAction action;
            switch (index)
            {
                case 1:
                    action = RuleAction.Allow;
                    break;
                case 2:
                    action = RuleAction.Ask;
                    break;
                case 3:
                    action = RuleAction.Block;
                    break;
                case 0:
                default:
                    action = RuleAction.Default;
                    break;
            }

            // Filters the rule grid by the chosen action.
            Rule_ItemList.SetRuleAction(action);
        }
        #endregion

        #region Private methods (Rule imports)

        #region Rule imports

        // Rule import
        private void Rule_Import_Click(Object sender, RoutedEventArgs e)
        {
            try
            {
                // An empty file name ends the import without a message.
                var filename = ImportExport.BrowseForImportDialog();
                if (filename.Length == 0)
                    return;

                // The file becomes a new enabled source stored as Imported, with its path set to
                // the chosen file.
                var source = new Source();
                RulesExchange.ImportStatistics importStats;
                using (new WaitCursor())
                {
                    var re = new RulesExchange();
                    source.SourceStorageLocation = Source.StorageLocation.Imported;
                    source.Path = filename;
                    source.Enabled = true;
                    // Returns counts of found and added sources, categories, processes and rules,
                    // and a Success flag.
                    importStats = re.ImportSourceFromFile(source);
                }

                // Show message box
                if (importStats.Success)
                {
                    // Reloads every list before the message appears, so the grids already show the
                    // imported items.
                    UpdateAllViews(true);

                    // Eight values go into the success text, in pairs of found and added for
                    // sources, categories, processes and rules.
                    String result = String.Format(
                            Properties.Resources.ImportFile_Msg_Success,
                            importStats.SourcesFound,
                            importStats.SourcesAdded,
                            importStats.CategoriesFound,
                            importStats.CategoriesAdded,
                            importStats.ProcessesFound,
                            importStats.ProcessesAdded,
                            importStats.RulesFound,
                            importStats.RulesAdded);
                    MessageBoxEx.Show(result, Properties.Resources.ImportFile_Msg_Title, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBoxEx.Show(Properties.Resources.ImportFile_Msg_Error, Properties.Resources.ImportFile_Msg_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (RulesExchange.SourceAlreadyExists_Exception)
            {
                MessageBoxEx.Show(Properties.Resources.ImportFile_Msg_Exception_SourceAlreadyExists, Properties.Resources.ImportFile_Msg_Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch
            {
                MessageBoxEx.Show(Properties.Resources.ImportFile_Msg_Error, Properties.Resources.ImportFile_Msg_Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // Export all Rules
        private void Rule_Export_Click(Object sender, RoutedEventArgs e)
        {
            // Exports only the selected rows, in selection order.
            var ruleArray = RuleDataGrid.SelectedItems.Cast<Rule_ViewModel>().ToList();
            ImportExport.ExportRules(ruleArray);
        }

        #endregion

        #endregion

        #region Private methods (General)

        #region Service Button clicked
        private void Service_HintWhenStopped_MouseLeftButtonDown(Object sender, RoutedEventArgs e)
        {
            // Both selections are queued on the dispatcher in this order, so the settings tab is
            // selected before its system sub-tab.
            Dispatcher.BeginInvoke((Action)delegate ()
            {
                Tab_Main_Settings.IsSelected = true;
            });

            Dispatcher.BeginInvoke((Action)delegate ()
            {
                TabControl_Settings_System.IsSelected = true;
            });
        }
        #endregion

        #region Stats block click
        private void Stats_Rules_MouseLeftButtonDown(Object sender, RoutedEventArgs e)
        {
            // Selecting the tab is queued on the dispatcher instead of done inside the mouse
            // handler; the other statistics blocks below do the same.
            Dispatcher.BeginInvoke((Action)delegate ()
            {
                Tab_Main_Rules.IsSelected = true;
            });
        }

        private void Stats_Processes_MouseLeftButtonDown(Object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke((Action)delegate ()
            {
                Tab_Main_Processes.IsSelected = true;
            });
        }

        private void Stats_Bytes_MouseLeftButtonDown(Object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke((Action)delegate ()
            {
                Tab_Main_Statistics.IsSelected = true;
            });
        }
        #endregion

        #region Helper
        private static void AutoResizeGridViewColumns(GridView view)
        {
            // A missing view or an empty column set leaves the method with nothing to do.
            if (view == null || view.Columns.Count < 1)
                return;

            foreach (GridViewColumn column in view.Columns)
            {
                // Setting NaN on a width that is already NaN changes nothing, so the width is
                // first set to 1. Setting NaN afterwards makes the column size itself to its
                // content again.
                if (Double.IsNaN(column.Width) == true)
                    column.Width = 1;

                column.Width = Double.NaN;
            }
        }

        private void MakeComboBoxMaxItemWidth(ComboBox comboBox)
        {
            var max = 0.0;
            // The foreach cast requires every item to be a ComboBoxItem.
            foreach (ComboBoxItem item in comboBox.Items)
            {
                // Measuring with unlimited space gives each item its natural width.
                item.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                var size = item.DesiredSize;
                if (size.Width > max)
                    max = item.DesiredSize.Width;
            }
            comboBox.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            // 30 is added to the widest item. Example: items 80 and 120 wide give a combo width of
            // 150.
            comboBox.Width = 30 + max;
        }
        #endregion

        #endregion

        #region Private methods (DataGrid)

        private void DataGrid_LoadingRow(Object sender, DataGridRowEventArgs e)
        {
            // Row headers count from 1, so the row at index 0 shows "1". The text is set again
            // each time a row is loaded.
            e.Row.Header = (e.Row.GetIndex() + 1).ToString();
        }
        #endregion

        #region Private methods (Log)

        private void LastAccessedFilter_SelectionChanged(object sender, RoutedEventArgs e)
        {
            var combo = (sender as TimeSpanComboBox);
            // The sender must be a TimeSpanComboBox; the selected range is stored in the shared
            // parameters before the view is refreshed.
            logWatcherParam.timeSpanSelected = (Client.Helper.TimeSpanSelected)combo.SelectedItem;

            UpdateLogListView();
        }

        private void FilterControlLog_UpdateFilterEvent(object sender, EventArgs e)
        {
            var textBox = (TextBox)sender;
            // Only the text part of logWatcherParam changes; the range and log-type switches stay
            // as they were.
            logWatcherParam.filter = textBox.Text;
            UpdateLogListView();
        }

        private void UpdateLogListView()
        {
            // Passes the whole parameter object, so every filter set so far applies together.
            LogWatcher.UpdateListView(logWatcherParam);
        }

        #region Add rule

        private void AddRuleLog_Click(Object sender, RoutedEventArgs e)
        {
            var logItem = (LogEntry_ViewModel)LogDataGrid.SelectedItem;
            if (logItem == null)
                return;

            // An entry that some rule already matched opens that rule for editing. If the rule is
            // no longer in Rule_ItemList, no dialog opens.
            if (logItem.RuleGuidApplied != Guid.Empty)
            {
                // show edit dialog
                var first = Rule_ItemList.FirstOrDefault(p => p.Rule.Guid == logItem.RuleGuidApplied);
                if (first != null)
                {
                    ShowEditRuleDialog(first);
                    return;
                }
            }
            else
            {
                // show add dialog
                var fullPath = logItem.SubDomain + logItem.Domain;

                // Entries with no matched rule open the add dialog with SubDomain and Domain
                // joined as they are, and Allow preselected.
                ShowAddRuleDialog(fullPath, RuleAction.Allow);
            }
        }

        private void AllowLogEntries_Click(Object sender, RoutedEventArgs e)
        {
            // Turns every selected log entry into an Allow rule, or changes the matching rule to
            // Allow.
            CreateRulesFromLogEntries(RuleAction.Allow);
        }

        private void BlockLogEntries_Click(Object sender, RoutedEventArgs e)
        {
            CreateRulesFromLogEntries(RuleAction.Block);
        }

        /// <summary>
        /// Builds the pattern from each selected entry the same way ShowAddRuleDialog does. A
        /// missing rule is inserted; an existing rule whose action differs is updated; an existing
        /// rule with the same action is left alone.
        /// </summary>
        private void CreateRulesFromLogEntries(RuleAction ruleAction)
        {
            if (LogDataGrid.SelectedItems.Count > 0)
            {
                Int32 updates = 0;
                foreach (LogEntry_ViewModel logItem in LogDataGrid.SelectedItems)
                {
                    // SubDomain and Domain are joined without a separator, so any dot between them
                    // must already be part of one of the values.
                    var fullPath = logItem.SubDomain + logItem.Domain;
                    var fullRule = new Rule(fullPath + "/@",
                                            Globals.DefaultCategory,
                                            Globals.DefaultSource,
                                            ruleAction,
                                            "");
                    // Matching is by exact pattern, so two selected entries for the same host
                    // create one rule. Example: two entries for one host with Block give one
                    // insert and no further update.
                    var existRule = Globals.Rules.FindByPattern(fullRule.Pattern);
                    if (existRule == null)
                    {
                        Log.Debug("Add user rule to rule set from log: {0} - {1}", fullRule.Action, fullRule.Pattern);
                        Globals.Rules.InsertUserRule(fullRule);
                        updates++;
                    }
                    else
                    {
                        // The rule found is changed in place and then saved.
                        if (existRule.Action != fullRule.Action)
                        {
                            existRule.Action = fullRule.Action;
                            Log.Debug("Change user rule action from log: {0} - {1}", fullRule.Action, fullRule.Pattern);
                            Globals.Rules.UpdateUserRule(existRule);
                            updates++;
                        }
                    }
                }

                // The rule list is reloaded from the database only when at least one rule was
                // inserted or changed.
                if (updates > 0)
                {
                    // Update rules
                    Rule_ItemList.Update(true);
                }
            }
        }
        #endregion

        // Double click => Show details
        private void LogDataGrid_MouseDoubleClick(Object sender, MouseButtonEventArgs e)
        {
            // Double-click and the Details button share the same path; nothing opens without a
            // selected row.
            ShowLogEntryDialog();
        }

        // Click on Details
        private void LogDataGrid_ShowLogEntryDialog(Object sender, RoutedEventArgs e)
        {
            ShowLogEntryDialog();
        }

        // Selection of rows in the DataGrid changed
        private void LogDataGrid_SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            Log_UpdateButtons();
        }

        private void ShowLogEntryDialog()
        {
            var logItem = (LogEntry_ViewModel)LogDataGrid.SelectedItem;
            if (logItem == null)
                return;

            var logEntryDialog = new LogEntryDialog(logItem);
            // The details window opens without blocking, so several can be open at once.
            logEntryDialog.Show();
        }

        private void Log_Init()
        {
            // The toolbar starts collapsed, with its toggle unchecked to match.
            Log_ExpandToolbar.IsChecked = false;
            Log_Toolbar.Visibility = Visibility.Collapsed;
        }

        private void Log_UpdateButtons()
        {
            var selectedCount = LogDataGrid.SelectedItems.Count;
            // Each chained assignment sets the toolbar button and its context menu twin to the
            // same state.
            AddRuleLog.IsEnabled = ContextMenu_AddRuleLog.IsEnabled = (selectedCount == 1);
            ShowLogEntryDetails.IsEnabled = ContextMenu_ShowLogEntryDetails.IsEnabled = (selectedCount > 0);
            AllowLogEntries.IsEnabled = ContextMenu_AllowLogEntries.IsEnabled = (selectedCount > 0);
            BlockLogEntries.IsEnabled = ContextMenu_BlockLogEntries.IsEnabled = (selectedCount > 0);

            // Show add or edit button
            if (selectedCount == 1)
            {
                var logItem = (LogEntry_ViewModel)LogDataGrid.SelectedItem;
                // One selected entry that already matched a rule switches the add button to the
                // edit icon and returns early.
                if (logItem.RuleGuidApplied != Guid.Empty)
                {
                    var uri = new Uri("pack://application:,,,/Resources/toolbar/edit-16.png");
                    var img = new BitmapImage(uri);
                    var imgCtrl = new Image();
                    imgCtrl.Source = img;
                    imgCtrl.Width = 16;
                    imgCtrl.Height = 16;
                    AddRuleLog.Content = imgCtrl;
                    return;
                }
            }
            {
                // Reached for zero, several, or one selected entry with no matched rule; the
                // button then shows the plus icon.
                var uri = new Uri("pack://application:,,,/Resources/toolbar/plus-16.png");
                var img = new BitmapImage(uri);
                var imgCtrl = new Image();
                imgCtrl.Source = img;
                imgCtrl.Width = 16;
                imgCtrl.Height = 16;
                AddRuleLog.Content = imgCtrl;
            }
        }



        private void Log_Pause_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable, so comparing it with true turns null into false.
            LogWatcher.Pause(Log_Pause.IsChecked == true);
        }

        private void Log_ExpandToolbar_Click(object sender, RoutedEventArgs e)
        {
            // Visible when the toggle is checked; collapsed otherwise, which frees the toolbar's
            // space.
            Log_Toolbar.Visibility = (Log_ExpandToolbar.IsChecked == true) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void LogView_Changed(object sender, RoutedEventArgs e)
        {
            // Each checkbox may still be null when this handler first runs, so only the boxes that
            // exist are read. IsChecked.Value requires the box to hold true or false.
            if (LogNone != null)
                logWatcherParam.logNone = LogNone.IsChecked.Value;
            if (LogAllowed != null)
                logWatcherParam.logAllowed = LogAllowed.IsChecked.Value;
            if (LogBlocked != null)
            {
                // One checkbox controls both blocked and unknown-blocked entries.
                logWatcherParam.logBlocked = LogBlocked.IsChecked.Value;
                logWatcherParam.logUnknownBlocked = LogBlocked.IsChecked.Value;
            }

            // The log view is refreshed after every checkbox change.
            UpdateLogListView();
        }

        private void LogView_ShowExtendedInformation(object sender, RoutedEventArgs e)
        {
        }

        #region context menu open file in explorer
        private void LogDataGrid_ContextMenu_OpenFileInExplorer_Click(Object sender, RoutedEventArgs e)
        {
            // See https://msdn.microsoft.com/en-us/library/aa970539(VS.80).aspx
            var menu_item = (MenuItem)sender;
            // Finds the grid through the menu's PlacementTarget; at least one cell must be
            // selected, because the first selected cell's item is used.
            var ctx_menu = (ContextMenu)menu_item.Parent;
            var dataGrid = (DataGrid)ctx_menu.PlacementTarget;
            var first_log = (LogEntry_ViewModel)dataGrid.SelectedCells[0].Item;
            first_log.OpenFileInExplorer();
        }
        #endregion

        #region Drag & Drop
        private void filterList_Drop(object sender, DragEventArgs e)
        {
            foreach (var file in ((DataObject)e.Data).GetFileDropList())
            {
                
            }
        }

        private void Upload_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.FileName = ""; // Default file name
            dlg.DefaultExt = ".*"; // Default file extension
            dlg.Filter = "All files (*.*)|*.*"; // Filter files by extension

            // Show open file dialog box
            Nullable<bool> result = dlg.ShowDialog();

            // Process open file dialog box results
            if (result == true)
            {
                string filename = dlg.FileName;

            }
        }


        private void filterListView_TargetUpdated(object sender, DataTransferEventArgs e)
        {
        }


        #endregion

        #region URI click
        private void Hyperlink_RequestNavigate(Object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Launch a URI with the default browser
            System.Diagnostics.Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            // Marks the event handled, so no further navigation is done after the browser has been
            // started.
            e.Handled = true;
        }
        #endregion
        #endregion

        #region Private methods (Settings / Language)

        protected override void OnStateChanged(EventArgs e)
        {
            base.OnStateChanged(e);
        }

        private void BrowseForSharedDirectory_Click(Object sender, RoutedEventArgs e) {
            var dialog = new System.Windows.Forms.FolderBrowserDialog();
            var result = dialog.ShowDialog();
        }
        #endregion

        #region Private methods (Settings / System)

        #region Application
        // "Elevate privileges" button
        private void ElevateAppButton_Click(Object sender, RoutedEventArgs e)
        {
            // Restarts the application with an elevation request.
            StartApp(true);
        }

        /// <summary>
        /// Starts a new copy of the executable with "/admin" and shuts this one down only if the
        /// start did not throw. With runAsAdmin false the copy is started without the runas verb.
        /// </summary>
        private void StartApp(Boolean runAsAdmin)
        {
            var ps = new ProcessStartInfo();
            ps.UseShellExecute = true;
            // The new instance runs from the same working directory as this one.
            ps.WorkingDirectory = System.Environment.CurrentDirectory;
            ps.FileName = Product.ExecutablePath;
            ps.Arguments = "/admin";
            if (runAsAdmin)
            {
                // The runas verb needs UseShellExecute, which is set above, and asks Windows for
                // elevation.
                ps.Verb = "runas";
            }
            try
            {
                // Declining the elevation prompt makes Process.Start throw, and this instance then
                // stays open.
                System.Diagnostics.Process.Start(ps);
            }
            catch
            {
                // Didn't get elevated - we are done
                return;
            }
            
            // Got elevated - we can close the old instance
            System.Windows.Application.Current.Shutdown();
        }
        #endregion

        #region Service

        private void StartService_Click(Object sender, RoutedEventArgs e)
        {
            // The service is started, and then the slider, status text and rule buttons are synced
            // with its new state.
            ServiceHandling.StartService(true);
            UpdateServiceStatus();
        }

        private void StopService_Click(Object sender, RoutedEventArgs e)
        {
            ServiceHandling.StopService(true);
            UpdateServiceStatus();
        }

        private void UpdateServiceStatus()
        {
            // Setting ServiceSlider.IsChecked below raises Checked or Unchecked. The flag makes
            // those handlers skip their start and stop calls.
            UpdatingServiceStatus = true;

            var isRunning = service.IsRunning;
            ServiceSlider.IsChecked = isRunning;
            ServiceStatus.UpdateStatus();
            // Hidden keeps the element's space in the layout while the service is stopped.
            Status.Visibility = isRunning ? Visibility.Visible : Visibility.Hidden;
            // The rule buttons are refreshed along with the service state.
            Rule_UpdateButtons();

            UpdatingServiceStatus = false;
        }

        private void ServiceSlider_Checked(Object sender, RoutedEventArgs e)
        {
            // Only user clicks start the service; changes made by UpdateServiceStatus are skipped.
            if (!UpdatingServiceStatus)
            {
                ServiceHandling.StartService(false);
                UpdateServiceStatus();
                // After a start, all lists are reloaded from the database. Stopping the service
                // does not reload them.
                UpdateAllViews(true);
            }
        }

        private void ServiceSlider_Unchecked(Object sender, RoutedEventArgs e)
        {
            if (!UpdatingServiceStatus)
            {
                ServiceHandling.StopService(false);
                UpdateServiceStatus();
            }
        }
        #endregion

        #region Config
        private void UpdateSettingsControls()
        {
            // Logging options are collapsed entirely while logging is off.
            Logging_Settings.Visibility = Config.Settings.LogEnabled ? Visibility.Visible : Visibility.Collapsed;
        }

        private void TabControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Settings are loaded into the controls once the tab control has loaded.
            LoadSettings();
        }

        private void LoadSettings()
        {
            // The flag is set before any control is changed, because each assignment below can
            // raise SettingsChanged or LanguageChanged.
            UpdatingSettings = true;

            // Only Automatic shows as checked; every other start mode shows as unchecked.
            StartServiceAutomatically.IsChecked = (service.StartupType == ServiceStartMode.Automatic);

            EnableAllRules.IsChecked = Config.Settings.EnableRules;
            EnableAllowedHosts.IsChecked = Config.Settings.EnableAllowedHosts;
            EnableBlockedHosts.IsChecked = Config.Settings.EnableBlockedHosts;
            EnableProcesses.IsChecked = Config.Settings.EnableProcesses;
            EnableDynamicProcessRelocation.IsChecked = Config.Settings.EnableDynamicProcessRelocation;
            BlockDownloadOfExecutables.IsChecked = Config.Settings.BlockDownloadOfExecutableFiles;
            BlockSSLTraffic.IsChecked = Config.Settings.BlockSSLTraffic;
            BlockUnknownHosts.IsChecked = Config.Settings.BlockUnknownHosts;
            
            LogEnabled.IsChecked = Config.Settings.LogEnabled;
            Logging_AllHosts.IsChecked = Config.Settings.LogAllHosts;
            Logging_SSL.IsChecked = Config.Settings.LogSSL;
            Logging_AllowedHosts.IsChecked = Config.Settings.LogAllowedHosts;
            Logging_BlockedHosts.IsChecked = Config.Settings.LogBlockedHosts;
            Logging_HttpHeaders.IsChecked = Config.Settings.LogHttpHeaders;

            UserTrainingMode.IsChecked = Config.Settings.UserTrainingMode;
            // Groups follow their master checkbox, so the training-mode options stay disabled
            // while training mode is off.
            UserTrainingModeGroup.IsEnabled = (Boolean)UserTrainingMode.IsChecked;
            EnableAllRulesGroup.IsEnabled = (Boolean)EnableAllRules.IsChecked;
            // Only AllowAlways selects the allow option; AskAlways and every other value select
            // the ask option.
            switch (Config.Settings.UserTrainingModeLevel_Server)
            {
                case UserTrainingModeLevel.AllowAlways:
                    UserTrainingMode_AllowAlways.IsChecked = true;
                    break;
                case UserTrainingModeLevel.AskAlways:
                default:
                    UserTrainingMode_AskAlways.IsChecked = true;
                    break;
            }

            SetProxySystemWide.IsChecked = Config.Settings.SetProxySystemWide;
            UseSameProxyForAllProtocols.IsChecked = Config.Settings.UseSameProxyForAllProtocols;

            // A negative row limit is shown as the MaxLogRows_All text instead of a number;
            // SettingsChanged stores that text as -1.
            if (Config.Settings.MaxLogRows < 0)
            {
                MaxLogRows.Text = ZenleNix.ControlCenter.Properties.Resources.MaxLogRows_All;
            }
            else
            {
                MaxLogRows.Text = Config.Settings.MaxLogRows.ToString();
            }

            // Selecting the index here can raise LanguageChanged, which returns early while the
            // flag is set.
            LanguageUsed.SelectedIndex = Config.GetLanguageIndex();
            
            UpdatingSettings = false;
        }

        private void LanguageChanged(Object sender, RoutedEventArgs e)
        {
            // Guards against re-entry: resetting SelectedIndex in the No branch below raises this
            // handler again, and it must do nothing then.
            if (UpdatingSettings)
                return;
            UpdatingSettings = true;

            // Only a real change asks; selecting the language already in use does nothing.
            if (Config.GetLanguageIndex() != LanguageUsed.SelectedIndex)
            {
                var result = MessageBoxEx.Show(ZenleNix.ControlCenter.Properties.Resources.MsgBox_App_ChangeLanguage,
                                             ZenleNix.ControlCenter.Properties.Resources.MsgBox_App_ChangeLanguage_Title,
                                             MessageBoxButton.YesNo,
                                             MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    // The index is stored, the window position saved, the culture switched and the
                    // configuration saved, all before the restart, so the new instance opens with
                    // the new language in the same place.
                    Config.SetLanguageIndex(LanguageUsed.SelectedIndex);

                    SaveWindowPosition();

                    // https://stackoverflow.com/questions/2294246/wpf-theres-a-way-to-enforce-culture-on-a-wpf-application-at-run-time
                    CultureControlCenter.ChangeCurrentCultureWhileRunning(Config.GetLanguageCulture());

                    Config.Save(true);
                    ((App)Application.Current).RestartAsAdmin();
                }
                else
                {
                    // No puts the combo back to the stored language.
                    LanguageUsed.SelectedIndex = Config.GetLanguageIndex();
                }
            }

            UpdatingSettings = false;
        }

        private void SettingsChanged(Object sender, RoutedEventArgs e)
        {
            // Skipped while LoadSettings fills the controls, which would otherwise write the
            // loaded values straight back.
            if (UpdatingSettings)
                return;

            // Every setting is copied from its control on every call, whichever control raised the
            // event.
            Config.UpdateSetting(ref Config.Settings.EnableRules, EnableAllRules.IsChecked);
            Config.UpdateSetting(ref Config.Settings.EnableProcesses, EnableProcesses.IsChecked);
            Config.UpdateSetting(ref Config.Settings.EnableDynamicProcessRelocation, EnableDynamicProcessRelocation.IsChecked);
            Config.UpdateSetting(ref Config.Settings.EnableAllowedHosts, EnableAllowedHosts.IsChecked);
            Config.UpdateSetting(ref Config.Settings.EnableBlockedHosts, EnableBlockedHosts.IsChecked);
            Config.UpdateSetting(ref Config.Settings.BlockDownloadOfExecutableFiles, BlockDownloadOfExecutables.IsChecked);
            Config.UpdateSetting(ref Config.Settings.BlockSSLTraffic, BlockSSLTraffic.IsChecked);
            Config.UpdateSetting(ref Config.Settings.BlockUnknownHosts, BlockUnknownHosts.IsChecked);
            Config.UpdateSetting(ref Config.Settings.LogEnabled, LogEnabled.IsChecked);
            Config.UpdateSetting(ref Config.Settings.LogAllHosts, Logging_AllHosts.IsChecked);
            Config.UpdateSetting(ref Config.Settings.LogSSL, Logging_SSL.IsChecked);
            Config.UpdateSetting(ref Config.Settings.LogAllowedHosts, Logging_AllowedHosts.IsChecked);
            Config.UpdateSetting(ref Config.Settings.LogBlockedHosts, Logging_BlockedHosts.IsChecked);
            Config.UpdateSetting(ref Config.Settings.LogHttpHeaders, Logging_HttpHeaders.IsChecked);

            Config.UpdateSetting(ref Config.Settings.UserTrainingMode, UserTrainingMode.IsChecked);
            // The ask option checked gives AskAlways; anything else gives AllowAlways.
            Config.UpdateSetting(ref Config.Settings.UserTrainingModeLevel_Server, (UserTrainingMode_AskAlways.IsChecked == true) ? UserTrainingModeLevel.AskAlways : UserTrainingModeLevel.AllowAlways);
            // The groups are enabled and disabled in step with the new checkbox states.
            UserTrainingModeGroup.IsEnabled = (Boolean)UserTrainingMode.IsChecked;
            EnableAllRulesGroup.IsEnabled = (Boolean)EnableAllRules.IsChecked;

            Config.UpdateSetting(ref Config.Settings.SetProxySystemWide, SetProxySystemWide.IsChecked);
            Config.UpdateSetting(ref Config.Settings.UseSameProxyForAllProtocols, UseSameProxyForAllProtocols.IsChecked);

            // The MaxLogRows_All text means no limit and is stored as -1. Any other text is stored
            // only when it is a whole number; an empty box or other text keeps the stored value.
            if (MaxLogRows.Text == ZenleNix.ControlCenter.Properties.Resources.MaxLogRows_All)
            {
                Config.UpdateSetting(ref Config.Settings.MaxLogRows, -1);
            }
            else if (Int32.TryParse(MaxLogRows.Text, out int maxLogRows))
            {
                Config.UpdateSetting(ref Config.Settings.MaxLogRows, maxLogRows);
            }

            // Logging options are shown or hidden after the new LogEnabled value is stored, and
            // then Config is saved.
            UpdateSettingsControls();
            Config.Save(false);
        }

        private void CleanLogFiles_Click(object sender, RoutedEventArgs e)
        {
            var result = MessageBoxEx.Show(ZenleNix.ControlCenter.Properties.Resources.CleanLogFiles_Msg,
                                             ZenleNix.ControlCenter.Properties.Resources.CleanLogFiles_Title,
                                             MessageBoxButton.YesNoCancel,
                                             MessageBoxImage.Question);
            // Only Yes deletes; No and Cancel leave the log as it is.
            if (result == MessageBoxResult.Yes)
            {
                var selection = CleanLogFiles_TimeSpan.SelectedIndex;
                // The combo order must match this array: 1 hour, 8 hours, 1 day, 7 days and 28
                // days in ticks, then -1 as the sixth entry. Example: index 2 gives 3600*24
                // seconds times 10,000,000 ticks, which is 864,000,000,000.
                Int64[] selectedTimespan = {
                    3600   * TimeSpan.TicksPerSecond,
                    3600*8 * TimeSpan.TicksPerSecond,
                    3600*24 * TimeSpan.TicksPerSecond,
                    3600*24*7 * TimeSpan.TicksPerSecond,
                    3600*24*7*4 * TimeSpan.TicksPerSecond,
                    -1
                };
                // The reader is disposed before the log view is refreshed.
                using (var db_reader = new Client.SQL.StatsDB_Reader())
                {
                    // SelectedIndex is used directly as an array index, so it must be between 0
                    // and 5.
                    if (db_reader.DeleteLogEntries(selectedTimespan[selection]))
                    {
                        MessageBoxEx.Show(
                            ZenleNix.ControlCenter.Properties.Resources.CleanLogFiles_Success_Msg,
                            ZenleNix.ControlCenter.Properties.Resources.CleanLogFiles_Success_Title,
                            MessageBoxButton.OK,
                            MessageBoxImage.Information);
                    }
                    else
                    {
                        MessageBoxEx.Show(
                            ZenleNix.ControlCenter.Properties.Resources.CleanLogFiles_Error_Msg,
                            ZenleNix.ControlCenter.Properties.Resources.CleanLogFiles_Error_Title,
                            MessageBoxButton.OK,
                            MessageBoxImage.Error);
                    }
                }
                // The log view is refreshed after success and after failure alike.
                UpdateLogListView();
            }
        }
        #endregion

        #region Proxy
        /// <summary>
        /// With true, the four address boxes and the port are copied into Config and saved; with
        /// false, the boxes are filled from Config. Each box holds one octet as text, so "192" is
        /// stored as 192. A box whose text is not a whole number leaves its stored value as it was.
        /// </summary>
        private void UpdateProxyConfiguration(bool updateDataFromInput)
        {
            // The address boxes are enabled only while the custom IP checkbox is checked, in both
            // directions.
            IPConfiguration.IsEnabled = UseCustomIPConfiguration.IsChecked == true;

            if (updateDataFromInput)
            {
                // Each octet is parsed on its own. Example: "10", "x", "0", "1" update octets 1, 3
                // and 4 and keep the second stored octet.
                if (Int16.TryParse(IP1.Text, out short ip1))
                    Config.UpdateSetting(ref Config.Settings.IP[0], ip1);
                if (Int16.TryParse(IP2.Text, out short ip2))
                    Config.UpdateSetting(ref Config.Settings.IP[1], ip2);
                if (Int16.TryParse(IP3.Text, out short ip3))
                    Config.UpdateSetting(ref Config.Settings.IP[2], ip3);
                if (Int16.TryParse(IP4.Text, out short ip4))
                    Config.UpdateSetting(ref Config.Settings.IP[3], ip4);
                if (Int32.TryParse(Port.Text, out int port))
                    Config.UpdateSetting(ref Config.Settings.HttpPort, port);
                // Config is saved even when no box could be parsed.
                Config.Save(false);
            }
            else
            {
                // The boxes show the stored values, which replaces any text not yet written back.
                IP1.Text = Config.Settings.IP[0].ToString();
                IP2.Text = Config.Settings.IP[1].ToString();
                IP3.Text = Config.Settings.IP[2].ToString();
                IP4.Text = Config.Settings.IP[3].ToString();

                Port.Text = Config.Settings.HttpPort.ToString();
            }
        }

        private void IP_LostFocus(Object sender, RoutedEventArgs e)
        {
            // Every loss of focus writes all address boxes and the port, and saves.
            UpdateProxyConfiguration(true);
        }

        private void StartServiceAutomatically_Checked(Object sender, RoutedEventArgs e)
        {
            // The Windows service start mode is changed as soon as the box changes.
            service.StartupType = ServiceStartMode.Automatic;
        }

        private void StartServiceAutomatically_Unchecked(Object sender, RoutedEventArgs e)
        {
            service.StartupType = ServiceStartMode.Manual;
        }

        private void UseConfig_Click(Object sender, RoutedEventArgs e)
        {
            // The flag is saved before the boxes are filled, so IPConfiguration follows the new
            // checkbox state.
            Config.UpdateSetting(ref Config.Settings.UseCustomIPConfiguration, UseCustomIPConfiguration.IsChecked == true);
            Config.Save(false);
            UpdateProxyConfiguration(false);
        }
        #endregion

        private void ResetToFactorySettings_Click(Object sender, RoutedEventArgs e)
        {
            var result = MessageBoxEx.Show(ZenleNix.ControlCenter.Properties.Resources.ResetToFactorySettings_Msg,
                                         ZenleNix.ControlCenter.Properties.Resources.ResetToFactorySettings_Title,
                                         MessageBoxButton.YesNoCancel,
                                         MessageBoxImage.Question);
            // Only Yes resets; No and Cancel do nothing.
            if (result == MessageBoxResult.Yes)
            {
                // Stop service and delete stats DB
                service.Stop();
                // The stats database is deleted first. The rule database is deleted only if that
                // succeeded, so a failure leaves the rules in place.
                using (var db_reader = new Client.SQL.StatsDB_Reader())
                {
                    if (!db_reader.DeleteDB())
                    {
                        MessageBoxEx.Show(
                            ZenleNix.ControlCenter.Properties.Resources.ResetToFactorySettings_Log_Error_Msg,
                            ZenleNix.ControlCenter.Properties.Resources.ResetToFactorySettings_Log_Error_Title,
                            MessageBoxButton.OK,
                            MessageBoxImage.Error);
                    }
                    else
                    {
                        // Delete rule DB and start service which will create default rules
                        if (!Globals.Rules.DeleteDB())
                        {
                            // A failed rule database delete is reported, but the steps below still
                            // run.
                            MessageBoxEx.Show(ZenleNix.ControlCenter.Properties.Resources.ResetToFactorySettings_Rules_Error_Msg,
                                                            ZenleNix.ControlCenter.Properties.Resources.ResetToFactorySettings_Rules_Error_Title,
                                                            MessageBoxButton.OK,
                                                            MessageBoxImage.Error);
                        }
                    }
                }
                // The service is started again whichever branch ran above, and the success message
                // follows. StartApp then relaunches the application with the same elevation it has
                // now.
                ServiceHandling.StartService(true);
                MessageBoxEx.Show(ZenleNix.ControlCenter.Properties.Resources.ResetToFactorySettings_Success_Msg,
                                                ZenleNix.ControlCenter.Properties.Resources.ResetToFactorySettings_Success_Title,
                                                MessageBoxButton.OK,
                                                MessageBoxImage.Information);

                // Restart app
                StartApp(ServiceHelper.IsAdministrator());
            }
        }
        #endregion

        #region Private methods (Settings / Local allowed/blocked Hosts)

        // Filter textbox has changes
        private void Source_FilterControl_UpdateFilterEvent(object sender, EventArgs e)
        {
            // Stores the text so that a change of the source type combo keeps it.
            var textBox = (TextBox)sender;
            Source_Filter = textBox.Text;
            Source_ItemList.SetFilter(Source_UsageFilter,
                                      Source_Filter);
        }

        /// <summary>
        /// Callback from AddSourceWizard on success. isAddingItem true inserts the source and
        /// appends its view model; false updates the stored source and its row.
        /// </summary>
        private void ProcessAddSourceWizardResult(Source_EditViewModel sourceEditVM,
                                                  Boolean isAddingItem)
        {
            if (isAddingItem)
            {
                Log.Debug("Add user source to source set");
                // Stores the source first and then adds the wizard's view model without a reload.
                Globals.Sources.InsertUserSource(sourceEditVM.Source);

                // Update rule vm
                Source_ItemList.AddSource(sourceEditVM.SourceVM);
            }
            else
            {
                Log.Debug("Edit user source in source set");
                Globals.Sources.UpdateUserSource(sourceEditVM.Source);

                // Update rule vm
                Source_ItemList.UpdateSource(sourceEditVM.SourceVM);
            }
        }

        private void Source_Edit_Click(Object sender, RoutedEventArgs e)
        {
            // Default and imported sources cannot be edited; this returns without a message.
            if (Source_IsReadOnlySelected())
                return;

            if (SourceDataGrid.SelectedItem != null)
            {
                var sourceVM = (Source_ViewModel)SourceDataGrid.SelectedItem;

                var addSourceWizard = new AddSourceWizard(sourceVM);
                addSourceWizard.UpdateOnSucess(ProcessAddSourceWizardResult);
                // The wizard is modal, so DialogResult is final here, unlike the rule dialogs.
                addSourceWizard.ShowDialog();
                if (addSourceWizard.DialogResult != null && addSourceWizard.DialogResult.Value)
                {
                    // This option might be refenced by rules - update rules as well
                    UpdateAllViews(false);
                }
            }
        }

        private void Source_Remove_Click(Object sender, RoutedEventArgs e)
        {
            // Read-only sources can be removed after an extra Yes/No question; No ends here.
            if (Source_IsReadOnlySelected())
            {
                var resultQuestion = MessageBoxEx.Show(ZenleNix.ControlCenter.Properties.Resources.Source_Delete_ReadOnly_Msg,
                                                 ZenleNix.ControlCenter.Properties.Resources.Source_Delete_Title,
                                                 MessageBoxButton.YesNo,
                                                 MessageBoxImage.Question);
                if (resultQuestion == MessageBoxResult.No)
                    return;
            }

            // Copies the selection into a list so the same rows are counted and removed.
            var sourceVMs = new List<Source_ViewModel>();
            foreach (Source_ViewModel sourceVM in SourceDataGrid.SelectedItems)
                sourceVMs.Add(sourceVM);

            // Example: one source linked to 4 rules gives numRules 4, and the single-source texts
            // are used.
            Int64 numRules = 0;
            foreach (var sourceVM in sourceVMs)
                numRules += sourceVM.AssociatedRulesCount;

            var resultMsgBox = MessageBoxEx.Show(
                                         sourceVMs.Count == 1 ?
                                             Logic.Helper.MessageString(numRules,
                                                                  ZenleNix.ControlCenter.Properties.Resources.Source_Remove_Msg_Source_1_AssocRules_0,
                                                                  ZenleNix.ControlCenter.Properties.Resources.Source_Remove_Msg_Source_1_AssocRules_1,
                                                                  ZenleNix.ControlCenter.Properties.Resources.Source_Remove_Msg_Source_1_AssocRules_N) :
                                             Logic.Helper.MessageString(numRules,
                                                                  ZenleNix.ControlCenter.Properties.Resources.Source_Remove_Msg_Source_N_AssocRules_0,
                                                                  ZenleNix.ControlCenter.Properties.Resources.Source_Remove_Msg_Source_N_AssocRules_1,
                                                                  ZenleNix.ControlCenter.Properties.Resources.Source_Remove_Msg_Source_N_AssocRules_N),
                                         ZenleNix.ControlCenter.Properties.Resources.Source_Remove_Title,
                                         MessageBoxButton.YesNo,
                                         MessageBoxImage.Question);
            if (resultMsgBox == MessageBoxResult.Yes)
            {
                using (new WaitCursor())
                {
                    var sources = new List<Source>();
                    foreach (var sourceVM in sourceVMs)
                        sources.Add(sourceVM.Source);

                    // Removes all selected sources in one call, then reloads every list from the
                    // database.
                    Globals.Sources.RemoveSources(sources);

                    UpdateAllViews(true);
                }
            }
        }

        private void Source_Reload_Click(Object sender, RoutedEventArgs e)
        {
            // The default source cannot be reloaded; this returns without a message.
            if (Source_IsDefaultSelected())
                return;

            if (SourceDataGrid.SelectedItem != null)
            {
                var sourceVM = (Source_ViewModel)SourceDataGrid.SelectedItem;

                RulesExchange.ImportStatistics stats;
 
                using (new WaitCursor())
                {
                    var re = new RulesExchange();
                    // Imports the existing source again, with false as the second argument, and
                    // returns found, added and removed rule counts.
                    stats = re.ImportExistingSource(sourceVM.Source, false);
                }
                if (stats.Success)
                {
                    var message = string.Format(Properties.Resources.MainWindow_Source_Reload_Msg_Success,
                    stats.RulesFound,
                    stats.RulesAdded,
                    stats.RulesRemoved);
                    MessageBoxEx.Show(message, Properties.Resources.ImportFile_Msg_Title, MessageBoxButton.OK, MessageBoxImage.Information);

                    // The views are reloaded only when the reload changed something. Example: 2
                    // added and 0 removed reload; 0 and 0 do not.
                    if (stats.RulesAdded + stats.RulesRemoved > 0)
                        UpdateAllViews(false);
                }
                else
                {
                    MessageBoxEx.Show(Properties.Resources.ImportFile_Msg_Error, Properties.Resources.ImportFile_Msg_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        // Change the filter
        private void Source_ShowSourceType_SelectionChanged(Object sender, RoutedEventArgs e)
        {
            // The index maps straight onto the enum, so the combo order must match the enum order.
            Source_UsageFilter = (Source.UsageFilter)((ComboBox)sender).SelectedIndex;
            Source_ItemList.SetFilter(Source_UsageFilter,
                                      Source_Filter);
        }

        // Checks whether only readonly items are selected
        private Boolean Source_IsReadOnlySelected()
        {
            // Looks only at SelectedItem, the first selected row: true when that source is default
            // or imported, false with no selection.
            if (SourceDataGrid.SelectedItem != null)
            {
                var sourceVM = (Source_ViewModel)SourceDataGrid.SelectedItem;
                if ((sourceVM.IsDefault) || (sourceVM.IsImported))
                    return (true);
            }

            return (false);
        }

        // Checks whether default item is selected
        private Boolean Source_IsDefaultSelected()
        {
            // Also looks only at SelectedItem; true when that row is the default source.
            if (SourceDataGrid.SelectedItem != null)
            {
                var sourceVM = (Source_ViewModel)SourceDataGrid.SelectedItem;
                if (sourceVM.IsDefault)
                    return (true);
            }

            return (false);
        }

        // Updates the rules view on rule enable/disable click
        private void Source_ActiveSlider_Click(Object sender, RoutedEventArgs e)
        {
            // Refreshes the rule grid with false as ReloadFromDB after a source is switched on or
            // off.
            Rule_ItemList.Update(false);
        }

        // Enables/disables the buttons, E.g. forbid the modification of readonly items
        private void Source_UpdateButtons()
        {
            // Edit needs exactly one row that is neither default nor imported. Remove needs any
            // selection. Reload needs a selection whose first row is not the default source.
            Source_Edit.IsEnabled = ((SourceDataGrid.SelectedItems.Count == 1) && !Source_IsReadOnlySelected());
            Source_Remove.IsEnabled = (SourceDataGrid.SelectedItems.Count > 0);
            Source_Reload.IsEnabled = (!Source_IsDefaultSelected()) && (SourceDataGrid.SelectedItems.Count > 0);
        }

        private void Source_DataGrid_MouseDoubleClick(Object sender, MouseButtonEventArgs e)
        {
            // A double-click with no selected row does nothing.
            if (SourceDataGrid.SelectedItem != null)
                Source_Edit_Click(sender, e);
        }

        // Checks/Updates activate/deactivate buttons
        private void Source_DataGrid_SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            Source_UpdateButtons();
        }

        // Add new Source
        private void Source_Add_Click(Object sender, RoutedEventArgs e)
        {
            try
            {
                // A null argument opens the wizard for a new source rather than for editing.
                var addSourceWizard = new AddSourceWizard(null);
                addSourceWizard.UpdateOnSucess(ProcessAddSourceWizardResult);
                addSourceWizard.ShowDialog();
                if (addSourceWizard.DialogResult != null && addSourceWizard.DialogResult.Value)
                {
                    UpdateAllViews(true);
                }
            }
            catch
            {
                MessageBoxEx.Show(Properties.Resources.ImportFile_Msg_Error, Properties.Resources.ImportFile_Msg_Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion

        #region Private methods (Statistics)

        // Time filter
        private void StatisticsTimeFilter_SelectionChanged(object sender, RoutedEventArgs e)
        {
            var combo = (sender as TimeSpanComboBox);
            // The selected time range is passed to the domain statistics.
            DomainStatsList.UpdateStats(combo.SelectedItem);
        }

        // Filter textbox has changes
        private void FilterControlDomains_UpdateFilterEvent(object sender, EventArgs e)
        {
            var textBox = (TextBox)sender;
            // The filter text goes straight to the statistics list; it is not kept in a field.
            DomainStatsList.SetFilter(textBox.Text);
        }

        // Enables/disables the buttons, E.g. forbid the modification of readonly items
        private void Stats_UpdateButtons()
        {
            // Adding a rule from statistics needs exactly one selected row.
            var oneSelected = (StatsDataGrid.SelectedItems.Count == 1);

            AddDomain.IsEnabled = oneSelected;
        }


        // Checks/Updates activate/deactivate buttons
        private void StatsDataGrid_SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            Stats_UpdateButtons();
        }

        private void StatsDataGrid_MouseDoubleClick(Object sender, MouseButtonEventArgs e)
        {
            var domainStats = (DomainStats)StatsDataGrid.SelectedItem;
        }

        private void AddDomain_Click(Object sender, RoutedEventArgs e)
        {
            var domainStats = (DomainStats)StatsDataGrid.SelectedItem;
            // With no selected row the host is empty and the add dialog starts with the pattern
            // "/@". New rules from here default to Block.
            var fullPath = domainStats == null ? "" : domainStats.FullPath;
            ShowAddRuleDialog(fullPath, RuleAction.Block);
        }

        private void StatsView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Returns without any change while either column field is still null.
            if ((StatsView_Domain == null) ||
                (StatsView_Process == null))
                return;

            DomainStats.GroupBy statsView = DomainStats.GroupBy.Domain;
            // The combo order fixes the grouping: 1 Subdomain, 2 Process, 3 Time; 0 and any other
            // index give Domain. Each case shows the columns for its grouping, and only Time shows
            // the raw DateTime column instead of the formatted one.
            switch (StatsView.SelectedIndex)
            {
                case 1:
                    statsView = DomainStats.GroupBy.Subdomain;
                    StatsView_Domain.Visibility = Visibility.Visible;
                    StatsView_Process.Visibility = Visibility.Hidden;
                    StatsView_ProcessPath.Visibility = Visibility.Hidden;
                    StatsView_DateTime.Visibility = Visibility.Hidden;
                    StatsView_DateTime_PrettyFormatted.Visibility = Visibility.Visible;
                    break;
                case 2:
                    statsView = DomainStats.GroupBy.Process;
                    StatsView_Domain.Visibility = Visibility.Hidden;
                    StatsView_Process.Visibility = Visibility.Visible;
                    StatsView_ProcessPath.Visibility = Visibility.Visible;
                    StatsView_DateTime.Visibility = Visibility.Hidden;
                    StatsView_DateTime_PrettyFormatted.Visibility = Visibility.Visible;
                    break;
                case 3:
                    statsView = DomainStats.GroupBy.Time;
                    StatsView_Domain.Visibility = Visibility.Hidden;
                    StatsView_Process.Visibility = Visibility.Hidden;
                    StatsView_ProcessPath.Visibility = Visibility.Hidden;
                    StatsView_DateTime.Visibility = Visibility.Visible;
                    StatsView_DateTime_PrettyFormatted.Visibility = Visibility.Hidden;
                    break;
                case 0:
                default:
                    statsView = DomainStats.GroupBy.Domain;
                    StatsView_Domain.Visibility = Visibility.Visible;
                    StatsView_Process.Visibility = Visibility.Hidden;
                    StatsView_ProcessPath.Visibility = Visibility.Hidden;
                    StatsView_DateTime.Visibility = Visibility.Hidden;
                    StatsView_DateTime_PrettyFormatted.Visibility = Visibility.Visible;
                    break;
            }

            // The grid is regrouped after the columns are switched.
            DomainStatsList.UpdateStatsView(statsView);
        }

        #endregion

        #region Private methods (Window)
        #region WM_GETMINMAXINFO helper
        private void win_SourceInitialized(Object sender, EventArgs e)
        {
            // The native handle exists from SourceInitialized on, so the message hook can be
            // attached here.
            IntPtr handle = (new WindowInteropHelper(this)).Handle;
            HwndSource.FromHwnd(handle).AddHook(new HwndSourceHook(WindowProc));
        }

        /// <summary>
        /// Intercepts WM_GETMINMAXINFO only. Every other message returns 0 with handled left false,
        /// so normal processing continues.
        /// </summary>
        private static IntPtr WindowProc(IntPtr hwnd, Int32 msg, IntPtr wParam, IntPtr lParam, ref Boolean handled)
        {
            switch (msg)
            {
                case 0x0024: // 0x0024 == WM_GETMINMAXINFO
                    WmGetMinMaxInfo(hwnd, lParam);
                    // Setting handled stops the default processing from overwriting the sizes
                    // written by WmGetMinMaxInfo.
                    handled = true;
                    break;
            }

            return (IntPtr)0;
        }

        private static void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam)
        {
            // Only required for AllowsTransparency="True"? (WindowState == WindowState.Maximized)
            // 2 results in workingArea
            NativeMethods.MINMAXINFO mmi = (NativeMethods.MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(NativeMethods.MINMAXINFO));
            // With this flag Windows picks the monitor nearest to the window, even when the window
            // lies off every screen.
            Int32 MONITOR_DEFAULTTONEAREST = 0x02;
            IntPtr monitor = NativeMethods.MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);
            // With no monitor the structure is written back unchanged.
            if (monitor != IntPtr.Zero)
            {
                NativeMethods.MONITORINFO monitorInfo = new NativeMethods.MONITORINFO();
                NativeMethods.GetMonitorInfo(monitor, monitorInfo);
                NativeMethods.RECT workingArea = monitorInfo.rcWork;
                NativeMethods.RECT monitorArea = monitorInfo.rcMonitor;
                // The maximized position is the working area's offset within the monitor. Example:
                // a 1920x1080 monitor with a 60-pixel taskbar on the left gives position 60,0.
                mmi.ptMaxPosition.x = Math.Abs(workingArea.left - monitorArea.left);
                mmi.ptMaxPosition.y = Math.Abs(workingArea.top - monitorArea.top);
                // The maximized size is the working area's size. In the same example it is
                // 1860x1080, so the taskbar stays visible.
                mmi.ptMaxSize.x = Math.Abs(workingArea.right - workingArea.left);
                mmi.ptMaxSize.y = Math.Abs(workingArea.bottom - workingArea.top);
            }
            // The changed copy is written back into the native buffer that lParam points to.
            Marshal.StructureToPtr(mmi, lParam, true);
        }
        #endregion
        #endregion

        #region Constructor and Destructor
        public MainWindow()
        {
            // The hook is attached after InitializeComponent, and the saved position is applied
            // before the window is shown, so WindowStartupLocation still takes effect.
            InitializeComponent();

            // https://stackoverflow.com/questions/3072866/how-do-you-stop-a-windows-movesize-in-wpf?rq=1
            SourceInitialized += new EventHandler(win_SourceInitialized);

            LoadWindowPosition();
        }

        ~MainWindow()
        {
            // The finalizer passes false, so the service wrapper is not touched from the finalizer
            // thread.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose the finalizer is not needed and is suppressed.
            GC.SuppressFinalize(this);
        }
        #endregion
        protected virtual void Dispose(Boolean disposing)
        {
            if (disposed)
                return;

            if (disposing)
            {
                try
                {
                    // Exceptions from disposing the service are swallowed, so disposal continues
                    // and the flag below is set.
                    service.Dispose();
                }
                catch
                {
                }
            }

            // Indicate that the object has been disposed.
            disposed = true;
        }

        #region Helper
        /// <summary>
        /// A negative saved Top or Left means no position is stored. In that case a non-maximized
        /// window gets 900x650 centred on the screen; a maximized one falls through and uses the
        /// saved values.
        /// </summary>
        private void LoadWindowPosition()
        {
            // Use default size?
            if (ZenleNix.ControlCenter.Properties.Settings.Default.WindowTop < 0 ||
                ZenleNix.ControlCenter.Properties.Settings.Default.WindowLeft < 0)
            {
                // Example: WindowTop -1 with a Normal saved state gives the default size, centred.
                // A window saved on a monitor placed left of or above the main one also has
                // negative coordinates and takes this path.
                if (ZenleNix.ControlCenter.Properties.Settings.Default.WindowState != WindowState.Maximized)
                {
                    Width = WINDOW_DEFAULT_WIDTH;
                    Height = WINDOW_DEFAULT_HEIGHT;
                    WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    return;
                }
            }

            // Use saved size
            Left = ZenleNix.ControlCenter.Properties.Settings.Default.WindowLeft;
            Top = ZenleNix.ControlCenter.Properties.Settings.Default.WindowTop;
            // Negative saved sizes fall back to the defaults separately from the position, so Left
            // 100 with Width -1 gives a window 900 wide at x 100.
            Width = ZenleNix.ControlCenter.Properties.Settings.Default.WindowWidth < 0 ? WINDOW_DEFAULT_WIDTH : ZenleNix.ControlCenter.Properties.Settings.Default.WindowWidth;
            Height = ZenleNix.ControlCenter.Properties.Settings.Default.WindowHeight < 0 ? WINDOW_DEFAULT_HEIGHT : ZenleNix.ControlCenter.Properties.Settings.Default.WindowHeight;
            WindowState = ZenleNix.ControlCenter.Properties.Settings.Default.WindowState;
        }

        private void SaveWindowPosition()
        {
            // Nothing is saved while minimized, so the last normal bounds and state stay in place.
            if (WindowState == WindowState.Minimized)
            {
                return;
            }

            // Bounds are saved only in the normal state. When maximized, the earlier bounds are
            // kept, so restoring later returns the window to them.
            if (WindowState != WindowState.Maximized)
            {
                ZenleNix.ControlCenter.Properties.Settings.Default.WindowTop = Top;
                ZenleNix.ControlCenter.Properties.Settings.Default.WindowLeft = Left;
                ZenleNix.ControlCenter.Properties.Settings.Default.WindowHeight = Height;
                ZenleNix.ControlCenter.Properties.Settings.Default.WindowWidth = Width;
            }
            ZenleNix.ControlCenter.Properties.Settings.Default.WindowState = WindowState;
            // The settings are written to disk here; Window_Closed and LanguageChanged both call
            // this.
            ZenleNix.ControlCenter.Properties.Settings.Default.Save();
        }
        #endregion

        #region Window events

        private void ButtonClick(Object sender,
                                 RoutedEventArgs e)
        {
            // Registered as a class handler, so every Button's Click in the application moves
            // keyboard focus to that button.
            if (sender != null && sender is Button)
            {
                (sender as Button).Focus();
            }
        }

        private void Window_Closed(Object sender,
                                   EventArgs e)
        {
            // Saves size and state on close so LoadWindowPosition can restore them on the next
            // start.
            SaveWindowPosition();
        }

        private void Window_Loaded(Object sender,
                                   RoutedEventArgs e)
        {
            MetroWindowStyle.CompatibilityMaximizedNoneWindow(this);

            // Make sure cursor keys work for buttons
            EventManager.RegisterClassHandler(typeof(Button), Button.ClickEvent, new RoutedEventHandler(this.ButtonClick));

            // The filter controls are wired in code at load time, so their handlers cast the
            // sender to TextBox.
            FilterControl.UpdateFilterEvent += this.FilterControl_UpdateFilterEvent;
            FilterControlDomains.UpdateFilterEvent += this.FilterControlDomains_UpdateFilterEvent;
            FilterControlLog.UpdateFilterEvent += this.FilterControlLog_UpdateFilterEvent;
            CategoryFilterControl.UpdateFilterEvent += this.Category_FilterControl_UpdateFilterEvent;
            SourceFilterControl.UpdateFilterEvent += this.Source_FilterControl_UpdateFilterEvent;
            FilterControlProcess.UpdateFilterEvent += this.Process_FilterControl_UpdateFilterEvent;

            // Init visibility of pages
            Init_All();

            // Set version + log
            Version.Text = String.Format(ZenleNix.ControlCenter.Properties.Resources.VersionTemplate, Product.Version);
            Log.Info(Version.Text);

            // Focus the settings page(because the culture has been changed at start)
            if (CultureControlCenter.CultureHasChanged)
            {
                // After a language change the window opens on the settings system tab once; the
                // flag is cleared so later loads do not jump there.
                Tab_Main_Settings.IsSelected = true;
                TabControl_Settings_System.IsSelected = true;
                CultureControlCenter.CultureHasChanged = false;
            }
        }
        #endregion

        #region Private methods (Init / TabControl/Notification database changes)

        #region Private methods (Init / Notification database changes)

        // Update all tabs
        public void UpdateAllViews(Boolean ReloadFromDB)
        {
            // Reloads or refreshes rules, categories, sources and processes in that order with the
            // same flag. It is public and is also the target of the rule database watcher
            // callback.
            Log.Debug("Initialize rule items");
            Rule_ItemList.Update(ReloadFromDB);

            Log.Debug("Initialize category items");
            Category_ItemList.Update(ReloadFromDB);

            Log.Debug("Initialize source items");
            Source_ItemList.Update(ReloadFromDB);

            Log.Debug("Initialize process items");
            Process_ItemList.Update(ReloadFromDB);
        }

        // This is the callback for the notifcation if the rule database changed
        // This forces a reload of the rule db and updates the window
        private void DatabaseHasChanged_Callback()
        {
            if (Application.Current != null)
            {
                // Dispatcher.Invoke runs the reload on the UI thread and blocks the caller until
                // it is done, so the callback can come from any thread. Without an application
                // nothing is reloaded.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    UpdateAllViews(true);
                });
            }
        }

        // Update all button for all tabs
        private void UpdateButtons()
        {
            // Called once during Init_All, so every tab's buttons start out matching its empty
            // selection.
            Log_UpdateButtons();
            Stats_UpdateButtons();
            Rule_UpdateButtons();
            Process_UpdateButtons();
            Category_UpdateButtons();
            Source_UpdateButtons();
        }



        private void Init_Stats()
        {
            Log.Debug("Initialize stats view");
            // The handler is attached before Init, so the empty-grid hint already follows the
            // first load.
            DomainStatsList.CollectionChanged += this.DomainStatsList_CollectionChanged;
            DomainStatsList.Init(StatsDataGrid,
                                 new Client.Helper.TimeSpanSelected(Client.Helper.TimeSpanSelected.Range.Last_3_Month));

            Log.Debug("Initialize stats");
            DashboardStatistics.Init(this,
                                     Status);

            Log.Debug("Initialize log view");
            Log_Init();
            // The handler is attached and the list cleared before LogWatcher is bound to the grid.
            LogWatcher.CollectionChanged += this.LogWatcher_CollectionChanged;
            LogWatcher.Clear();
            LogWatcher.Init(LogDataGrid);

            // Loads the statistics once synchronously, before the watcher below takes over later
            // reloads.
            OnStatsDBChanged();
            // After the load above, so the recently allowed addresses come from a filled log.
            TopStats.Init(Stats, LogWatcher);

            // The watcher calls OnStatsDBChanged whenever the stats database file changes.
            FileWatcher.Init(Client.SQL.StatsDB_Base.Path,
                             Client.SQL.StatsDB_Base.Filename,
                             new Action(OnStatsDBChanged),
                             FileWatcher.FileWatcherType.Stats,
                             5000,
                             2000);
        }

        private void Init_Views()
        {
            Log.Debug("Initialize rule view");
            // Each list gets its CollectionChanged handler before InitListView, so the empty-grid
            // hint reacts to the first fill.
            Rule_ItemList.CollectionChanged += this.Rule_ItemList_CollectionChanged;
            Rule_ItemList.InitListView(RuleDataGrid);

            Log.Debug("Initialize category view");
            Category_ItemList.CollectionChanged += this.Category_ItemList_CollectionChanged;
            Category_ItemList.InitListView(CategoryDataGrid);

            Log.Debug("Initialize source view");
            Source_ItemList.CollectionChanged += this.Source_ItemList_CollectionChanged;
            Source_ItemList.InitListView(SourceDataGrid);

            Log.Debug("Initialize process view");
            Process_ItemList.CollectionChanged += this.Process_ItemList_CollectionChanged;
            Process_ItemList.InitListView(ProcessDataGrid);
        }

        private void Init_All()
        {
            // Both combos are sized to their widest item before the views load.
            MakeComboBoxMaxItemWidth(ShowRuleAction);

            MakeComboBoxMaxItemWidth(ShowCategoryType);

            // Init views
            Init_Stats();
            Init_Views();

            // Get notifications if rule database changes from outside
            Log.Debug("Setting up watcher for rule DB");
            // The rule database watcher calls DatabaseHasChanged_Callback, which reloads all four
            // lists on the UI thread.
            Client.SQL.RuleDB_Writer.FileWatcher.Init(Client.SQL.RuleDB_Base.Path,
                           Client.SQL.RuleDB_Base.Filename,
                           new Action(DatabaseHasChanged_Callback),
                           FileWatcher.FileWatcherType.Rule,
                           2000,
                           0);

            Log.Debug("Initialize buttons");
            UpdateButtons();

            Log.Debug("Initialize service status");
            // Syncs the service slider and status after the buttons, because it calls
            // Rule_UpdateButtons again.
            UpdateServiceStatus();

            // The checkbox must be set before UpdateProxyConfiguration reads it to enable or
            // disable the address boxes.
            UseCustomIPConfiguration.IsChecked = Config.Settings.UseCustomIPConfiguration;

            Log.Debug("Initialize proxy config");
            UpdateProxyConfiguration(false);
        }
        #endregion

        private void OnStatsDBChanged()
        {
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // One reader feeds all three loads and is disposed before the views are
                    // updated.
                    using (var db_reader = new Client.SQL.StatsDB_Reader())
                    {
                        LogWatcher.LoadStats(db_reader);
                        DomainStatsList.LoadStats(db_reader);
                        DashboardStatistics.LoadStats(db_reader);
                    }

                    // Runs after the load: log, domain statistics and dashboard each refresh from
                    // the data loaded above.
                    LogWatcher.UpdateStats();
                    DomainStatsList.UpdateStats(false);
                    DashboardStatistics.UpdateStats();
                });
            }
        }

        private void UpdateVisibility_Placeholder(Boolean dataGridVisible,
                                                  DataGrid dataGrid,
                                                  HintWhenEmpty hintWhenEmpty)
        {
            // The grid and its hint are always set to opposite visibility.
            dataGrid.Visibility = dataGridVisible ? Visibility.Visible : Visibility.Hidden;
            hintWhenEmpty.Visibility = dataGridVisible ? Visibility.Hidden : Visibility.Visible;
        }

        private void DomainStatsList_CollectionChanged(Object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (StatsDataGrid != null)
            {
                // Items.Count counts the rows the grid shows, so the hint replaces the grid
                // whenever that count is 0.
                var showDataGrid = (StatsDataGrid.Items.Count != 0);
                UpdateVisibility_Placeholder(showDataGrid,
                                             StatsDataGrid,
                                             StatsDataGrid_Empty);
            }
        }


        private void LogWatcher_CollectionChanged(Object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (LogDataGrid != null)
            {
                var showDataGrid = (LogDataGrid.Items.Count != 0);
                UpdateVisibility_Placeholder(showDataGrid,
                                             LogDataGrid,
                                             LogDataGrid_Empty);
            }
        }

        private void Process_ItemList_CollectionChanged(Object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (ProcessDataGrid != null)
            {
                var showDataGrid = (ProcessDataGrid.Items.Count != 0);
                UpdateVisibility_Placeholder(showDataGrid,
                                             ProcessDataGrid,
                                             ProcessDataGrid_Empty);
            }
        }

        private void Source_ItemList_CollectionChanged(Object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (SourceDataGrid != null)
            {
                var showDataGrid = (SourceDataGrid.Items.Count != 0);
                UpdateVisibility_Placeholder(showDataGrid,
                                             SourceDataGrid,
                                             SourceDataGrid_Empty);
            }
        }

        private void Category_ItemList_CollectionChanged(Object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (CategoryDataGrid != null)
            {
                var showDataGrid = (CategoryDataGrid.Items.Count != 0);
                UpdateVisibility_Placeholder(showDataGrid,
                                             CategoryDataGrid,
                                             CategoryDataGrid_Empty);
            }
        }

        private void Rule_ItemList_CollectionChanged(Object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (RuleDataGrid != null)
            {
                var showDataGrid = (RuleDataGrid.Items.Count != 0);
                UpdateVisibility_Placeholder(showDataGrid,
                                             RuleDataGrid,
                                             RuleDataGrid_Empty);
            }
        }

        private void TabControl_SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
        }

        private Boolean TabItem_IsSelectedSafe(TabItem tabItem)
        {
            // A null tab counts as not selected.
            if (tabItem == null)
                return (false);

            return (tabItem.IsSelected);
        }
        #endregion
    }
}
