using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ZenleNix.Client;
using ZenleNix.Core;

namespace ZenleNix.ControlCenter
{
    /// <summary>
    /// Interaction logic for ProcessDialog.xaml: allow or block one program and choose the rules
    /// that apply to it. Nothing is saved before OK.
    /// </summary>
    public partial class ProcessDialog : Window
    {
        //------------
        #region Members
        //------------

        private Process                     Process;
        private ProcessRuleList_ViewModel   ProcessRuleList = new ProcessRuleList_ViewModel();

        /// <summary>
        /// Rules whose link to this program was changed, each with the state it had when the
        /// dialog opened, so that closing without OK can put it back.
        /// </summary>
        private Dictionary<Rule, bool> ChangedRules = new Dictionary<Rule, bool>();

        //-----
        #endregion

        //-----------------
        #region Constructor
        //-----------------

        public ProcessDialog( Process process )
        {
            Process = process;
            InitializeComponent();

            Title = process.ProductName;
            Allow.IsChecked = ( process.Enabled == true );
            Block.IsChecked = ( process.Enabled == false );
            Undecided.IsChecked = ( process.Enabled == null );
        }

        //-----
        #endregion

        //---------------------
        #region Event handler
        //---------------------

        private void Window_Loaded( object sender, RoutedEventArgs e )
        {
            ProcessRuleList.InitListView( ProcessRulesDataGrid );
            ProcessRuleList.SetParentProcess( Process );
            RuleFilterControl.UpdateFilterEvent += RuleFilterControl_UpdateFilterEvent;
        }

        private void RuleFilterControl_UpdateFilterEvent( object sender, EventArgs e )
        {
            ProcessRuleList.SetFilter( ((TextBox)sender).Text );
        }

        private void Rule_IsEnabled_Click( object sender, RoutedEventArgs e )
        {
            var checkBox = (CheckBox)sender;
            var ruleVM = (ProcessRule_ViewModel)checkBox.DataContext;

            if( ChangedRules.ContainsKey( ruleVM.Rule ) == false )
                ChangedRules[ruleVM.Rule] = ruleVM.IsEnabled;
            ruleVM.IsEnabled = ( checkBox.IsChecked == true );
        }

        // Save and Close
        private void OK_Click( object sender, RoutedEventArgs e )
        {
            if( Allow.IsChecked == true )
                Process.Enabled = true;
            else if( Block.IsChecked == true )
                Process.Enabled = false;
            else
                Process.Enabled = null;
            Globals.Processes.UpdateProcess( Process );

            // Rules switched back to where they were need no write.
            foreach( var changed in ChangedRules )
            {
                if( changed.Key.Process_Guid_List.Contains( Process.Guid ) != changed.Value )
                    Globals.Rules.UpdateUserRule( changed.Key );
            }
            ChangedRules.Clear();

            DialogResult = true;
            Close();
        }

        // Close Dialog
        private void Close_Click( object sender, RoutedEventArgs e )
        {
            Close();
        }

        // The rules are the ones in Globals.Rules, so unsaved links are taken back.
        private void Window_Closed( object sender, EventArgs e )
        {
            foreach( var changed in ChangedRules )
            {
                changed.Key.Process_Guid_List.Remove( Process.Guid );
                if( changed.Value )
                    changed.Key.Process_Guid_List.Add( Process.Guid );
            }
        }

        //-----
        #endregion
    }
}
