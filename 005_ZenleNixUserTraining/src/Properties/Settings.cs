using System.Configuration;

namespace ZenleNix.UserTraining.Properties
{
    /// <summary>
    /// The dialogs' saved window position, per user; -1 means not saved yet.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting]
        [DefaultSettingValue("-1")]
        public double WindowTop
        {
            get { return (double)this["WindowTop"]; }
            set { this["WindowTop"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("-1")]
        public double WindowLeft
        {
            get { return (double)this["WindowLeft"]; }
            set { this["WindowLeft"] = value; }
        }
    }
}
