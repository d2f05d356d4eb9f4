/*
 * Shows a host connection request and records whether the user allows or blocks it, optionally for
 * the whole domain. The constructor restores the window position, Window_Loaded fills the fields
 * and the highlighted host, and the Allow or Block buttons write into Result before closing. The
 * position uses the same Settings.Default fields as ProcessDialog, so either dialog reopens where
 * the last one closed.
 */
using System;
using System.Windows;
using ZenleNix.UserTraining.Logic;
using Settings = ZenleNix.UserTraining.Properties.Settings;
using ZenleNix.Client;
using ZenleNix.ControlCenter.Helpers;

namespace ZenleNix.UserTraining
{
    public partial class HostDialog : Window
    {
        AppStartUserTraining.Parameters Param;
        /// <summary>
        /// The constructor replaces this instance with the object passed in.
        /// </summary>
        public UserTrainingResult Result = new UserTrainingResult();

        public HostDialog(AppStartUserTraining.Parameters param, ref UserTrainingResult result)
        {
            InitializeComponent();
            LoadWindowPosition();
            Param = param;
            Result = result;
        }
        private void LoadWindowPosition()
        {
            // A negative saved coordinate, or one that would push the window past the virtual
            // screen, centers the window instead. For example, a top of 900 plus a MinHeight of
            // 300 on a 1080-high screen gives 1200 and centers it.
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
            UpdateHostDialogInfo();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            SaveWindowPosition();
        }

        private void UpdateHostDialogInfo()
        {
            SSL.Text = Param.SSL == true ? Properties.Resources.HostDialog_SSL_Yes : Properties.Resources.HostDialog_SSL_No;
            TimeStamp.Text = Param.TimeStamp.ToString();

            if (Param.Referrer != null && Param.Referrer != "")
                Referrer.Text = Param.Referrer;
            else
            {
                Referrer.Visibility = Visibility.Collapsed;
                Referrer_Desc.Visibility = Visibility.Collapsed;
            }

            // ProcessDescription is shown whenever the name is present, even if it is empty.
            if (Param.ProcessName != null && Param.ProcessName.Length > 0)
            {
                ProcessName.Text = Param.ProcessName;
                ProcessDescription.Text = Param.ProcessDescription;
            }
            else
            {
                ProcessName.Visibility = Visibility.Collapsed;
                ProcessName_Desc.Visibility = Visibility.Collapsed;
                ProcessDescription.Visibility = Visibility.Collapsed;
                ProcessDescription_Desc.Visibility = Visibility.Collapsed;
            }

            UpdateHostBackground();
        }

        private void UpdateHostBackground()
        {
            string Domain = "";

            if (ApplyRuleToDomain.IsChecked == true)
                Domain = Param.HostSubdomain + "<hl>" + Param.HostDomain + "</hl>";
            else
                Domain = "<hl>" + Param.HostSubdomain + Param.HostDomain + "</hl>";

            Domain = "<b>" + Domain + "</b>";

            TextBlockHelper.SetFormattedText(Host, Domain);
        }

        /// <summary>
        /// Rebuilds the host text on each checkbox click so the highlight matches the rule scope.
        /// </summary>
        private void Domain_Click(object sender, RoutedEventArgs e)
        {
            UpdateHostBackground();
        }

        private void CloseDialog(bool allow)
        {
            Result.AllHosts = this.ApplyRuleToDomain.IsChecked == true;
            Result.UserChoice = allow ? UserTrainingResult.UserChoiceEnum.Allow : UserTrainingResult.UserChoiceEnum.Deny;

            // Set for both Allow and Block, so callers tell them apart through Result.UserChoice.
            // Closing the window any other way leaves Result untouched.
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
    }
}
