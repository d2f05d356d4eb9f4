using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Xunit;
using ZenleNix.Client;
using ZenleNix.Client.SQL;
using ZenleNix.ControlCenter;
using ZenleNix.Core;

namespace ZenleNix.Tests
{
    /// <summary>
    /// A source added in the wizard brings its rules, and rules and sources edited through the
    /// dialogs' clones stay in step with the lists and the database.
    /// </summary>
    public class RuleAndSourceEditTests
    {
        [Fact]
        public void PlainListAddedInTheWizardBlocksItsHostsWithoutReload()
        {
            string folder = RuleDatabaseTests.InitDatabase();
            string file = folder + "ads.txt";
            File.WriteAllLines(file, new[] { "ads.example.com", "cdn.example.net/banners/*" });
            var source = new Source(Source.CreatorType.Private_User) { Name = "Ad list", Path = file, SourceStorageLocation = Source.StorageLocation.ExternalFile };

            // AddSourceWizard.OK_Click, then ProcessAddSourceWizardResult.
            var re = new RulesExchange();
            re.CheckSource(source);
            re.OverrideNameAndCommentOfCategories(source.Name, source.Comment);
            re.ImportSource(source, true);
            Globals.Sources.InsertUserSource(source);

            Globals.Init();
            Guid ruleGuid;
            Assert.Equal(4, Globals.Sources.Count);
            Assert.True(Globals.Rules.IsHostBlocked(Guid.Empty, "ads.example.com", "/", out ruleGuid));
            Assert.Equal("Ad list", Globals.Rules.FindByGuid(ruleGuid).Category.Name);
            Assert.True(Globals.Rules.IsHostBlocked(Guid.Empty, "ads.example.com", "/a/b", out ruleGuid));
            Assert.False(Globals.Rules.IsHostBlocked(Guid.Empty, "www.ads.example.com", "/", out ruleGuid));
            Assert.False(Globals.Rules.IsHostBlocked(Guid.Empty, "example.com", "/", out ruleGuid));
            Assert.True(Globals.Rules.IsHostBlocked(Guid.Empty, "cdn.example.net", "/banners/top.gif", out ruleGuid));
            Assert.False(Globals.Rules.IsHostBlocked(Guid.Empty, "cdn.example.net", "/news", out ruleGuid));

            // A list that cannot be read is refused before anything is added.
            var missing = new Source { Path = folder + "missing.txt", SourceStorageLocation = Source.StorageLocation.ExternalFile };
            Assert.ThrowsAny<Exception>(() => new RulesExchange().CheckSource(missing));
            Assert.Equal(4, Globals.Sources.Count);
        }

        [Fact]
        public void RuleSetNamingANewProgramAddedInTheWizardBringsTheProgram()
        {
            string folder = RuleDatabaseTests.InitDatabase();
            var process = new Process(@"C:\Apps\mail.exe", "Mail", "Mail client", new Version(2, 0));
            var category = new Category("Mail", "exported");
            var ruleSet = new RuleSet();
            ruleSet.Categories.Add(category);
            ruleSet.Processes.Add(process);
            ruleSet.Rules.Add(new Rule("tracker.example.com/@", category, null, RuleAction.BlockedHost));
            ruleSet.Rules[0].Process_Guid_List.Add(process.Guid);
            string file = folder + "mail.xml";
            using (FileStream stream = File.Open(file, FileMode.Create))
                new XmlSerializer(typeof(RuleSet)).Serialize(stream, ruleSet);
            var source = new Source(Source.CreatorType.Private_User) { Name = "Mail rules", Path = file, SourceStorageLocation = Source.StorageLocation.ExternalFile };

            var re = new RulesExchange();
            Assert.Equal(1, re.CheckSource(source).ProcessesAdded);
            Assert.Empty(Globals.Processes);
            re.ImportSource(source, true);
            Globals.Sources.InsertUserSource(source);

            Globals.Init();
            Assert.Equal(@"C:\Apps\mail.exe", Globals.Processes.Find(process.Guid).Path);
            Assert.Equal(new[] { process.Guid }, Globals.Rules.FindByPattern("tracker.example.com/@").Process_Guid_List);
        }

        [Fact]
        public void RuleEditedInTheDialogCloneIsListedAndRemoved()
        {
            RuleDatabaseTests.InitDatabase();
            var rule = new Rule("old.example.com/@", Globals.DefaultCategory, Globals.DefaultSource, RuleAction.BlockedHost);
            Globals.Rules.InsertUserRule(rule);

            // RuleDialog(Edit) works on a clone; its process tick leaves the listed rule as it was.
            var edited = (Rule_ViewModel)new Rule_ViewModel(rule).Clone();
            edited.Pattern = "new.example.com/@";
            Guid process = Guid.NewGuid();
            edited.Rule.Process_Guid_List.Add(process);
            Assert.Empty(rule.Process_Guid_List);
            // The process dialog's rows copy their rule too.
            Assert.NotSame(rule, new ProcessRule_ViewModel(rule, new Process()).DeepCopy().Rule);

            // OK: ProcessRuleDialogResult writes the clone; the grid's row then holds it.
            Globals.Rules.UpdateUserRule(edited.Rule);
            Assert.Same(edited.Rule, Globals.Rules.Single());
            var stored = new RuleList();
            stored.Init();
            Assert.Equal("new.example.com/@", stored.Single().Pattern);
            Assert.Equal(new[] { process }, stored.Single().Process_Guid_List);

            Globals.Rules.DeleteUserRule(edited.Rule);
            Assert.Empty(Globals.Rules);
        }

        [Fact]
        public void SourceEditedInTheWizardCloneIsListedAndInItsRules()
        {
            RuleDatabaseTests.InitDatabase();
            var source = new Source(Guid.NewGuid(), true, "Local", "", "", Source.CreatorType.Private_User, Source.Owner.Global);
            Globals.Sources.TryAddSource(source, false, false);
            Globals.Rules.InsertUserRule(new Rule("a.example.com/@", Globals.DefaultCategory, source, RuleAction.BlockedHost));

            // AddSourceWizard works on a clone; its schedule combo leaves the listed source as it was.
            var edited = (Source_ViewModel)new Source_ViewModel(source).Clone();
            edited.Source.Name = "Renamed";
            edited.SourceScheduleOccurence = Source.Schedule.Occurence.Daily;
            Assert.Equal(Source.Schedule.Occurence.Manual, source.SourceSchedule.ScheduleOccurence);

            Globals.Sources.UpdateUserSource(edited.Source);
            Assert.Same(edited.Source, Globals.Sources.GetByGUID(source.Guid));
            Assert.Same(edited.Source, Globals.Rules.Single().Source);
            using (var reader = new RuleDB_Reader())
                Assert.Equal("Renamed", reader.GetSourcesFromDB().Single(p => p.Guid == source.Guid).Name);
        }
    }
}
