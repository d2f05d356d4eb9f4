/*
 * Holds the rule set in memory as a List<Rule>, filled from the rule database by Init, which must
 * run before the lists are queried. The user-rule methods (InsertUserRules, TryAddUserRule(s),
 * DeleteUserRules, UpdateUserRule) write through a RuleDB_Writer first and then change the list,
 * so memory follows the database. Query methods filter by action, category, source, pattern or
 * Guid and return either new lists or the first match in list order. The host checks each depend
 * on a Config.Settings switch, then scan the enabled rules of one action whose category and source
 * are also enabled, and report the Guid of the first rule that matches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZenleNix.Core;
using ZenleNix.Client;
using ZenleNix.Client.SQL;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.RegularExpressions;

namespace ZenleNix
{
  public class RuleList : List<Rule>
  {
    public void Init()
    {
      try
      {
        Log.Info("Connecting to database for reading rules...");
        using (var reader = new RuleDB_Reader())
        {
          List<Rule> dbData = reader.GetRulesFromDB();

          // Orders rules with null patterns first, then shorter patterns before longer ones, with
          // ties broken by string CompareTo. For example, "a.com" (5) comes before "ab.com" (6).
          // Because the lookups return the first match, this order decides which rule wins. Rules
          // appended later by AddRange are not re-sorted.
          dbData.Sort(delegate (Rule x, Rule y)
          {
            if (x.Pattern == null && y.Pattern == null) return 0;
            else if (x.Pattern == null) return -1;
            else if (y.Pattern == null) return 1;
            else if (x.Pattern.Length < y.Pattern.Length) return -1;
            else if (x.Pattern.Length > y.Pattern.Length) return 1;
            else return x.Pattern.CompareTo(y.Pattern);
          });

          // Clearing only after the read succeeds means a failing GetRulesFromDB leaves the
          // previous contents in place.
          this.Clear();
          this.AddRange(dbData);
        }
      }
      catch (Exception ex)
      {
        Log.Error(ex, "Error while reading rules");
        // Rethrows after logging, so callers still see the failure.
        throw;
      }
    }

    public List<Rule> GetRules()
    {
      // Returns the list itself, not a copy, so changes made by the caller alter the rule set.
      return this;
    }

    public new bool Contains(Rule rule)
    {
      // Hides List.Contains so membership uses EqualAllValues rather than reference or Equals; calls
      // through a List<Rule> reference bypass this.
      return Find(p => p.EqualAllValues(rule)) != null;
    }

    public new void Add(Rule rule)
    {
      // Silently skips duplicates by EqualAllValues; calls through a List<Rule> reference reach base.Add
      // and skip this check.
      if (!Contains(rule))
      {
        base.Add(rule);
      }
    }

    public void InsertUserRule(Rule rule)
    {
      // Only this single-rule path stamps the rule; InsertUserRules leaves timestamps as given.
      rule.SetLastModified();
      var rules = new List<Rule>();
      rules.Add(rule);
      this.InsertUserRules(rules);
    }

    public void InsertUserRules(List<Rule> rules)
    {
      // Insert to db and append to list
      if (rules.Count > 0)
      {
        using (var writer = new RuleDB_Writer())
        {
          writer.InsertRules(rules, false);
        }

        // AddRange bypasses the hiding Add, so there is no duplicate check here and the rules go
        // to the end, unsorted.
        this.AddRange(rules);
      }
    }



    public long CountByRuleType(RuleAction ruleType)
    {
      return this.Count(p => p.Action == ruleType);
    }

    public long CountByCategory(Guid categoryGUID)
    {
      return this.Count(p => p.Category.Guid == categoryGUID);
    }

    public long CountBySource(Guid sourceGUID)
    {
      return this.Count(p => p.Source.Guid == sourceGUID);
    }

    public Rule FindByPattern(string pattern)
    {
      return Find(p => p.Pattern == pattern);
    }

    public Rule FindByGuid(Guid guid)
    {
      return Find(p => p.Guid == guid);
    }

    /// <summary>
    /// A non-empty SourceGUID takes precedence and ignores Action and CategoryGUID. Otherwise
    /// RuleAction.None means any action, and the category filter applies only if given. For
    /// example, BlockedHost with category X and no source gives the blocked rules in X. The
    /// defaults equal Guid.Empty, and the result is always a new list.
    /// </summary>
    public List<Rule> GetRulesByFilter(RuleAction Action, Guid CategoryGUID = new Guid(), Guid SourceGUID = new Guid())
    {
      var rules = new List<Rule>();


      if (SourceGUID != Guid.Empty)
      {
        return GetRules().Where(p => p.Source.Guid == SourceGUID).ToList();
      }
      else
      {
        rules = GetRules();

        if (Action != RuleAction.None) rules = GetRulesByAction(Action);

        if (CategoryGUID != Guid.Empty)
          return rules.Where(p => p.Category.Guid == CategoryGUID).ToList();
        else
          return rules.ToList();
      }
    }

    public List<Rule> GetRulesByAction(RuleAction Action)
    {
      return this.Where(p => p.Action == Action).ToList();
    }

    public List<Rule> GetRulesByCategory(Guid categoryGUID)
    {
      return this.Where(p => p.Category.Guid == categoryGUID).ToList();
    }

    public List<Rule> GetRulesBySource(Guid sourceGUID)
    {
      return this.Where(p => p.Source.Guid == sourceGUID).ToList();
    }

    /// <summary>
    /// Carries the lookup inputs into IsHostContained and brings back its outputs in
    /// RuleGuidApplied and Result.
    /// </summary>
    private class HostContainedParameters
    {
      public Guid RequestingProcessGuid { get; set; }
      public string Host { get; set; }
      public string Path { get; set; }
      public RuleAction RuleType { get; set; }
      public bool DotPrefixAdded { get; set; }

      public Guid RuleGuidApplied { get; set; }
      public bool Result { get; set; }

      public HostContainedParameters(Guid requestingProcessGuid, string host, string path, RuleAction ruleType, bool dotPrefixAdded = false)
      {
        this.RequestingProcessGuid = requestingProcessGuid;
        this.Host = host;
        this.Path = path;
        this.RuleType = ruleType;
        this.DotPrefixAdded = dotPrefixAdded;

        this.RuleGuidApplied = Guid.Empty;
        this.Result = false;
      }

      /// <summary>
      /// Compares only the input values, not RuleGuidApplied or Result.
      /// </summary>
      public bool Equals(HostContainedParameters obj)
      {
        if (obj == null)
        {
          return false;
        }

        return this.RequestingProcessGuid == obj.RequestingProcessGuid &&
          this.Host == obj.Host &&
          this.Path == obj.Path &&
          this.RuleType == obj.RuleType &&
          this.DotPrefixAdded == obj.DotPrefixAdded;
      }
    }

    public bool IsDownloadOfExecutableBlocked(string URI)
    {
      if (Config.Settings.BlockDownloadOfExecutableFiles)
      {
        URI = URI.ToLower();
        string re = @"^[-_a-z0-9\.\/]+\.exe([^-_a-z0-9\.\/]+.*)?$";
        Regex regex = new Regex(re, RegexOptions.Compiled);
        Match match = regex.Match(URI);
        if (match.Success)
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// ResponsibleRuleGuid is set on every path; it is Guid.Empty when the switch is off or no rule
    /// matches. The blocked and filtered checks follow the same pattern.
    /// </summary>
    public bool IsHostAllowed(Guid RequestingProcessGuid, string Host, string Path, out Guid ResponsibleRuleGuid)
    {
      if (Config.Settings.EnableAllowedHosts)
      {
        var param = new HostContainedParameters(RequestingProcessGuid, Host, Path, RuleAction.AllowedHost);
        if (this.IsHostContained(param))
        {
          ResponsibleRuleGuid = param.RuleGuidApplied;
          return true;
        }
      }

      ResponsibleRuleGuid = Guid.Empty;
      return false;
    }

    public bool IsHostBlocked(Guid RequestingProcessGuid, string Host, string Path, out Guid ResponsibleRuleGuid)
    {
      if (Config.Settings.EnableBlockedHosts)
      {
        var param = new HostContainedParameters(RequestingProcessGuid, Host, Path, RuleAction.BlockedHost);
        if (this.IsHostContained(param))
        {
          ResponsibleRuleGuid = param.RuleGuidApplied;
          return true;
        }
      }

      ResponsibleRuleGuid = Guid.Empty;
      return false;
    }

    public bool IsHostFiltered(Guid RequestingProcessGuid, string Host, string Path, out Guid ResponsibleRuleGuid)
    {
      if (Config.Settings.EnableFilteredHostsAndURIs)
      {
        var param = new HostContainedParameters(RequestingProcessGuid, Host, Path, RuleAction.FilteredHost);
        if (this.IsHostContained(param))
        {
          ResponsibleRuleGuid = param.RuleGuidApplied;
          return true;
        }
      }

      ResponsibleRuleGuid = Guid.Empty;
      return false;
    }

    /// <summary>
    /// Checks every rule regardless of its Enabled flag, action, or category and source state.
    /// </summary>
    public bool RuleExistsEnabledOrDisabled(Guid RequestingProcessGuid, string Host, string Path)
    {
      foreach (Rule rule in this)
      {
        if (rule.MatchPatternWithProcess(RequestingProcessGuid, Host, Path)) return true;
      }
      return false;
    }

    /// <summary>
    /// Matches without a process and returns the first rule in list order.
    /// </summary>
    public Rule FindExistingRule(string Host, string Path)
    {
      foreach (Rule rule in this)
      {
        if (rule.MatchPattern(Host, Path)) return rule;
      }
      return null;
    }

    /// <summary>
    /// Requires both the exact pattern string and the same IsRegEx flag.
    /// </summary>
    public Rule FindExistingRule(string Pattern, bool IsRegEx)
    {
      foreach (Rule rule in this)
      {
        if (rule.Pattern == Pattern && rule.IsRegEx == IsRegEx) return rule;
      }
      return null;
    }

    private bool IsHostContained(HostContainedParameters param)
    {
      // Resets the outputs so a reused parameter object cannot carry over an earlier hit.
      param.RuleGuidApplied = Guid.Empty;
      param.Result = false;

      // Rule, category and source must all be enabled and the action must match; the loop stops at
      // the first match, so list order picks the reported Guid.
      foreach (Rule rule in this.Where(p => p.Enabled == true && p.Action == param.RuleType && p.Category.Enabled == true && p.Source.Enabled == true))
      {
        if (rule.MatchPatternWithProcess(param.RequestingProcessGuid, param.Host, param.Path))
        {
          param.RuleGuidApplied = rule.Guid;
          param.Result = true;
          break;
        }
      }

      return param.Result;
    }

    public bool TryAddUserRule(Rule newRule, bool checkValidityOnly)
    {
      if (newRule == null) throw new Exception("Rule must not be null");

      // Duplicates are judged by EqualCoreValues, which may differ from the EqualAllValues used by Add.
      Rule r = Find(p => p.EqualCoreValues(newRule));
      if (r != null)
      {
        return false;
      }

      // When checkValidityOnly is true, it only reports whether the rule would be accepted and
      // touches neither the database nor the list.
      if (!checkValidityOnly)
      {
        using (var writer = new RuleDB_Writer())
        {
          writer.InsertRule(newRule);
        }

        // Goes through the hiding Add, so an EqualAllValues duplicate is written to the database but not
        // added to the list.
        this.Add(newRule);
      }

      return true;
    }

    /// <summary>
    /// Tries to insert one or multiple rules into the ruleset.
    /// Rules the ruleset already contains are skipped. If checkValidityOnly is false the remaining rules are added.
    /// </summary>
    /// <param name="newRuleList">List of Rule</param>
    /// <param name="checkValidityOnly">bool</param>
    /// <returns>Number of rules not yet contained in the ruleset</returns>
    public int TryAddUserRules(List<Rule> newRuleList, bool checkValidityOnly)
    {
      if (newRuleList == null) throw new Exception("List of rules must not be null");

      var newRules = new List<Rule>();

      foreach (Rule newRule in newRuleList)
      {
        // Each entry is checked only against rules already in the list, not against other entries
        // of newRuleList. For example, two core-equal new rules count as 2 and are both inserted.
        Rule r = Find(p => p.EqualCoreValues(newRule));
        if (r == null)
        {
          newRules.Add(newRule);
        }
      }

      if (!checkValidityOnly)
      {
        using (var writer = new RuleDB_Writer())
        {
          writer.InsertRules(newRules, false);
        }
        // AddRange skips the EqualAllValues check of the hiding Add.
        this.AddRange(newRules);
      }

      return newRules.Count;
    }

    public void DeleteUserRule(Rule rule)
    {
      List<Rule> ruleList = new List<Rule>();
      ruleList.Add(rule);

      DeleteUserRules(ruleList);
    }

    public void DeleteUserRules(List<Rule> rules)
    {
      using (var writer = new RuleDB_Writer())
      {
        int result = writer.DeleteRules(rules);

        // The database delete has already run before the list removals start.
        foreach (Rule rule in rules)
        {
          // Remove uses List equality, not EqualAllValues, and an exception here leaves earlier rules
          // already removed.
          if (!this.Remove(rule))
          {
            throw new Exception("Error while removing rule");
          }
        }
      }
    }

    public void UpdateUserRule(Rule rule)
    {
      using (var writer = new RuleDB_Writer())
      {
        writer.UpdateRule(rule);
      }
      // An edited clone (the rule dialog's) takes the place of the listed rule with its Guid; a
      // listed rule passed itself leaves the list untouched for the service's readers.
      int index = FindIndex(p => p.Guid == rule.Guid);
      if (index >= 0 && this[index] != rule)
        this[index] = rule;
    }

    /// <summary>
    /// Deletes the rule database file once the service is stopped; its next start creates a new
    /// one with the default category and the built-in sources. Readers and writers here are
    /// disposed after each use; commands they left undisposed are finalized first, which closes
    /// the file.
    /// </summary>
    public bool DeleteDB()
    {
      try
      {
        GC.Collect();
        GC.WaitForPendingFinalizers();
        // The file path is the plain concatenation of RuleDB_Base.Path and RuleDB_Base.Filename.
        File.Delete(RuleDB_Base.Path + RuleDB_Base.Filename);
      }
      catch (Exception ex)
      {
        Log.Error(ex, "Error while deleting the rule database");
        // Reports failure as false instead of throwing, unlike Init.
        return false;
      }
      return true;
    }

  }
}
