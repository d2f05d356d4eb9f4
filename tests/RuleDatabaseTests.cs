using System.Linq;
using Xunit;
using ZenleNix.Client;
using ZenleNix.Client.SQL;
using ZenleNix.Core;

namespace ZenleNix.Tests
{
    public class RuleDatabaseTests
    {
        private static void InitDatabase()
        {
            TestFolder.Use();
            using (var writer = new RuleDB_Writer())
            {
                writer.Init();
            }
            Globals.Init();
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
    }
}
