/*
 * Shows a modal message box with the platform's standard buttons and icons. The caller fills the
 * public fields, then shows the window. Its Loaded handler copies them into the controls, and each
 * button handler records its choice in MsgBoxResult before closing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZenleNix.ControlCenter
{
    /// <summary>
    /// Interaction logic for MessageBoxEx.xaml
    /// </summary>
    public partial class MessageBoxExDialog : Window
    {
        /// <summary>
        /// These fields are read only when the window loads, so they must be set before it is
        /// shown.
        /// </summary>
        public string MessageBoxText;
        public string Caption;
        public MessageBoxButton Button;
        public MessageBoxImage MessageBoxIcon;
        /// <summary>
        /// Holds the user's choice. It keeps its default of None if the window is closed without
        /// pressing a button.
        /// </summary>
        public MessageBoxResult MsgBoxResult;

        public MessageBoxExDialog()
        {
            InitializeComponent();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to true makes ShowDialog return true. Yes does the same.
            DialogResult = true;
            MsgBoxResult = MessageBoxResult.OK;
            this.Close();
        }

        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            MsgBoxResult = MessageBoxResult.Yes;
            this.Close();
        }

        private void No_Click(object sender, RoutedEventArgs e)
        {            
            // No and Cancel leave DialogResult unset, so ShowDialog returns false for both.
            // Callers must read MsgBoxResult to tell them apart.
            MsgBoxResult = MessageBoxResult.No;
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            MsgBoxResult = MessageBoxResult.Cancel;            
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InitWindow();
        }

        private void InitWindow()
        {
            this.Title = Caption;
            MessageText.Text = MessageBoxText;
            // Hidden buttons still take up layout space. Because OK is the enum's zero value, an
            // unset Button shows only OK.
            switch (Button)
            {
                case MessageBoxButton.OK:
                    Yes.Visibility = Visibility.Hidden;
                    No.Visibility = Visibility.Hidden;
                    Cancel.Visibility = Visibility.Hidden;
                    break;
                case MessageBoxButton.OKCancel:
                    Yes.Visibility = Visibility.Hidden;
                    No.Visibility = Visibility.Hidden;
                    break;
                case MessageBoxButton.YesNo:
                    OK.Visibility = Visibility.Hidden;
                    Cancel.Visibility = Visibility.Hidden;
                    break;
                case MessageBoxButton.YesNoCancel:
                    OK.Visibility = Visibility.Hidden;
                    break;
            }
            // Hand also matches the Stop and Error aliases. Values with no case here, such as
            // None, leave the icon source unchanged.
            switch (MessageBoxIcon)
            {
                case MessageBoxImage.Question:
                    MessageIcon.Source = IconUtilities.ToImageSource(System.Drawing.SystemIcons.Question);
                    break;
                case MessageBoxImage.Hand:
                    MessageIcon.Source = IconUtilities.ToImageSource(System.Drawing.SystemIcons.Error);
                    break;
                case MessageBoxImage.Exclamation:
                    MessageIcon.Source = IconUtilities.ToImageSource(System.Drawing.SystemIcons.Warning);
                    break;
                case MessageBoxImage.Asterisk:
                    MessageIcon.Source = IconUtilities.ToImageSource(System.Drawing.SystemIcons.Information);
                    break;
            }

        }
    }
}
