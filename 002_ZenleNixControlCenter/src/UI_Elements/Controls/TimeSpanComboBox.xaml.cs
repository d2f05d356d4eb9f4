/*
 * Offers fixed time ranges in a combo box, with each localized label mapped to a TimeSpanSelected
 * value. The labels fill the box at construction, and the box is sized to its widest label.
 * Picking a label stores the matching value in SelectedItem and raises a bubbling SelectionChanged
 * routed event for ancestors to handle.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using ZenleNix.Client.Helper;
using System.Windows;
using ZenleNix.ControlCenter.Properties;

namespace ZenleNix.ControlCenter.UI_Elements.Controls
{
    /// <summary>
    /// Interaction logic for TimeSpanComboBox.xaml
    /// </summary>
    public partial class TimeSpanComboBox : UserControl
    {
        // Declare the event

        public TimeSpanSelected SelectedItem { get; set; }

        /// <summary>
        /// Registered with bubbling routing, so containing elements can handle it without holding a
        /// reference to this control.
        /// </summary>
        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectionChanged", RoutingStrategy.Bubble, typeof (RoutedEventHandler), typeof (TimeSpanComboBox));

        public event RoutedEventHandler SelectionChanged
        {
            add { this.AddHandler(TimeSpanComboBox.SelectionChangedEvent, value); }
            remove { this.RemoveHandler(TimeSpanComboBox.SelectionChangedEvent, value); }
        }

        void RaiseSelectionChangedEvent()
        {

            this.RaiseEvent(new RoutedEventArgs(TimeSpanComboBox.SelectionChangedEvent));
        }

        /// <summary>
        /// Keys are the localized resource strings, so two labels that resolve to the same text
        /// would throw on the duplicate key when the control is created.
        /// </summary>
        private Dictionary<string, TimeSpanSelected> timeSpanSelectedList = new Dictionary<string, TimeSpanSelected>
        {
            { Properties.Resources.CB_Last15Minutes,   new TimeSpanSelected(TimeSpanSelected.Range.Last15Minutes) },
            { Properties.Resources.CB_Last60Minutes,   new TimeSpanSelected(TimeSpanSelected.Range.LastHour) },
            { Properties.Resources.CB_Last8Hours,      new TimeSpanSelected(TimeSpanSelected.Range.Last8Hours) },
            { Properties.Resources.CB_Last24Hours,     new TimeSpanSelected(TimeSpanSelected.Range.Last24Hours) },
            { Properties.Resources.CB_Today,           new TimeSpanSelected(TimeSpanSelected.Range.Today) },
            { Properties.Resources.CB_Yesterday,       new TimeSpanSelected(TimeSpanSelected.Range.Yesterday) },
            { Properties.Resources.CB_Last7Days,       new TimeSpanSelected(TimeSpanSelected.Range.LastWeek) },
            { Properties.Resources.CB_Last4Weeks,      new TimeSpanSelected(TimeSpanSelected.Range.LastMonth) },
            { Properties.Resources.CB_All,             new TimeSpanSelected(TimeSpanSelected.Range.All) },
        };

        public TimeSpanComboBox()
        {
            InitializeComponent();

            // The items show the texts that ComboBox_SelectionChanged looks up.
            foreach (string text in timeSpanSelectedList.Keys)
                this.LastAccessedFilter.Items.Add(new ComboBoxItem { Content = text });
            // Runs after the items are added, so every label is included in the measurement.
            MakeComboBoxMaxItemWidth(this.LastAccessedFilter);
        }

        private void MakeComboBoxMaxItemWidth(ComboBox comboBox)
        {
            double maxWidth = 0;
            foreach (var item in comboBox.Items)
            {
                if (item is ComboBoxItem)
                {
                    (item as ComboBoxItem).Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                    Size size = (item as ComboBoxItem).DesiredSize;
                    if (size.Width > maxWidth)
                    {
                        maxWidth = (item as ComboBoxItem).DesiredSize.Width;
                    }
                }
            }
            comboBox.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            // Adds a fixed 30 to the widest item, so a widest label of 120 gives a width of 150.
            comboBox.Width = 30 + maxWidth;
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem item = (ComboBoxItem) this.LastAccessedFilter.SelectedItem;

            string selectedText = item.Content.ToString();

            try
            {
                // The item's text is looked up in the same dictionary that supplied the items.
                this.SelectedItem = this.timeSpanSelectedList[selectedText];
                this.RaiseSelectionChangedEvent();
            }
            catch (KeyNotFoundException)
            {
                // Unknown text leaves SelectedItem unchanged and raises no event.
                return; 
            }
        }
    }
}
