using System.Windows.Controls;

namespace ZenleNix.ControlCenter.Statistics.UI
{
    /// <summary>
    /// Interaction logic for TopStatsControl.xaml: one titled top-stats list. TopStats fills
    /// GetStatsDataGrid.
    /// </summary>
    public partial class TopStatsControl : UserControl
    {
        public TopStatsControl()
        {
            InitializeComponent();
        }

        public void AddControlToPanel(string title, WrapPanel panel)
        {
            Title.Text = title;
            panel.Children.Add(this);
        }
    }
}
