/*
 * Bundles the rule, source, category and process lists into one serializable object;
 * SetSourceOnAllRules makes every rule share a single Source instance.
 */
using ZenleNix.Client;
using ZenleNix.Core;
using System;

namespace ZenleNix
{
  [Serializable]
  public class RuleSet
  {
    public RuleList Rules = new RuleList();
    public SourceList Sources = new SourceList();
    public CategoryList Categories = new CategoryList();
    public ProcessList Processes = new ProcessList();

    public void SetSourceOnAllRules(Source source)
    {
      foreach (Rule rule in this.Rules)
      {
        rule.Source = source;
      }
    }
  }
}
