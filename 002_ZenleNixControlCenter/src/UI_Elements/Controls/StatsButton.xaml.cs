/*
 * Displays a current figure and a total for one kind of statistic, and raises a bubbling AddClick
 * routed event when its inner button is clicked. Title, Text, Icon and StatsType are dependency
 * properties, and the constructor sets DataContext to the control itself so its XAML can bind to
 * them. CurrentValue and TotalValue are plain properties whose setters redraw both text blocks
 * through UpdateStats, formatting each according to StatsType.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ZenleNix.ControlCenter.Properties;

namespace ZenleNix.ControlCenter.UI_Elements.Controls
{
    /// <summary>
    /// Interaction logic for StatsButton.xaml
    /// </summary>
    public partial class StatsButton : UserControl
    {
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(StatsButton));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(StatsButton));

        public string Icon
        {
            get { return (string)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(string), typeof(StatsButton));

        public StatsType StatsType
        {
            get { return (StatsType)GetValue(StatsTypeProperty); }
            set { SetValue(StatsTypeProperty, value); }
        }
        public static readonly DependencyProperty StatsTypeProperty = DependencyProperty.Register("StatsType", typeof(StatsType), typeof(StatsButton));

        public event RoutedEventHandler AddClick
        {
            add { AddHandler(AddClickEvent, value); }
            remove { RemoveHandler(AddClickEvent, value); }
        }
        /// <summary>
        /// Bubble routing lets a parent element handle AddClick from any number of these buttons
        /// with one handler.
        /// </summary>
        public static readonly RoutedEvent AddClickEvent = EventManager.RegisterRoutedEvent("AddClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(StatsButton));

        #region Values
        /// <summary>
        /// The nullable backing fields start as null, so the first assignment, even of 0, differs
        /// and triggers a redraw. The getters report null as 0.
        /// </summary>
        private long? _CurrentValue = null;
        private long? _TotalValue = null;

        public long CurrentValue
        {
            get { return _CurrentValue ?? 0; }
            set
            {
                if (value != _CurrentValue)
                {
                    _CurrentValue = value;
                    UpdateStats();
                }
            }
        }

        public long TotalValue
        {
            get { return _TotalValue ?? 0; }
            set
            {
                if (value != _TotalValue)
                {
                    _TotalValue = value;
                    UpdateStats();
                }
            }
        }

        /// <summary>
        /// Both text blocks are rewritten on every change of either value. For Bytes, the current
        /// value goes through Converter.ConvertBytes, so 1,500,000 shows as about 1.43 MB, while
        /// the total still goes through the count texts. For a StatsType outside these three cases,
        /// nothing is written.
        /// </summary>
        private void UpdateStats()
        {
            switch (StatsType)
            {
                case StatsType.Rules:
                    CurrentValueText.Text = string.Format("{0:N0}", CurrentValue);
                    TotalValueText.Text = TextDependingOnNumber(TotalValue, Properties.Resources.StatsButton_NoRules, Properties.Resources.StatsButton_1Rule, Properties.Resources.StatsButton_nRules);
                    break;
                case StatsType.Bytes:
                    CurrentValueText.Text = Converter.ConvertBytes(CurrentValue);
                    TotalValueText.Text = TextDependingOnNumber(TotalValue, Properties.Resources.StatsButton_NoBytes, Properties.Resources.StatsButton_1Byte, Properties.Resources.StatsButton_nBytes);
                    break;
                case StatsType.Processes:
                    CurrentValueText.Text = string.Format("{0:N0}", CurrentValue);
                    TotalValueText.Text = TextDependingOnNumber(TotalValue, Properties.Resources.StatsButton_NoProcesses, Properties.Resources.StatsButton_1Process, Properties.Resources.StatsButton_nProcesses);
                    break;
            }
        }

        /// <summary>
        /// Picks the wording by count: 1 gives oneText, anything above 1 is formatted into nText,
        /// and 0 or a negative number gives noneText. Example: 5 rules gives nText with 5 as
        /// argument {0}.
        /// </summary>
        private string TextDependingOnNumber(long number, string noneText, string oneText, string nText)
        {
            if (number == 1)
                return oneText;
            else if (number > 1)
                return string.Format(nText, number);
            else
                return noneText;
        }
        #endregion

        public StatsButton()
        {
            InitializeComponent();
            DataContext = this;
        }

        private void RaiseAddClickEvent()
        {
            RaiseEvent(new RoutedEventArgs(AddClickEvent));
        }

        /// <summary>
        /// Lets a subclass raise AddClick the same way the button click does.
        /// </summary>
        protected void OnAddClick()
        {
            this.RaiseAddClickEvent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            RaiseAddClickEvent();
        }
    }
}
