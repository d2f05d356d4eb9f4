using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using ZenleNix.Client;
using ZenleNix.Client.Database;
using ZenleNix.Client.SQL;
using ZenleNix.Core;

namespace ZenleNix.Tests
{
    /// <summary>
    /// The control center's "Clean" button and factory reset over databases that the service's
    /// writers filled.
    /// </summary>
    public class LogCleanupAndFactoryResetTests
    {
        static void WriteLog(params KeyValuePair<string, DateTime>[] hosts)
        {
            using (var writer = new StatsDB_Writer())
            {
                writer.Init();
                writer.FlushEntries_BufferedLog(hosts.Select(p => new BufferedLogEntry { guid = Guid.NewGuid(), host = p.Key, path = "/", port = 80, accesstype = (int)RuleAction.Allow, referrer = "", useragent = "", process = Guid.Empty, date_created = p.Value }).ToList());
            }
        }

        static List<string> LoggedHosts(StatsDB_Reader reader)
        {
            return reader.GetRecentHosts(0).Select(p => p.Host).OrderBy(p => p).ToList();
        }

        [Fact]
        public void CleanLogDeletesTheRowsOlderThanTheSpanOrAll()
        {
            TestFolder.Use();
            using (var reader = new StatsDB_Reader())
                Assert.False(reader.DeleteLogEntries(-1));

            DateTime now = DateTime.Now;
            WriteLog(new KeyValuePair<string, DateTime>("recent.example", now.AddMinutes(-10)),
                     new KeyValuePair<string, DateTime>("hours.example", now.AddHours(-3)),
                     new KeyValuePair<string, DateTime>("days.example", now.AddDays(-2)));

            using (var reader = new StatsDB_Reader())
            {
                Assert.True(reader.DeleteLogEntries(3600 * 8 * TimeSpan.TicksPerSecond));
                Assert.Equal(new[] { "hours.example", "recent.example" }, LoggedHosts(reader));
                Assert.True(reader.DeleteLogEntries(-1));
                Assert.Empty(LoggedHosts(reader));
            }
        }

        [Fact]
        public void FactoryResetDeletesBothDatabasesAndTheServiceStartCreatesFreshOnes()
        {
            string folder = TestFolder.Use();
            using (var writer = new RuleDB_Writer())
                writer.Init();
            Globals.Init();
            Assert.True(Globals.Rules.TryAddUserRule(new Rule("ads.example.com/@", Globals.DefaultCategory, Globals.Sources.GetByGUID(Source.DefaultSourceGUID), RuleAction.BlockedHost), false));
            WriteLog(new KeyValuePair<string, DateTime>("a.example", DateTime.Now));

            using (var reader = new StatsDB_Reader())
            {
                Assert.True(reader.DeleteDB());
                Assert.True(Globals.Rules.DeleteDB());
            }
            Assert.False(File.Exists(folder + Config.STATSDB_FILENAME));
            Assert.False(File.Exists(folder + Config.RULEDB_FILENAME));

            // The service's OnStart, in its own process, whose lists start empty.
            Globals.Categories.Clear();
            Globals.Sources.Clear();
            using (var writer = new RuleDB_Writer())
                writer.Init();
            using (var writer = new StatsDB_Writer())
                writer.Init();
            Globals.Init();
            Assert.Empty(Globals.Rules);
            Assert.Single(Globals.Categories);
            Assert.Equal(3, Globals.Sources.Count);
            using (var reader = new StatsDB_Reader())
                Assert.Empty(LoggedHosts(reader));
        }
    }
}
