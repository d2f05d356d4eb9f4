using System.Linq;
using Xunit;
using ZenleNix.Client;
using ZenleNix.ControlCenter;
using ZenleNix.Core;

namespace ZenleNix.Tests
{
    /// <summary>
    /// The control center's rule and category filters over Globals, as the Rules and Categories
    /// screens apply them.
    /// </summary>
    public class ControlCenterFilterTests
    {
        [Fact]
        public void CategoryComboShowsAllUsedOrUnusedAndFiltersByName()
        {
            TestFolder.Use();
            var used = new Category("News", "");
            var unused = new Category("Games", "");
            Globals.Rules.Add(new Rule("news.example.com/@", used, new Source(), RuleAction.Block));

            // The combo's items All, Used, Unused, cast by index as Category_ShowCategoryType_SelectionChanged does.
            var categoryVMs = new[] { new Category_ViewModel(used), new Category_ViewModel(unused) };
            string[] Shown(int index, string filter) => categoryVMs.Where(p => p.FilterMatch((Category.UsageFilter)index, filter)).Select(p => p.DisplayName).ToArray();
            Assert.Equal(new[] { "News", "Games" }, Shown(0, ""));
            Assert.Equal(new[] { "News" }, Shown(1, ""));
            Assert.Equal(new[] { "Games" }, Shown(2, ""));
            Assert.Equal(new[] { "Games" }, Shown(0, "Gam"));
        }

        [Fact]
        public void RuleActionComboAndTextFilter()
        {
            TestFolder.Use();
            var category = new Category("c", "");
            var source = new Source();
            Globals.Rules.Add(new Rule("trained.example.com/@", category, source, RuleAction.Rule_Allowed));
            Globals.Rules.Add(new Rule("ads.example.com/@", category, source, RuleAction.BlockedHost));
            Globals.Rules.Add(new Rule("ask.example.org/@", category, source, RuleAction.Ask));

            // ShowRuleAction_SelectionChanged gives Default for All, then Allow, Ask, Block; RuleList_ViewModel matches the text.
            string[] Shown(RuleAction action, string filter) => Globals.Rules.GetRulesByFilter(action).Select(p => new Rule_ViewModel(p)).Where(p => p.FilterMatch(filter)).Select(p => p.Pattern).OrderBy(p => p).ToArray();
            Assert.Equal(new[] { "ads.example.com/@", "ask.example.org/@", "trained.example.com/@" }, Shown(RuleAction.Default, ""));
            Assert.Equal(new[] { "trained.example.com/@" }, Shown(RuleAction.Allow, ""));
            Assert.Equal(new[] { "ads.example.com/@" }, Shown(RuleAction.Block, ""));
            Assert.Equal(new[] { "ask.example.org/@" }, Shown(RuleAction.Ask, "EXAMPLE.ORG"));
            Assert.Empty(Shown(RuleAction.Block, "trained"));
        }
    }
}
