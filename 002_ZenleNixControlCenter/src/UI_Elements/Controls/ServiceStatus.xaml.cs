/*
 * A user control that shows whether a service is running. It switches between two icons and fills
 * Title and Text from localized resources. UpdateStatus does this on demand: it reads the running
 * state from a Service instance held for the control's lifetime, and the start and resume times
 * from SystemStats. A button click is raised as a bubbling AddClick event on every click. The
 * control's DataContext is the control itself, so its XAML binds straight to these dependency
 * properties.
 */
using ZenleNix.Client;
using ZenleNix.Core;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ZenleNix.ControlCenter.UI_Elements.Controls
{
    /// <summary>
    /// Interaction logic for ServiceStatus.xaml
    /// </summary>
    public partial class ServiceStatus : UserControl
    {
        /// <summary>
        /// Registered without metadata, so each starts null until it is set in XAML or by
        /// UpdateStatus.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(ServiceStatus));
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ServiceStatus));
        public static readonly DependencyProperty IconStartedProperty = DependencyProperty.Register("IconStarted", typeof(string), typeof(ServiceStatus));
        public static readonly DependencyProperty IconStoppedProperty = DependencyProperty.Register("IconStopped", typeof(string), typeof(ServiceStatus));

        /// <summary>
        /// Unlike the hint control, no subscription count gates raising this event.
        /// </summary>
        public static readonly RoutedEvent AddClickEvent = EventManager.RegisterRoutedEvent(
            "AddClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ServiceStatus));

        // Provide CLR accessors for the event
        public event RoutedEventHandler AddClick
        {
            add { AddHandler(AddClickEvent, value); }
            remove { RemoveHandler(AddClickEvent, value); }
        }

        /// <summary>
        /// This method raises the AddClick event
        /// </summary>
        void RaiseAddClickEvent()
        {
            RaiseEvent(new RoutedEventArgs(ServiceStatus.AddClickEvent));
        }

        protected void OnAddClick()
        {
            // Raise the event
            RaiseAddClickEvent();
        }

        /// <summary>
        /// Created together with the control and queried again on every UpdateStatus call.
        /// </summary>
        private ZenleNix.Client.Service service = new Service();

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

        public string IconStarted
        {
            get { return (string)GetValue(IconStartedProperty); }
            set { SetValue(IconStartedProperty, value); }
        }

        public string IconStopped
        {
            get { return (string)GetValue(IconStoppedProperty); }
            set { SetValue(IconStoppedProperty, value); }
        }

        public ServiceStatus()
        {
            InitializeComponent();

            DataContext = this;
        }

        /// <summary>
        /// Raised on every click, whether or not anything handles AddClick.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.RaiseAddClickEvent();
        }

        /// <summary>
        /// Must run on the UI thread, since it sets element visibility and dependency properties.
        /// Nothing in this class calls it, so the caller decides when the display refreshes.
        /// </summary>
        public void UpdateStatus()
        {
            // Read once, so the branch choice below works from a single snapshot of the running
            // state.
            bool isRunning = service.IsRunning;
            int count = Globals.Rules.Count;

            if (isRunning)
            {
                // Both times are nullable. The comparisons below are lifted, so a null value makes
                // them false instead of throwing.
                DateTime? startTime = SystemStats.ServiceStartTime;
                DateTime? resumeTime = SystemStats.ComputerResumeTime;

                // Service running
                Image_IconStarted.Visibility = Visibility.Visible;
                Image_IconStopped.Visibility = Visibility.Collapsed;

                Title = ControlCenter.Properties.Resources.MainWindow_ServiceStatus_Started_Title;

                // A null start time, or one equal to DateTime.MinValue, fails this test and leaves
                // Text empty.
                if (startTime > DateTime.MinValue)
                {
                    // Service runs, startTime has a value
                    if (resumeTime > startTime)
                    {
                        // Service runs, was suspended once
                        Text = string.Format(
                            ControlCenter.Properties.Resources.MainWindow_ServiceStatus_StartedAndResumed_Date_Text,
                            startTime.Value.ToString("D"),
                            startTime.Value.ToString("t"),
                            resumeTime.Value.ToString("D"),
                            resumeTime.Value.ToString("t"));
                    }
                    else
                    {
                        // Service runs, wasn't suspended
                        Text = string.Format(ControlCenter.Properties.Resources.MainWindow_ServiceStatus_Started_Date_Text, startTime.Value.ToString("D"), startTime.Value.ToString("t"));
                    }
                }
                else
                {
                    // Service runs, startTime has no value
                    Text = "";
                }
            }
            else
            {
                // Service stopped

                Image_IconStarted.Visibility = Visibility.Collapsed;
                // The stopped branch shows fixed resource text and never reads the start or resume
                // times.
                Image_IconStopped.Visibility = Visibility.Visible;

                Title = ControlCenter.Properties.Resources.MainWindow_ServiceStatus_Stopped_Title;
                Text = ControlCenter.Properties.Resources.MainWindow_ServiceStatus_Stopped_Text;
            }
        }
    }
}
