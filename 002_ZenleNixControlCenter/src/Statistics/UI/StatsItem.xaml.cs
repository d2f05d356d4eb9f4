/*
 * Stats tile showing a label, an optional icon and a value. The constructor sets the label and
 * loads the icon; SetValue replaces the value text.
 */
using System.Windows.Controls;

namespace ZenleNix.ControlCenter.Statistics.UI
{
    /// <summary>
    /// Interaction logic for StatsItem.xaml
    /// </summary>
    public partial class StatsItemControl : UserControl
    {
        public StatsItemControl(string displayName, string icon)
        {
            InitializeComponent();

            DisplayName.Text = displayName;

            // icon must not be null. An empty name leaves the Icon source unset.
            if (icon.Length > 0)
            {
                // Pack URI into the application's resources: an icon name of cpu resolves to
                // Resources/stats/cpu.png.
                var uri = $@"pack://application:,,,/Resources/stats/{icon}.png";
                Icon.Source = new System.Windows.Media.ImageSourceConverter().ConvertFromString(uri) as System.Windows.Media.ImageSource;
            }
        }

        public void SetValue(string value)
        {
            Value.Text = value;
        }
    }
}
