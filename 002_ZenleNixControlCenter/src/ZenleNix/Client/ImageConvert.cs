using System.Drawing;
using System.Windows.Media;
using ZenleNix.ControlCenter;

namespace ZenleNix.Client
{
    /// <summary>
    /// Program icons for the process lists. It lives in the control center, the part that
    /// references WPF.
    /// </summary>
    public static class ImageConvert
    {
        /// <summary>
        /// The icon that Windows shows for the executable. Null when the file is missing or has
        /// none; the callers then try again on their next read.
        /// </summary>
        public static ImageSource PathToImageSource(string path)
        {
            try
            {
                using (Icon icon = Icon.ExtractAssociatedIcon(path))
                {
                    return icon.ToImageSource();
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
