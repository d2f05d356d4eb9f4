/*
 * Provides a WPF replacement for the standard message box. The caller sets the public text,
 * caption, button and icon fields, shows the dialog, then reads MsgBoxResult. InitWindow runs from
 * Window_Loaded, so fields changed after loading have no effect.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using ZenleNix.ControlCenter;

namespace ZenleNix.UserTraining
{
    public partial class MessageBoxExDialog : Window
    {
        public string MessageBoxText;
        public string Caption;
        public MessageBoxButton Button;
        public MessageBoxImage MessageBoxIcon;
        /// <summary>
        /// Stays MessageBoxResult.None if the window is closed without pressing one of its buttons.
        /// </summary>
        public MessageBoxResult MsgBoxResult;

        public MessageBoxExDialog()
        {
            InitializeComponent();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.MsgBoxResult = MessageBoxResult.OK;
            this.Close();
        }

        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.MsgBoxResult = MessageBoxResult.Yes;
            this.Close();
        }

        /// <summary>
        /// Unlike OK and Yes, No and Cancel leave DialogResult unset, so ShowDialog returns false
        /// and the choice must be read from MsgBoxResult.
        /// </summary>
        private void No_Click(object sender, RoutedEventArgs e)
        {
            this.MsgBoxResult = MessageBoxResult.No;
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.MsgBoxResult = MessageBoxResult.Cancel;
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InitWindow();
        }

        private void InitWindow()
        {
            this.Title = Caption;
            this.MessageText.Text = MessageBoxText;

            // Buttons are hidden rather than collapsed, so they keep their layout space. An unset
            // Button field is MessageBoxButton.OK, the enum's zero value, which shows only OK.
            switch (this.Button)
            {
                case MessageBoxButton.OK:
                    this.Yes.Visibility = Visibility.Hidden;
                    this.No.Visibility = Visibility.Hidden;
                    this.Cancel.Visibility = Visibility.Hidden;
                    break;
                case MessageBoxButton.OKCancel:
                    this.Yes.Visibility = Visibility.Hidden;
                    this.No.Visibility = Visibility.Hidden;
                    break;
                case MessageBoxButton.YesNo:
                    this.OK.Visibility = Visibility.Hidden;
                    this.Cancel.Visibility = Visibility.Hidden;
                    break;
                case MessageBoxButton.YesNoCancel:
                    this.OK.Visibility = Visibility.Hidden;
                    break;
            }
            // Hand and Stop share Error's value, Exclamation shares Warning's and Asterisk shares
            // Information's, so they get the same icons. None leaves MessageIcon.Source unchanged.
            switch (this.MessageBoxIcon)
            {
                case MessageBoxImage.Question:
                    this.MessageIcon.Source = IconUtilities.ToImageSource(System.Drawing.SystemIcons.Question);
                    break;
                case MessageBoxImage.Error:
                    this.MessageIcon.Source = IconUtilities.ToImageSource(System.Drawing.SystemIcons.Error);
                    break;
                case MessageBoxImage.Warning:
                    this.MessageIcon.Source = IconUtilities.ToImageSource(System.Drawing.SystemIcons.Warning);
                    break;
                case MessageBoxImage.Information:
                    this.MessageIcon.Source = IconUtilities.ToImageSource(System.Drawing.SystemIcons.Information);
                    break;
            }
        }
    }
}
