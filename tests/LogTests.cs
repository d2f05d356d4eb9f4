using System.IO;
using Xunit;
using ZenleNix.Client;

namespace ZenleNix.Tests
{
    public class LogTests
    {
        [Fact]
        public void LogWritesUnderTheLoggingFolderFromTheSetLevelWhileEnabled()
        {
            TestFolder.Use();
            Log.Initialize("TESTAPP", "1.0", false, false, true);
            Log.Debug("debug line");
            Log.Warning("warning {0}", 1);
            Config.Settings.AppLogEnabled = false;
            Log.Error("error line");
            Log.DeInitialize();

            string text = File.ReadAllText(Config.GetLoggingFolder() + "TESTAPP.log");
            Assert.Contains("TESTAPP 1.0 started", text);
            Assert.Contains("warning 1", text);
            Assert.DoesNotContain("debug line", text);
            Assert.DoesNotContain("error line", text);
        }
    }
}
