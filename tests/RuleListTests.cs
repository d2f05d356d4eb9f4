using System;
using Xunit;
using ZenleNix.Client;
using ZenleNix.Core;

namespace ZenleNix.Tests
{
    public class RuleListTests
    {
        [Fact]
        public void HostChecksLeaveOutDisabledRulesCategoriesAndSources()
        {
            TestFolder.Use();
            var category = new Category("c", "");
            var source = new Source();
            var rules = new RuleList();
            rules.Add(new Rule("allowed.example.com/@", category, source, RuleAction.AllowedHost));
            rules.Add(new Rule("@.blocked.example.com/@", category, source, RuleAction.BlockedHost));
            rules.Add(new Rule("filtered.example.com/ads/@", category, source, RuleAction.FilteredHost));
            rules.Add(new Rule("trained.example.com/@", category, source, RuleAction.Rule_Allowed));
            Rule blockRule = rules[1];
            Guid ruleGuid;

            Assert.True(rules.IsHostAllowed(Guid.Empty, "allowed.example.com", "/", out ruleGuid));
            Assert.Equal(rules[0].Guid, ruleGuid);
            Assert.True(rules.IsHostAllowed(Guid.Empty, "trained.example.com", "/", out ruleGuid));
            Assert.False(rules.IsHostBlocked(Guid.Empty, "allowed.example.com", "/", out ruleGuid));
            Assert.Equal(Guid.Empty, ruleGuid);
            Assert.True(rules.IsHostBlocked(Guid.Empty, "www.blocked.example.com", "/x", out ruleGuid));
            Assert.Equal(blockRule.Guid, ruleGuid);
            Assert.True(rules.IsHostFiltered(Guid.Empty, "filtered.example.com", "/ads/banner.gif", out ruleGuid));
            Assert.False(rules.IsHostFiltered(Guid.Empty, "filtered.example.com", "/news", out ruleGuid));

            blockRule.Enabled = false;
            Assert.False(rules.IsHostBlocked(Guid.Empty, "www.blocked.example.com", "/", out ruleGuid));
            blockRule.Enabled = true;
            category.Enabled = false;
            Assert.False(rules.IsHostBlocked(Guid.Empty, "www.blocked.example.com", "/", out ruleGuid));
            category.Enabled = true;
            source.Enabled = false;
            Assert.False(rules.IsHostAllowed(Guid.Empty, "allowed.example.com", "/", out ruleGuid));
            source.Enabled = true;
            Config.Settings.EnableBlockedHosts = false;
            Assert.False(rules.IsHostBlocked(Guid.Empty, "www.blocked.example.com", "/", out ruleGuid));
        }
    }
}
