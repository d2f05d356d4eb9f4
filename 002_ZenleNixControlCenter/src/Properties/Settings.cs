using System.Configuration;
using System.Windows;

namespace ZenleNix.ControlCenter.Properties
{
    /// <summary>
    /// The main window's position, size and state, kept per user between runs. -1 means not saved
    /// yet.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting, DefaultSettingValue("-1")]
        public double WindowTop
        {
            get { return (double)this["WindowTop"]; }
            set { this["WindowTop"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("-1")]
        public double WindowLeft
        {
            get { return (double)this["WindowLeft"]; }
            set { this["WindowLeft"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("-1")]
        public double WindowWidth
        {
            get { return (double)this["WindowWidth"]; }
            set { this["WindowWidth"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("-1")]
        public double WindowHeight
        {
            get { return (double)this["WindowHeight"]; }
            set { this["WindowHeight"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("Normal")]
        public WindowState WindowState
        {
            get { return (WindowState)this["WindowState"]; }
            set { this["WindowState"] = value; }
        }
    }
}
