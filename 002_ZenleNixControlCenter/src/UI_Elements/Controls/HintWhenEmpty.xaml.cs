/*
 * A user control that shows a title, text and icon, bound through a DataContext set to itself. It
 * turns a button click into a bubbling AddClick routed event, but only after something has
 * subscribed. The add and remove accessors keep a handler count and a flag, and Button_Click
 * checks that flag. Adding a handler also switches the clickable grid's cursor to a hand.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZenleNix.ControlCenter.UI_Elements.Controls
{
    /// <summary>
    /// Interaction logic for HintWhenEmpty.xaml
    /// </summary>
    public partial class HintWhenEmpty : UserControl
    {
        /// <summary>
        /// Title, Text and Icon are plain string dependency properties registered with no metadata,
        /// so each is null until XAML or code sets it.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(HintWhenEmpty));
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(HintWhenEmpty));
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(string), typeof(HintWhenEmpty));

        /// <summary>
        /// Bubbling lets ancestors see AddClick, but the click only raises it when a handler was
        /// added through the CLR event below.
        /// </summary>
        public static readonly RoutedEvent AddClickEvent = EventManager.RegisterRoutedEvent(
            "AddClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(HintWhenEmpty));

        // Provide CLR accessors for the event
        public event RoutedEventHandler AddClick
        {
            add
            {
                // Every subscription through AddClick passes here, so the counter and flag track
                // only handlers added this way.
                AddHandler(AddClickEvent, value);
                addclick_handlers++;
                addclick_subscribed = true;
                // GridToClick is null until InitializeComponent has run, so the cursor is changed
                // only once the control's tree exists.
                if (GridToClick != null)
                {
                    GridToClick.Cursor = Cursors.Hand;
                }
            }
            remove
            {
                RemoveHandler(AddClickEvent, value);
                // Pre-decrement: with two handlers, the first removal leaves 1 and stays
                // subscribed, and the second leaves 0 and clears the flag.
                addclick_subscribed = --addclick_handlers > 0;
            }
        }

        /// <summary>
        /// Read by Button_Click to decide whether to raise AddClick at all.
        /// </summary>
        private bool addclick_subscribed = false;
        private int addclick_handlers = 0;

        /// <summary>
        /// This method raises the AddClick event
        /// </summary>
        void RaiseAddClickEvent()
        {
            RaiseEvent(new RoutedEventArgs(HintWhenEmpty.AddClickEvent));
        }

        protected void OnAddClick()
        {
            // Raise the event
            RaiseAddClickEvent();
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string Icon
        {
            get { return (string)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public HintWhenEmpty()
        {
            InitializeComponent();

            // Binding to itself lets the XAML bind to Title, Text and Icon without naming a
            // source.
            DataContext = this;

            if (addclick_subscribed)
            {
                GridToClick.Cursor = Cursors.Hand;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // A click is ignored unless a handler has been added through AddClick.
            if (addclick_subscribed)
            {
                RaiseAddClickEvent();
            }
        }
    }
}
