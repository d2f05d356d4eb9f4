/*
 * Turns byte counts into short display strings and supplies a WPF value converter that reads a
 * nullable bool from a string. ConvertBytes prints values below 1000 directly and hands larger
 * ones to ConvertBytesDouble, which scales them by 1024 recursively. ConvertBytesPlain prints the
 * exact count with digit grouping.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using ZenleNix.ControlCenter.Properties;

namespace ZenleNix.ControlCenter
{
    class Converter
    {
        /// <summary>
        /// Divides by 1024 once per recursion level until the value drops below 1000 or the last
        /// suffix is reached, then formats it with that level's suffix. The cut-off is 1000, not
        /// 1024, so 1000 bytes becomes 1000/1024 = 0.9765625 at level 1 and shows as about 0.98 KB.
        /// </summary>
        private static string ConvertBytesDouble(double fBytes, int iDecimalPlaces, int iLevel = 0)
        {
            string[] aSizeSufix = { Resources.Converter_Bytes, Resources.Converter_KB, Resources.Converter_MB, Resources.Converter_GB, Resources.Converter_TB };

            // Level 4 is the last suffix, so anything from 1000 TB up stays in TB instead of
            // indexing past the array.
            if (fBytes < 1000 || iLevel + 1 == aSizeSufix.Count())
            {
                string formatstring;
                // A plain "f" with no precision uses the culture's default number of decimals.
                if (iDecimalPlaces == 2)
                    formatstring = string.Format("{0,-2:f} {1}", fBytes, aSizeSufix[iLevel]);
                else
                {
                    // iDecimalPlaces becomes the precision of the format item, for example
                    // "{0,-2:f3} {1}".
                    var ds = string.Format("{0}", iDecimalPlaces);
                    ds = "{0,-2:f" + ds + "} {1}";
                    formatstring = string.Format(ds, fBytes, aSizeSufix[iLevel]);
                }
                return formatstring;
            }
            else
            {
                fBytes = fBytes / 1024;
                return ConvertBytesDouble(fBytes, iDecimalPlaces, iLevel + 1);
            }
        }

        public static string ConvertBytesPlain(long? bytes)
        {
            // Null and zero both show as a dash.
            return bytes == null || bytes == 0 ? "-" : string.Format("{0:N0} Bytes", bytes);
        }

        public static string ConvertBytes(long bytes, int iDecimalPlaces = 2)
        {
            // Zero shows as a dash, and negative counts also land here and print unscaled.
            if (bytes < 1000)
                return bytes == 0 ? "-" : string.Format("{0} Bytes", bytes);

            return ConvertBytesDouble(bytes, iDecimalPlaces);
        }

        public class NullableBoolConverter : IValueConverter
        {
            // Define the Convert method to convert a string to a nullable bool
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                Boolean? resultBool;

                resultBool = null;
                // A non-string value, an empty string, or text that Boolean.TryParse rejects all
                // yield null.
                if (!string.IsNullOrEmpty(value as string))
                {
                    var parsedValue = false;

                    if (Boolean.TryParse((value as string), out parsedValue))
                    {
                        resultBool = parsedValue;
                    }
                }

                return resultBool;
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // Returns the value unchanged, so no string is rebuilt on the way back.
                return value;
            }
        }
    }
}
