using System.IO;
using Xunit;
using ZenleNix.Client;

namespace ZenleNix.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void SettingsAreSavedAndLoadedBack()
        {
            string folder = TestFolder.Use();
            Config.Init(false);
            Assert.True(File.Exists(folder + "raldevex.cfg"));

            Config.UpdateSetting(ref Config.Settings.HttpPort, 8081);
            Config.UpdateSetting(ref Config.Settings.BlockSSLTraffic, true);
            Config.UpdateSetting(ref Config.Settings.UserTrainingModeLevel_Server, UserTrainingModeLevel.AutoAllow);
            Config.Save();

            Config.Settings = new Settings();
            Config.Load();
            Assert.Equal(8081, Config.GetHttpPort());
            Assert.True(Config.Settings.BlockSSLTraffic);
            Assert.Equal(UserTrainingModeLevel.AllowAlways, Config.Settings.UserTrainingModeLevel_Server);
        }

        [Fact]
        public void MalformedFileLeavesTheDefaults()
        {
            string folder = TestFolder.Use();
            File.WriteAllText(folder + "raldevex.cfg", "<Settings><HttpPort>80");

            Config.Init(false);

            Assert.False(Config.IsHttpPortSet());
            Assert.True(Config.Settings.EnableRules);
            Assert.Equal("<Settings><HttpPort>80", File.ReadAllText(folder + "raldevex.cfg"));
        }
    }
}
