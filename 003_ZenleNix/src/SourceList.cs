using System;
using System.Collections.Generic;
using ZenleNix.Client;
using ZenleNix.Client.SQL;
using ZenleNix.Core;

namespace ZenleNix
{
	public class SourceList : List<Source>
	{
		/// <summary>
		/// Tries to add a source to the existing sources depending on the parameters.
		/// </summary>
		/// <param name="newSource">Source to add</param>
		/// <param name="checkValidityOnly">If true the new source will not be added, only checked for existance.</param>
		/// <param name="refreshExistingSource">If true: an existing source will be replaced by the new one.</param>
		/// <returns>Returns true if the source did not exist or may be refreshed.</returns>
		public bool TryAddSource(Source newSource, bool checkValidityOnly, bool refreshExistingSource) // does only check if same GUID exists
		{
			Source found = this.Find(p => p.Guid == newSource.Guid);
			if (found != null)
			{
				if (!refreshExistingSource) return false;

				if (!checkValidityOnly)
				{
					using (RuleDB_Writer rw = new RuleDB_Writer())
					{
						rw.UpdateSource(newSource);
					}
					// A clone of the new source takes the list entry's place after the update.
					this[IndexOf(found)] = (Source)newSource.Clone();
				}
			}
			else
			{
				if (!checkValidityOnly)
				{
					using (RuleDB_Writer rw = new RuleDB_Writer())
					{
						rw.InsertSource(newSource);
					}
					// Added to the list only after the database insert, so a failed insert leaves
					// the list unchanged.
					this.Add(newSource);
				}
			}
			return true;
		}

		public void InsertUserSource(Source source)
		{
			if (source == null) throw new Exception("Source must not be null");

			source.SetLastModified();
			using (RuleDB_Writer rw = new RuleDB_Writer())
			{
				rw.InsertSource(source);
			}
		}

		public void UpdateUserSource(Source source)
		{
			if (source == null) throw new Exception("Source must not be null");

			source.SetLastModified();
			using (RuleDB_Writer rw = new RuleDB_Writer())
			{
				rw.UpdateSource(source);
			}
			// An edited clone (the source wizard's) takes the place of the listed source, also in
			// its rules.
			int index = FindIndex(p => p.Guid == source.Guid);
			if (index >= 0)
				this[index] = source;
			foreach (Rule rule in AssociatedRules(source.Guid))
				rule.Source = source;
		}

		public void RemoveSource(Source source)
		{
			if (source == null) throw new Exception("Source must not be null");

			var sourceList = new List<Source>();
			sourceList.Add(source);
			RemoveSources(sourceList);
		}

		/// <summary>
		/// Rules of every listed source are deleted, but read-only sources themselves stay in the
		/// database and the list.
		/// </summary>
		public void RemoveSources(List<Source> sourceList)
		{
			if (sourceList == null) throw new Exception("List of sources must not be null");

			var associatedRules = new List<Rule>();
			var deletableSources = new List<Source>();
			foreach (var source in sourceList)
			{
				associatedRules.AddRange(Globals.Sources.AssociatedRules(source.Guid));
				if (!source.IsReadOnly)
					deletableSources.Add(source);
			}

			Globals.Rules.DeleteUserRules(associatedRules);

			using (RuleDB_Writer rw = new RuleDB_Writer())
			{
				rw.DeleteSources(deletableSources);
			}

			foreach (Source source in deletableSources)
				this.Remove(source);
		}

		/// <summary>
		/// Returns the existing source for the GUID if there is one; an unknown GUID adds a new
		/// source to the list.
		/// </summary>
		public Source AddSource(Guid GUID, string Name, string SourcePath, string Comment, Source.CreatorType Type)
		{
			Source source = this.Find(p => p.Guid == GUID);

			if (source == null)
			{
				source = new Source(GUID, false, Name, SourcePath, Comment, Type, Source.Owner.INACTIVE);
				Add(source);
			}
			return source;
		}

		/// <summary>
		/// On a database error the list keeps its previous content and the error is only logged.
		/// </summary>
		public void Init()
		{
			try
			{
				Log.Info("Connecting to database for reading sources...");
				using (RuleDB_Reader rr = new RuleDB_Reader())
				{
					var sources = rr.GetSourcesFromDB();

					this.Clear();
					this.AddRange(sources);
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error during Init of SourceList");
			}
		}

		public Source GetDefault()
		{
			return this.Find(p => p.IsDefault);
		}

		public Source GetByGUID(Guid GUID)
		{
			Source source = this.Find(p => p.Guid == GUID);

			// Unknown GUIDs resolve to the default source, so callers get null only when no
			// default exists either.
			return source != null ? source : GetDefault();
		}

		public bool IsEnabled(Guid GUID)
		{
			var source = GetByGUID(GUID);
			return (source != null && source.Enabled);
		}

		public long AssociatedRulesCount(Guid GUID)
		{
			return Globals.Rules.CountBySource(GUID);
		}

		public List<Rule> AssociatedRules(Guid GUID)
		{
			return Globals.Rules.GetRulesBySource(GUID);
		}
	}
}
