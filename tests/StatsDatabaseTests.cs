using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using ZenleNix.Client;
using ZenleNix.Client.Database;
using ZenleNix.Client.SQL;
using ZenleNix.Core;

namespace ZenleNix.Tests
{
    /// <summary>
    /// The control center's StatsDB_Reader over a statistics database that the service's
    /// StatsDB_Writer filled.
    /// </summary>
    public class StatsDatabaseTests
    {
        static readonly Guid Browser = Guid.NewGuid(), Mailer = Guid.NewGuid();

        static BufferedLogEntry Entry(string host, RuleAction action, Guid process, DateTime time)
        {
            return new BufferedLogEntry { guid = Guid.NewGuid(), host = host, path = "/", port = 80, accesstype = (int)action, referrer = "", useragent = "", process = process, date_created = time };
        }

        static void Write(List<BufferedLogEntry> entries, params BufferedTrafficEntry[] traffic)
        {
            using (var writer = new StatsDB_Writer())
            {
                writer.Init();
                writer.FlushEntries_BufferedLog(entries);
                writer.FlushEntries_BufferedTraffic(traffic.ToList());
            }
        }

        [Fact]
        public void AccessCountsPerOutcomeSinceTheServiceStart()
        {
            TestFolder.Use();
            DateTime now = DateTime.Now, start = now.AddMinutes(-10);
            using (var system = new SystemDB_Writer())
                system.InsertServiceStart(start);
            SystemStats.RefreshServiceStartTime();

            var entries = new List<BufferedLogEntry> {
                Entry("before.example", RuleAction.Allow, Browser, start.AddMinutes(-5)),
                Entry("a.example", RuleAction.Allow, Browser, now),
                Entry("b.example", RuleAction.Allow_ByUser, Mailer, now),
                Entry("c.example", RuleAction.Block, Browser, now),
                Entry("d.example", RuleAction.Block_UnknownDomain, Browser, now),
                Entry("e.example", RuleAction.Filtered, Browser, now),
                Entry("f.example", RuleAction.None, Browser, now) };
            Write(entries, new BufferedTrafficEntry { guid = entries[1].guid, bytesin = 1000, bytesout = 200 }, new BufferedTrafficEntry { guid = entries[0].guid, bytesin = 7, bytesout = 7 });

            AccessStats stats;
            using (var reader = new StatsDB_Reader())
                stats = reader.GetAccessStats();
            Assert.Equal(new long[] { 2, 1, 1, 1, 1, 1, 2, 1000, 200 },
                new[] { stats.AllowedHosts, stats.AllowedByProcesses, stats.BlockedHosts, stats.UnknownBlocked, stats.Filtered, stats.None, stats.Processes, stats.BytesIn, stats.BytesOut });

            // The control center reads with a new reader each time, which counts what was logged since.
            Write(new List<BufferedLogEntry> { Entry("g.example", RuleAction.Block_ByUser, Mailer, now) });
            using (var reader = new StatsDB_Reader())
                stats = reader.GetAccessStats();
            Assert.Equal(new long[] { 2, 2, 1000 }, new[] { stats.AllowedHosts, stats.BlockedHosts, stats.BytesIn });

            // One reader called again adds the new batch to its totals, the per-process ones too.
            using (var reader = new StatsDB_Reader())
            {
                reader.GetAccessStats();
                Write(new List<BufferedLogEntry> { Entry("h.example", RuleAction.Allow, Mailer, now) });
                stats = reader.GetAccessStats();
            }
            Assert.Equal(new long[] { 3, 1, 1 }, new[] { stats.AllowedHosts, stats.AllowedByProcesses, stats.BlockedByProcesses });
        }

        [Fact]
        public void RecentHostsOfATimeRangeByDomainAndOutcome()
        {
            TestFolder.Use();
            DateTime now = DateTime.Now;
            var entries = new List<BufferedLogEntry> {
                Entry("www.a.example", RuleAction.Allow, Browser, now.AddMinutes(-2)),
                Entry("img.a.example", RuleAction.Allow, Browser, now.AddMinutes(-1)),
                Entry("ads.a.example", RuleAction.Block, Browser, now),
                Entry("b.example", RuleAction.Allow, Mailer, now.AddHours(-3)) };
            Write(entries, new BufferedTrafficEntry { guid = entries[0].guid, bytesin = 100, bytesout = 10 }, new BufferedTrafficEntry { guid = entries[1].guid, bytesin = 50, bytesout = 5 });

            using (var reader = new StatsDB_Reader())
            {
                List<RecentHostsStat> lastHour = reader.GetRecentHosts(TimeSpan.FromHours(1).Ticks);
                Assert.Equal(2, lastHour.Count);
                RecentHostsStat allowed = lastHour.Single(p => p.AccessType == RuleAction.Allow);
                Assert.Equal("a.example", allowed.Host);
                Assert.Equal(new long[] { 2, 150, 15 }, new[] { allowed.Requests, allowed.TotalBytesIn, allowed.TotalBytesOut });
                Assert.Equal("a.example", lastHour.Single(p => p.AccessType == RuleAction.Block).Host);

                Assert.Contains(reader.GetRecentHosts(0), p => p.Host == "b.example");
            }
        }
    }
}
