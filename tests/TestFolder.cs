using System;
using System.IO;
using System.Reflection;
using Xunit;
using ZenleNix.Client;

// Config and Globals are static, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenleNix.Tests
{
    /// <summary>
    /// Gives a test its own working folder: Config's cached working folder (and with it the
    /// config file, the databases and the logs) points at a new empty temporary folder, the live
    /// settings are the defaults again and the Globals lists are empty.
    /// </summary>
    public static class TestFolder
    {
        /// <summary>
        /// Returns the folder, ending with the directory separator as Config's folders do.
        /// </summary>
        public static string Use()
        {
            string folder = Path.Combine(Path.GetTempPath(), "ZenleNix.Tests", Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);
            typeof(Config).GetField("_workingFolderAtStartup", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, folder);
            Config.Settings = new Settings();
            Globals.Categories.Clear();
            Globals.Sources.Clear();
            Globals.Rules.Clear();
            Globals.Processes.Clear();
            return folder;
        }
    }
}
