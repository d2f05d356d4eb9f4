using System;
using System.Collections.Generic;
using ZenleNix.Core;
using Xunit;

namespace ZenleNix.Tests
{
    public class CoreRuleTests
    {
        private static Rule Make(string pattern, bool regex = false)
        {
            var rule = new Rule(pattern, new Category(), new Source(), RuleAction.Blocked);
            rule.IsRegEx = regex;
            return rule;
        }

        [Fact]
        public void WildcardPatternsMatchHostsAndPaths()
        {
            var host = Make("ads.example.com/@");
            Assert.True(host.MatchPattern("ads.example.com", "/banner.gif"));
            Assert.True(host.MatchPattern("ads.example.com"));
            Assert.False(host.MatchPattern("www.example.com", "/"));

            var domain = Make("@.example.com/@");
            Assert.True(domain.MatchPattern("example.com", "/"));
            Assert.True(domain.MatchPattern("a.b.example.com", "/x"));
            Assert.False(domain.MatchPattern("badexample.com", "/"));

            var wild = Make("t?st.*.org");
            Assert.True(wild.MatchPattern("test.any.org"));
            Assert.False(wild.MatchPattern("teest.any.org"));
        }

        [Fact]
        public void RegexRulesMatchAndInvalidPatternsMakeTheRuleInvalid()
        {
            var regex = Make(@"^(www\.)?tracker\d+\.net", true);
            Assert.True(regex.IsRuleValid);
            Assert.True(regex.MatchPattern("tracker42.net", "/p"));
            Assert.False(regex.MatchPattern("tracker.net", "/p"));

            Assert.False(Make("(unclosed", true).IsRuleValid);
            Assert.False(Make("with space").IsRuleValid);
            Assert.False(new Rule("ok.com", new Category(), new Source(), RuleAction.None).IsRuleValid);
        }

        [Fact]
        public void ProcessLimitedAndDisabledRules()
        {
            var rule = Make("example.com/@");
            Guid browser = Guid.NewGuid(), other = Guid.NewGuid();
            Assert.True(rule.MatchPatternWithProcess(other, "example.com", "/"));

            rule.Process_Guid_List.Add(browser);
            Assert.True(rule.MatchPatternWithProcess(browser, "example.com", "/"));
            Assert.False(rule.MatchPatternWithProcess(other, "example.com", "/"));

            rule.Enabled = false;
            Assert.False(rule.MatchPatternWithProcess(browser, "example.com", "/"));
        }

        [Fact]
        public void ExportLinesAndHeadersLineUp()
        {
            var rule = Make("my host");
            rule.Comment = "a comment";
            string[] header = Rule.Export_GetHeader().Split(';');
            string line = rule.Export_ConvertToLine();
            Assert.Equal(8, header.Length);
            Assert.StartsWith(RuleAction.Blocked + ";\"my host\";False;", line);
            Assert.Contains(";\"a comment\";True;", line);
            Assert.False(line.EndsWith(";"));

            var process = new Process("/apps/browser.exe", "Browser", "Web", new Version(1, 2));
            process.Enabled = true;
            Assert.Equal(Process.Export_GetHeader().Split(';').Length, 7);
            Assert.StartsWith("browser.exe;/apps/browser.exe;Browser;Web;True;1.2;", process.Export_ConvertToLine());
            Assert.StartsWith("tool.exe;/apps/tool.exe;Tool;Cli;;2.0;", new Process("/apps/tool.exe", "Tool", "Cli", new Version(2, 0)).Export_ConvertToLine());
        }

        [Fact]
        public void CategoriesWithTheSameGuidAreOneKey()
        {
            var category = new Category("News", "");
            var copy = new Category(category.Guid, "News");
            Assert.Equal(category, copy);
            Assert.Single(new HashSet<Category> { category, copy });
        }
    }
}
