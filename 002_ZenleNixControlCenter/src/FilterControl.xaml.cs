/*
 * Implements a search box with a placeholder label and one button that toggles between search and
 * reset. Pressing Enter or clicking the button raises UpdateFilterEvent with the text box as
 * sender. Once a non-empty filter has been sent, the next button click clears the text, restores
 * the search icon and raises the event again with empty text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace ZenleNix.ControlCenter
{
    /// <summary>
    /// Interaction logic for FilterControl.xaml
    /// </summary>
    public partial class FilterControl : UserControl
    {
        public event EventHandler UpdateFilterEvent;

        public FilterControl()
        {
            InitializeComponent();
        }

        private void Filter_GotFocus(object sender, RoutedEventArgs e)
        {
            FilterLabel.Visibility = Visibility.Hidden;
        }

        private void Filter_LostFocus(object sender, RoutedEventArgs e)
        {
            if (Filter.Text.Length == 0)
                FilterLabel.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// True while a non-empty filter is active and the button shows the reset icon.
        /// </summary>
        private bool reset;

        private void SendFilterEvent()
        {
            if (Filter.Text.Length > 0)
            {
                FilterEnterImage.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/filter/reset-16.png"));
                FilterLabel.Visibility = Visibility.Hidden;
                reset = true;
            }

            // Fire Event
            UpdateFilterEvent(Filter, EventArgs.Empty);
        }

        private void FilterEnter_Click(object sender, RoutedEventArgs e)
        {
            // Clearing happens before SendFilterEvent, so listeners receive the empty text.
            if (reset)
            {
                FilterEnterImage.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/filter/search-16.png"));
                FilterLabel.Visibility = Visibility.Visible;
                Filter.Text = "";
                reset = false;
            }

            SendFilterEvent();
        }

        private void Filter_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                SendFilterEvent();
            }
        }
    }
}
