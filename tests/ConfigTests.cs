using System.IO;
using System.Threading;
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

        [Fact]
        public void UnlockWatcherWaitsUntilTheWriterClosesTheFile()
        {
            string folder = TestFolder.Use();
            var called = new ManualResetEventSlim();
            var watcher = new FileWatcher();
            watcher.Init(folder, "raldevex.cfg", called.Set, FileWatcher.FileWatcherType.WaitForFileToBecomeUnlocked);
            try
            {
                using (var writer = new FileStream(folder + "raldevex.cfg", FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    writer.WriteByte(1);
                    writer.Flush();
                    Assert.False(called.Wait(1500));
                }
                Assert.True(called.Wait(5000));
            }
            finally
            {
                watcher.Stop();
            }
        }
    }
}
