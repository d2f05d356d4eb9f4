using System.Windows.Controls;

namespace ZenleNix.ControlCenter
{
    /// <summary>
    /// Interaction logic for StatsBytesButton.xaml: the icon and byte text of one StatsBytesItem,
    /// which fills both.
    /// </summary>
    public partial class StatsBytesButton : UserControl
    {
        public StatsBytesItem statsBytesItem;

        public StatsBytesButton()
        {
            InitializeComponent();
        }
    }
}
