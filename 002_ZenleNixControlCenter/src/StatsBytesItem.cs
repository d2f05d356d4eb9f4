/*
 * Pairs a byte count with a StatsBytesButton that it creates and adds to a WrapPanel, and rewrites
 * the button's text whenever the count changes. DisplayName serves as a format string, with the
 * byte count as argument {0}.
 */
namespace ZenleNix.ControlCenter
{
    public class StatsBytesItem
    {
        public string Icon { get; set; }
        public string DisplayName { get; set; }

        private long _Bytes = 0;
        public long Bytes
        {
            get { return _Bytes; }
            // Setting the same value does nothing. A change calls UpdateStats, which writes to the
            // button, so AddControl must run before Bytes changes.
            set
            {
                if (value != _Bytes)
                {
                    _Bytes = value;
                    UpdateStats();
                }
            }
        }

        private StatsBytesButton statsBytesButton;

        public StatsBytesItem(string icon, string name)
        {
            // An empty icon name leaves Icon null, and AddControl then sets no logo.
            if (icon.Length > 0)
                Icon = "pack://application:,,,/Resources/stats/" + icon + ".png";

            DisplayName = name;
        }

        public void AddControl(System.Windows.Controls.WrapPanel panel)
        {
            statsBytesButton = new StatsBytesButton();
            statsBytesButton.Margin = new System.Windows.Thickness(10, 10, 10, 10);
            if (Icon != null)
                statsBytesButton.Logo.Source = new System.Windows.Media.ImageSourceConverter().ConvertFromString(Icon) as System.Windows.Media.ImageSource;
            statsBytesButton.Bytes.Text = string.Format(DisplayName, Bytes);
            statsBytesButton.statsBytesItem = this;
            panel.Children.Add(statsBytesButton);
        }

        private void UpdateStats()
        {
            statsBytesButton.Bytes.Text = string.Format(DisplayName, Bytes);
        }
    }
}
