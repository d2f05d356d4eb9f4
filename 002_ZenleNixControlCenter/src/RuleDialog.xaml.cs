using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZenleNix.Client;
using ZenleNix.Core;

namespace ZenleNix.ControlCenter
{
    /// <summary>
    /// Interaction logic for RuleDialog.xaml
    /// </summary>
    public partial class RuleDialog : Window
    {
        //------------
        #region Members
        //------------

        public enum EditType
        {
            Add,
            Edit,
            EditMultiple
        }

        private Rule_EditViewModel          RuleEditVM = new Rule_EditViewModel();
        private RuleProcessList_ViewModel   RuleProcessList = new RuleProcessList_ViewModel();

        private EditType Type;
        private Action<Rule_EditViewModel, EditType> OnSuccess;

        //-----
        #endregion

        //-----------------
        #region Constructor
        //-----------------

        // Add (a null rule starts from the edit model's defaults) or edit several rules at once;
        // the caller passes a rule of its own making.
        public RuleDialog( EditType type, Rule rule )
        {
            if( rule != null )
                RuleEditVM.RuleVM = new Rule_ViewModel( rule );
            Type = type;
            InitializeComponent();
        }

        // Edit one listed rule: the dialog works on a clone, so closing without OK leaves the
        // listed rule as it was.
        public RuleDialog( EditType type, Rule_ViewModel ruleVM )
        {
            RuleEditVM.RuleVM = (Rule_ViewModel)ruleVM.Clone();
            Type = type;
            InitializeComponent();
        }

        /// <summary>
        /// The callback runs on OK and writes the result; the dialog itself saves nothing.
        /// </summary>
        public void UpdateOnSucess( Action<Rule_EditViewModel, EditType> onSuccess )
        {
            OnSuccess = onSuccess;
        }

        //-----
        #endregion

        //---------------------
        #region Event handler
        //---------------------

        private void Window_Loaded( object sender, RoutedEventArgs e )
        {
            CategoryComboBox.ItemsSource = Globals.Categories;
            this.DataContext = RuleEditVM.RuleVM;

            // Pattern and regex are not applied to several rules, so they are not offered then.
            PatternInputBox.IsEnabled = IsRegEx.IsEnabled = ( Type != EditType.EditMultiple );
            FocusManager.SetFocusedElement( this, PatternInputBox );
            ProcessFilterControl.UpdateFilterEvent += ProcessFilterControl_UpdateFilterEvent;
        }

        // Apply and Close
        private void OK_Click( object sender, RoutedEventArgs e )
        {
            if( Type != EditType.EditMultiple && RuleEditVM.CheckProperties() == false )
            {
                MessageBoxEx.Show( Properties.Resources.RuleDialog_Validate_EmptyPattern, Title, MessageBoxButton.OK, MessageBoxImage.Warning );
                FocusManager.SetFocusedElement( this, PatternInputBox );
                return;
            }

            RuleEditVM.Rule.SetLastModified();
            OnSuccess?.Invoke( RuleEditVM, Type );
            Close();
        }

        // Close Dialog
        private void Close_Click( object sender, RoutedEventArgs e )
        {
            Close();
        }

        private void TabControl_Loaded( object sender, RoutedEventArgs e )
        {
            RuleProcessList.InitListView( RuleProcessesDataGrid );
            RuleProcessList.SetParentRule( RuleEditVM.Rule );
        }

        private void ProcessFilterControl_UpdateFilterEvent( object sender, EventArgs e )
        {
            RuleProcessList.SetFilter( ((TextBox)sender).Text );
        }

        // A process row's checkbox links the process to the rule or unlinks it.
        private void RuleDialog_Processes_ApplyChanged( object sender, RoutedEventArgs e )
        {
            var checkBox = (CheckBox)sender;
            ((RuleProcess_ViewModel)checkBox.DataContext).IsEnabled = checkBox.IsChecked;
        }

        // Links or unlinks all processes the list shows; none linked means the rule is for all.
        private void SetAllProcesses( bool enabled )
        {
            foreach( RuleProcess_ViewModel processVM in RuleProcessList )
                processVM.IsEnabled = enabled;
        }

        private void IsEnabled_Header_Checked( object sender, RoutedEventArgs e )
        {
            SetAllProcesses( true );
        }

        private void IsEnabled_Header_Unchecked( object sender, RoutedEventArgs e )
        {
            SetAllProcesses( false );
        }

        //-----
        #endregion
    }
}
