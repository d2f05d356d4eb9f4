using System.Globalization;
using System.Threading;

namespace ZenleNix.Client.User_Interface
{
    /// <summary>
    /// Sets the culture in which the programs format values and load their resource strings. An
    /// empty name, as Config.GetLanguageCulture gives for no choice, means the system's language.
    /// </summary>
    public static class UICulture
    {
        /// <summary>
        /// Also the default of threads started later, so timers and workers use the same language.
        /// </summary>
        public static void SetCurrentCultureAtStartup(string culture)
        {
            SetCurrentCulture(culture);
            CultureInfo.DefaultThreadCurrentCulture = Thread.CurrentThread.CurrentCulture;
            CultureInfo.DefaultThreadCurrentUICulture = Thread.CurrentThread.CurrentUICulture;
        }

        public static void SetCurrentCulture(string culture)
        {
            CultureInfo info = string.IsNullOrEmpty(culture) ? CultureInfo.InstalledUICulture : new CultureInfo(culture);
            Thread.CurrentThread.CurrentCulture = info;
            Thread.CurrentThread.CurrentUICulture = info;
        }
    }
}
