/*
 * Converts a DataGridRow into its 1-based position for display, and doubles as a markup extension
 * so XAML can use it inline.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

namespace ZenleNix.ControlCenter
{
    public class RowToIndexConverter : MarkupExtension, IValueConverter
    {
        private static RowToIndexConverter converter = null;
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            var row = value as DataGridRow;
            // Anything other than a row gives -1, and the first row gives 1.
            return row == null
                ? -1 :
                row.GetIndex() + 1;
        }

        public object ConvertBack(object value, Type targetType,
          object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Every use in XAML shares this one lazily created instance.
            if (converter == null)
            {
                converter = new RowToIndexConverter();
            }

            return converter;
        }
    }
}
