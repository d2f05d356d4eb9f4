/*
 * Shows a process's name, path, description and time stamp, and stores the user's Allow or Block
 * decision in the result object. Its flow matches HostDialog: the constructor restores the window
 * position from Settings.Default, Window_Loaded fills the fields, Window_Closed saves the
 * position, and the buttons set Result before closing.
 */
using System;
using System.Windows;
using ZenleNix.UserTraining.Logic;
using Settings = ZenleNix.UserTraining.Properties.Settings;
using ZenleNix.Client;
using System.ComponentModel;
using ZenleNix.ControlCenter.Helpers;
using ZenleNix.Client.Helper;

namespace ZenleNix.UserTraining
{
    public partial class ProcessDialog : Window
    {
        public UserTrainingResult Result;
        private AppStartUserTraining.Parameters Param;

        public ProcessDialog(AppStartUserTraining.Parameters param, ref UserTrainingResult result)
        {
            InitializeComponent();
            LoadWindowPosition();
            Param = param;
            Result = result;
        }
        private void LoadWindowPosition()
        {
            // Same rule as HostDialog: a negative saved coordinate, or one that would push the
            // window past the virtual screen, centers the window instead.
            if (Settings.Default.WindowTop < 0 || Settings.Default.WindowLeft < 0 || (Settings.Default.WindowTop + this.MinHeight > System.Windows.SystemParameters.VirtualScreenHeight) || (Settings.Default.WindowLeft + this.Width > System.Windows.SystemParameters.VirtualScreenWidth))
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            else
            {
                this.Top = Settings.Default.WindowTop;
                this.Left = Settings.Default.WindowLeft;
            }
        }

        private void SaveWindowPosition()
        {
            Settings.Default.WindowTop = this.Top;
            Settings.Default.WindowLeft = this.Left;
            Settings.Default.Save();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateProcessDialogInfo();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            SaveWindowPosition();
        }

        private void UpdateProcessDialogInfo()
        {
            Process.Text = Param.ProcessName;
            Path.Text = Param.ProcessPath;
            // Only the description row collapses when its value is null or empty. Name and path
            // are shown as given.
            if (Param.ProcessDescription != null && Param.ProcessDescription != "")
                Description.Text = Param.ProcessDescription;
            else
            {
                Description.Visibility = Visibility.Collapsed;
                Description_Desc.Visibility = Visibility.Collapsed;
            }
            TimeStamp.Text = Param.TimeStamp.ToString();
        }

        private void CloseDialog(bool allow)
        {
            Result.UserChoice = allow ? UserTrainingResult.UserChoiceEnum.Allow : UserTrainingResult.UserChoiceEnum.Deny;

            // DialogResult is true for both Allow and Block, so Result.UserChoice carries the
            // decision. Unlike HostDialog, no domain scope is recorded.
            this.DialogResult = true;
            this.Close();
        }

        private void Allow_Click(object sender, RoutedEventArgs e)
        {
            CloseDialog(true);
        }

        private void Block_Click(object sender, RoutedEventArgs e)
        {
            CloseDialog(false);
        }

        /// <summary>
        /// Passes the process path to FileHelper.OpenFileInExplorer. This button neither closes the
        /// dialog nor changes Result.
        /// </summary>
        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            FileHelper.OpenFileInExplorer(Param.ProcessPath);
        }
    }
}
