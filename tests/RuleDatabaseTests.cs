using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Xunit;
using ZenleNix.Client;
using ZenleNix.Client.SQL;
using ZenleNix.Core;

namespace ZenleNix.Tests
{
    public class RuleDatabaseTests
    {
        internal static string InitDatabase()
        {
            string folder = TestFolder.Use();
            using (var writer = new RuleDB_Writer())
            {
                writer.Init();
            }
            Globals.Init();
            return folder;
        }

        [Fact]
        public void FreshDatabaseHoldsDefaultCategoryAndBuiltInSources()
        {
            InitDatabase();

            Assert.Single(Globals.Categories);
            Assert.True(Globals.DefaultCategory.IsDefault);
            Assert.Equal(new[] { Source.DefaultSourceGUID, Source.UserTrainingSourceGUID, Source.AutomaticLearningSourceGUID }, Globals.Sources.Select(p => p.Guid).OrderBy(p => p));
            Assert.True(Globals.Sources.All(p => p.Enabled));
            Assert.Empty(Globals.Rules);
            using (var reader = new RuleDB_Reader())
                Assert.True(reader.DatabaseExists());
        }

        [Fact]
        public void ListChangesAreReadBackByANewInit()
        {
            InitDatabase();
            var process = new Process(@"C:\Apps\browser.exe", "Browser", "Web browser", new Version(1, 2, 3, 4));
            Process added;
            Assert.True(Globals.Processes.TryAddProcess(process, out added, false));
            Category category = Globals.Categories.AddUserCategory("Ads", "ad servers");
            var source = new Source(Guid.NewGuid(), true, "List", @"C:\lists\ads.txt", "", Source.CreatorType.Manual, Source.Owner.Global);
            source.SourceStorageLocation = Source.StorageLocation.Imported;
            source.SourceSchedule.ScheduleOccurence = Source.Schedule.Occurence.Daily;
            Assert.True(Globals.Sources.TryAddSource(source, false, false));
            var rule = new Rule("ads.example.com/@", category, source, RuleAction.BlockedHost, "no ads");
            rule.Process_Guid_List.Add(process.Guid);
            Assert.True(Globals.Rules.TryAddUserRule(rule, false));
            var sourceRule = new Rule("^cdn\\d+\\.example\\.net", Globals.DefaultCategory, source, RuleAction.AllowedHost);
            sourceRule.IsRegEx = true;
            Globals.Rules.InsertUserRule(sourceRule);

            rule.Comment = "changed";
            Globals.Rules.UpdateUserRule(rule);
            Globals.Categories.EditCategory(category.Guid, "Adverts", "changed");
            process.Enabled = false;
            Globals.Processes.UpdateProcess(process);
            Globals.Init();

            Rule read = Globals.Rules.FindByGuid(rule.Guid);
            Assert.True(read.EqualAllValues(rule));
            Assert.Equal(rule.Date_LastModified, read.Date_LastModified);
            Assert.Equal(new[] { process.Guid }, read.Process_Guid_List);
            Assert.Equal("Adverts", read.Category.Name);
            Assert.True(Globals.Rules.FindByGuid(sourceRule.Guid).EqualAllValues(sourceRule));
            Source readSource = Globals.Sources.GetByGUID(source.Guid);
            Assert.Equal(@"C:\lists\ads.txt", readSource.Path);
            Assert.Equal(Source.StorageLocation.Imported, readSource.SourceStorageLocation);
            Assert.Equal(Source.Schedule.Occurence.Daily, readSource.SourceSchedule.ScheduleOccurence);
            Assert.True(Globals.Processes.Find(process.Guid).EqualCoreValues(process));
            Assert.False(Globals.Processes.Find(process.Guid).Enabled);

            // A rule left without processes is disabled; deleting a category deletes its rules,
            // deleting a source the rules of that source.
            Globals.Processes.DeleteProcess(Globals.Processes.Find(process.Guid));
            Globals.Init();
            Assert.Empty(Globals.Processes);
            Assert.Empty(Globals.Rules.FindByGuid(rule.Guid).Process_Guid_List);
            Assert.False(Globals.Rules.FindByGuid(rule.Guid).Enabled);

            Assert.True(Globals.Categories.RemoveCategory(category.Guid));
            Globals.Sources.RemoveSource(Globals.Sources.GetByGUID(source.Guid));
            Globals.Init();
            Assert.Single(Globals.Categories);
            Assert.Equal(3, Globals.Sources.Count);
            Assert.Empty(Globals.Rules);
        }

        [Fact]
        public void CategoryChangesByGuidTouchOnlyThatCategory()
        {
            InitDatabase();
            Globals.Rules.InsertUserRule(new Rule("ads.example.com/@", Globals.DefaultCategory, Globals.DefaultSource, RuleAction.BlockedHost));

            // An unknown GUID names no category: nothing is renamed or removed, a new one is listed.
            Guid unknown = Guid.NewGuid();
            Assert.False(Globals.Categories.EditCategory(unknown, "Renamed", ""));
            Assert.False(Globals.Categories.RemoveCategory(unknown));
            Assert.Equal(unknown, Globals.Categories.AddCategory(unknown, "Imported", "").Guid);
            Globals.Categories.RemoveCategories(new List<Category> { Globals.Categories.AddUserCategory("Ads", "") });
            Assert.Equal(new[] { Category.DefaultCategoryGUID, unknown }, Globals.Categories.Select(p => p.Guid));

            Globals.Init();
            Assert.Equal("", Globals.Categories.Single().Name);
            Assert.Single(Globals.Rules);
        }

        [Fact]
        public void SourceOwnerScheduleAndRefreshReachListAndDatabase()
        {
            InitDatabase();
            var source = new Source(Guid.NewGuid(), true, "List", "", "", Source.CreatorType.Manual, Source.Owner.INACTIVE);
            Assert.True(Globals.Sources.TryAddSource(source, false, false));
            using (var reader = new RuleDB_Reader())
                Assert.Equal(Source.Owner.INACTIVE, reader.GetSourcesFromDB().Single(p => p.Guid == source.Guid).SourceOwner);
            var refreshed = new Source(source.Guid, true, "Refreshed", "", "", Source.CreatorType.Manual, Source.Owner.INACTIVE);
            refreshed.SourceSchedule.ScheduleOccurence = Source.Schedule.Occurence.Daily;
            Assert.True(Globals.Sources.TryAddSource(refreshed, false, true));
            Assert.Equal("Refreshed", Globals.Sources.Single(p => p.Guid == source.Guid).Name);
            Guid unknown = Guid.NewGuid();
            Assert.Equal(unknown, Globals.Sources.AddSource(unknown, "New", "", "", Source.CreatorType.Manual).Guid);

            Globals.Init();
            Assert.Equal(Source.Schedule.Occurence.Daily, Globals.Sources.Single(p => p.Guid == source.Guid).SourceSchedule.ScheduleOccurence);
        }

        [Fact]
        public void ImportOfAnExportedRuleSet()
        {
            string folder = InitDatabase();
            var category = new Category("Trackers", "exported");
            var source = new Source(Source.CreatorType.Public) { Name = "Shared", Path = "shared-trackers" };
            var process = new Process(@"C:\Apps\mail.exe", "Mail", "Mail client", new Version(2, 0));
            var exported = new RuleSet();
            exported.Categories.Add(category);
            exported.Sources.Add(source);
            exported.Processes.Add(process);
            exported.Rules.Add(new Rule("tracker.example.com/@", category, source, RuleAction.BlockedHost));
            exported.Rules.Add(new Rule("cdn.example.com/@", category, source, RuleAction.AllowedHost));
            exported.Rules[0].Process_Guid_List.Add(process.Guid);
            string file = folder + "export.xml";
            using (FileStream stream = File.Open(file, FileMode.Create))
                new XmlSerializer(typeof(RuleSet)).Serialize(stream, exported);

            RulesExchange.ImportStatistics stats = new RulesExchange().ImportSourceFromFile(new Source { SourceStorageLocation = Source.StorageLocation.Imported, Path = file });
            Assert.Equal(new long[] { 1, 1, 1, 2 }, new[] { stats.SourcesAdded, stats.CategoriesAdded, stats.ProcessesAdded, stats.RulesAdded });
            Globals.Init();
            Rule tracker = Globals.Rules.FindByPattern("tracker.example.com/@");
            Assert.Equal("Trackers", tracker.Category.Name);
            Assert.Equal("Shared", tracker.Source.Name);
            Assert.Equal(new[] { process.Guid }, tracker.Process_Guid_List);

            stats = new RulesExchange().ImportSourceFromFile(new Source { SourceStorageLocation = Source.StorageLocation.Imported, Path = file });
            Assert.Equal(new long[] { 1, 0, 0, 0, 2, 0 }, new[] { stats.SourcesFound, stats.SourcesAdded, stats.CategoriesAdded, stats.ProcessesAdded, stats.RulesFound, stats.RulesAdded });
            Globals.Init();
            Assert.Equal(2, Globals.Rules.Count);
            Assert.Equal(2, Globals.Categories.Count);
        }

        [Fact]
        public void ImportAndReloadOfAPlainRulesFile()
        {
            string folder = InitDatabase();
            string file = folder + "blocklist.txt";
            File.WriteAllLines(file, new[] { "# ad servers", "ads.example.com", "", "tracker.example.net" });
            var source = new Source { SourceStorageLocation = Source.StorageLocation.Imported, Path = file };

            RulesExchange.ImportStatistics stats = new RulesExchange().ImportSourceFromFile(source);
            Assert.Equal(new long[] { 1, 1, 2 }, new[] { stats.SourcesAdded, stats.CategoriesAdded, stats.RulesAdded });
            Globals.Init();
            Assert.Equal(2, Globals.Rules.Count(p => p.Action == RuleAction.BlockedHost && p.Source.Path == file && p.Category.Name == "blocklist.txt"));

            stats = new RulesExchange().ImportExistingSource(Globals.Sources.GetByGUID(source.Guid), false);
            Assert.Equal(new long[] { 0, 0, 0 }, new[] { stats.CategoriesAdded, stats.RulesAdded, stats.RulesRemoved });

            File.WriteAllLines(file, new[] { "ads.example.com" });
            stats = new RulesExchange().ImportExistingSource(Globals.Sources.GetByGUID(source.Guid), false);
            Assert.Equal(1, stats.RulesRemoved);
            Globals.Init();
            Assert.Equal("ads.example.com/@", Globals.Rules.Single().Pattern);

            Assert.Throws<RulesExchange.SourceAlreadyExists_Exception>(() => new RulesExchange().ImportSourceFromFile(new Source { SourceStorageLocation = Source.StorageLocation.Imported, Path = file }));
        }
    }
}
