/*
 * Row model for the top-stats grids: a Key and a Value string. It also gives a colour swatch
 * derived from Key's hash code, and a Visibility that hides the swatch when ShowColorBlock is
 * false.
 */
using System.Windows;
using System.Windows.Media;

namespace ZenleNix.ControlCenter.Statistics
{
    public class TopStatsItem
    {
        public string Key { get; set; }
        public string Value { get; set; }

        /// <summary>
        /// Private and set only by the constructor. The constructor defaults it to true.
        /// </summary>
        bool ShowColorBlock { get; set; }

        public SolidColorBrush HashedColor
        {
            get
            {
                // Key must be non-null here. The low three bytes of the hash become R, G and B:
                // hash 0x00123456 gives R 0x12, G 0x34, B 0x56. The top byte is dropped.
                var hash = Key.GetHashCode();
                byte R = (byte)((hash & 0xFF0000) >> 0x10);
                byte G = (byte)((hash & 0xFF00) >> 8);
                byte B = (byte)(hash & 0xFF);

                return new SolidColorBrush(Color.FromRgb(R, G, B));
            }
        }

        public Visibility Visibility
        {
            get
            {
                if (ShowColorBlock == false)
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
        }

        public TopStatsItem(string key, string value, bool showColorBlock = true)
        {
            this.Key = key;
            this.Value = value;
            this.ShowColorBlock = showColorBlock;
        }
    }
}
