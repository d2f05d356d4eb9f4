/*
 * Computes the width left for a fill column of a ListView's GridView: the list's width minus every
 * fixed column width and a 30-unit allowance.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

namespace ZenleNix.ControlCenter
{
    public class StarWidthConverter : IValueConverter
    {
        const double ExternalColumnOffset = 30; // extra column padding + GridView frame border

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ListView listView = value as ListView;
            GridView gridView = listView.View as GridView;

            // Before layout, ActualWidth is 0, so 890 is used instead. Example: a width of 890
            // with columns of 200, 150 and auto (NaN, counted as 0) gives 890 - 350 - 30 = 510.
            double width = listView.ActualWidth > 0 ? listView.ActualWidth : 890;
            double otherColumnsTotalWidth = 0;

            for (int i = 0; i < gridView.Columns.Count; i++)
            {
                otherColumnsTotalWidth += double.IsNaN(gridView.Columns[i].Width) ? 0 : gridView.Columns[i].Width;
            }

            return width - otherColumnsTotalWidth - ExternalColumnOffset;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
