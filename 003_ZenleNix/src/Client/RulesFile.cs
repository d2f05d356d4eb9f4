using System;
using System.IO;
using ZenleNix.Core;

namespace ZenleNix.Client
{
	/// <summary>
	/// A plain rules file, local or at a URL: one host pattern a line, each a block rule of the
	/// source. Empty lines and lines starting with '#' are skipped. The rules go into a category
	/// named after the source (its name, else the file name); a category of that name and comment
	/// that already exists is taken again, so reloading the file adds no second one.
	/// A line without a path becomes the pattern of the whole host, host + "/@"
	/// (DomainPath.CreatePattern); a line with a path keeps its own pattern.
	/// </summary>
	public class RulesFile
	{
		public RuleSet Load(Source source)
		{
			string text = File.Exists(source.Path) ? File.ReadAllText(source.Path) : WebHelper.GETfromURI(source.Path);

			string name = string.IsNullOrEmpty(source.Name) ? Path.GetFileName(source.Path) : source.Name;
			Category category = Globals.Categories.FindCategoryWithSameNameAndComment(name, source.Comment) ?? new Category(name, source.Comment);

			var ruleSet = new RuleSet();
			ruleSet.Sources.Add(source);
			ruleSet.Categories.Add(category);
			foreach (string line in text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string pattern = line.Trim();
				if (pattern.Length > 0 && !pattern.StartsWith("#"))
					ruleSet.Rules.Add(new Rule(pattern.Contains("/") ? pattern : DomainPath.CreatePattern(pattern, false), category, source, RuleAction.BlockedHost));
			}
			return ruleSet;
		}
	}
}
