/*
 * Loads a rule set from a source, keeps it in the Import field, and merges its sources,
 * categories, processes and rules into the global lists, counting the outcome in ImportStatistics.
 * Each public entry point fills an ImportParameters and calls _ImportSource. _ImportSource rejects
 * a path that is already registered, picks a loader by storage location and file extension, then
 * calls _MergeWithExistingDB. Import persists between calls, so a check run can parse a source and
 * a later call with useExistingImport true can merge that same set without reading it again.
 * OverrideNameAndCommentOfCategories edits the held set between those calls.
 * MergeWebRulesWithExistingDB also deletes external sources and categories that are missing from
 * the import.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using System.Xml;
using System.Xml.Serialization;
using ZenleNix;
using ZenleNix.Client.SQL;
using ZenleNix.Core;

namespace ZenleNix.Client
{
	public class RulesExchange
	{

		#region Exceptions

		public class SourceAlreadyExists_Exception : Exception { }

		public class SourceMustNotBeNull_Exception : Exception { }

		public class UnsupportedStorageLocation_Exception : Exception { }

		#endregion

		#region Class for import statistics

		/// <summary>
		/// Success starts true and is never assigned in this class; the Found and Added counters
		/// are filled by _MergeWithExistingDB, the Removed counters by the delete steps.
		/// </summary>
		public class ImportStatistics
		{
			public bool Success = true;
			public long SourcesFound = 0;
			public long SourcesAdded = 0;
			public long SourcesRemoved = 0;
			public long CategoriesFound = 0;
			public long CategoriesAdded = 0;
			public long CategoriesRemoved = 0;
			public long ProcessesFound = 0;
			public long ProcessesAdded = 0;
			public long ProcessesRemoved = 0;
			public long RulesFound = 0;
			public long RulesAdded = 0;
			public long RulesRemoved = 0;
		}

		/// <summary>
		/// All flags default to false, so ImportSourceFromFile reads, checks for a duplicate path
		/// and writes, but neither replaces the source in rules nor deletes old rules.
		/// </summary>
		public class ImportParameters
		{
			public bool UseExistingImport = false;
			public bool CheckValidityOnly = false;
			public bool IgnoreExistingSource = false;
			public bool AddAndReplaceSourceInRules = false;
			public bool DeleteExistingRulesOfSource = false;
		}

		#endregion

		/// <summary>
		/// The last loaded rule set, kept between calls so that an import with useExistingImport
		/// can reuse it.
		/// </summary>
		private RuleSet Import = new RuleSet();

		private bool CheckValidityOnly { get; set; }
		private bool IgnoreExistingSource { get; set; }

		public RulesExchange()
		{
			// Each _ImportSource and MergeWebRulesWithExistingDB call overwrites this before any
			// merge.
			CheckValidityOnly = true;
		}

		/// <summary>
		/// A dry run: CheckValidityOnly reaches every TryAdd call, so the statistics report what
		/// would be added without writing, and Import stays loaded for a later ImportSource(source,
		/// true).
		/// </summary>
		public ImportStatistics CheckSource(Source source)
		{
			ImportParameters param = new ImportParameters();
			param.CheckValidityOnly = true;
			param.AddAndReplaceSourceInRules = true;
			return _ImportSource(source, param);
		}

		/// <summary>
		/// Like CheckSource, but it skips the duplicate-path test, and TryAddSource counts a source
		/// with a known GUID as refreshable instead of rejecting it.
		/// </summary>
		public ImportStatistics CheckExistingSource(Source source)
		{
			ImportParameters param = new ImportParameters();
			param.CheckValidityOnly = true;
			param.IgnoreExistingSource = true;
			param.AddAndReplaceSourceInRules = true;
			return _ImportSource(source,param);
		}

		public ImportStatistics ImportSourceFromFile(Source source)
		{
			ImportParameters param = new ImportParameters();
			return _ImportSource(source, param);
		}

		/// <summary>
		/// Writes for real, and rules of the imported sources that are stored but absent from the
		/// loaded set are deleted.
		/// </summary>
		public ImportStatistics ImportSource(Source source, bool useExistingImport)
		{
			ImportParameters param = new ImportParameters();
			param.UseExistingImport = useExistingImport;
			param.AddAndReplaceSourceInRules = true;
			param.DeleteExistingRulesOfSource = true;
			return _ImportSource(source, param);
		}

		public ImportStatistics ImportExistingSource(Source source, bool useExistingImport)
		{
			ImportParameters param = new ImportParameters();
			param.UseExistingImport = useExistingImport;
			param.IgnoreExistingSource = true;
			param.AddAndReplaceSourceInRules = true;
			param.DeleteExistingRulesOfSource = true;
			return _ImportSource(source, param);
		}

		/// <summary>
		/// Acts only on the held Import, so call it after a load; a following import with
		/// useExistingImport true stores the overridden values.
		/// </summary>
		public void OverrideNameAndCommentOfCategories(string name, string comment)
		{
			foreach (var category in Import.Categories)
			{
				category.Name = name;
				category.Comment = comment;
			}
		}

		private ImportStatistics _ImportSource(Source source, ImportParameters param)
		{
			string extension;
			CheckValidityOnly = param.CheckValidityOnly;
			IgnoreExistingSource = param.IgnoreExistingSource;

			if (source == null) throw new SourceMustNotBeNull_Exception();
			// The duplicate test compares Path; TryAddSource later compares GUIDs.
			if (!IgnoreExistingSource && Globals.Sources.Find(p => p.Path == source.Path) != null) throw new SourceAlreadyExists_Exception();

			Log.Info("Importing source from '" + source.Path + "'");

			if (!param.UseExistingImport)
			{
				if (source.SourceStorageLocation == Source.StorageLocation.WEBSERVICE)
					ImportFromWebService(source);
				else if (source.SourceStorageLocation == Source.StorageLocation.LOCAL || source.SourceStorageLocation == Source.StorageLocation.WEB)
				{
					extension = Path.GetExtension(source.Path);
					// The comparison ignores case, so "rules.xml" and "RULES.XML" both take the
					// XML route; any other extension, or none, goes to the text loader.
					if (extension.ToUpperInvariant() == ".XML") ImportFromLocalPathOrWeb_XML(source, param.AddAndReplaceSourceInRules);
					else ImportFromLocalPathOrWeb_TXT(source);
				}
				else
					throw new UnsupportedStorageLocation_Exception();
			}

			// Runs even when loading was skipped, merging whatever Import currently holds.
			return _MergeWithExistingDB(param.DeleteExistingRulesOfSource);
		}

		private void ImportFromLocalPathOrWeb_XML(Source source, bool addAndReplaceSourceInRules)
		{
			Log.Info("Importing from '" + source.Path + "'");

			Stream stream = ReadSourceFromLocalPathOrWeb(source.Path);
			var serializer = new XmlSerializer(typeof(RuleSet));
			// DTDs are rejected and no resolver is set, so the reader fetches no external
			// resources.
			var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
			Import = (RuleSet)serializer.Deserialize(XmlReader.Create(stream, settings));
			stream.Close();

			// Serialized rules carry only GUIDs; this relinks each rule to the category and source
			// objects of the same file, leaving null when no GUID matches.
			foreach (var rule in Import.Rules)
			{
				rule.Category = Import.Categories.Find(p => p.Guid == rule.Category_Guid);
				rule.Source = Import.Sources.Find(p => p.Guid == rule.Source_Guid);
			}

			if (addAndReplaceSourceInRules)
			{
				// The importing source joins the imported sources so the merge registers it, and
				// is then handed to every rule.
				Import.Sources.Add(source);
				Import.SetSourceOnAllRules(source);
			}
		}

		private void ImportFromLocalPathOrWeb_TXT(Source source)
		{
			var helper = new RulesFile();
			Import = helper.Load(source);
		}

		private void ImportFromWebService(Source source)
		{
		}

		/// <summary>
		/// An existing local file takes precedence over a URI; a path that is neither yields a
		/// stream over an empty string.
		/// </summary>
		private Stream ReadSourceFromLocalPathOrWeb(string path)
		{
			string xml = "";

			if (File.Exists(path))
			{
				xml = _ReadSourceFromLocalPath(path);
			}
			else if (DomainPath.IsValidURI(path))
			{
				Log.Info("Loading rules from URI '" + path + "'");
				xml = WebHelper.GETfromURI(path);
			}

			return GenerateStreamFromString(xml);
		}

		private string _ReadSourceFromLocalPath(string path)
		{
			Log.Info("Loading rules from file '" + path + "'");
			StreamReader sr = new StreamReader(path);
			string data = sr.ReadToEnd();
			sr.Close();

			return data;
		}

		public ImportStatistics MergeWebRulesWithExistingDB(RuleSet import = null)
		{
			// Without an argument the previously held set is merged again.
			if (import != null) Import = import;
			IgnoreExistingSource = true;
			CheckValidityOnly = false;
			// Refresh and real writes are forced, and stale rules of the imported sources are
			// deleted.
			var stats = _MergeWithExistingDB(true);

			if (stats.Success)
			{
				// A.) Delete removed sources
				var addedSourcesToDelete = new List<Source>();

				addedSourcesToDelete = Globals.Sources.FindAll(p => p.IsExternalFromConnectNetwork);

				// List.Remove uses Equals, so a listed source is kept only when an imported one
				// compares equal to it; the categories below work the same way.
				foreach (var source in Import.Sources)
					addedSourcesToDelete.Remove(source);

				// B.) Delete removed categories
				var addedCategoriesToDelete = new List<Category>();

				addedCategoriesToDelete = Globals.Categories.FindAll(p => p.IsExternal);

				foreach (var category in Import.Categories)
					addedCategoriesToDelete.Remove(category);

				// C.) Delete sources and categories from DB
				using (ZenleNix.Client.SQL.RuleDB_Writer writer = new RuleDB_Writer())
				{
					if (addedSourcesToDelete.Count > 0)
					{
						writer.DeleteSources(addedSourcesToDelete);
						// The removed counts are set only when there is something to delete,
						// otherwise they stay 0.
						stats.SourcesRemoved = addedSourcesToDelete.Count;
					}

					if (addedCategoriesToDelete.Count > 0)
					{
						writer.DeleteCategories(addedCategoriesToDelete);
						stats.CategoriesRemoved = addedCategoriesToDelete.Count;
					}
				}
			}
			return stats;
		}

		private ImportStatistics _MergeWithExistingDB(bool deleteExistingRulesOfSource)
		{
			Log.Info("Adding rules, categories and sources to database");
			var stats = new ImportStatistics();
			var foundSourceRules = new List<Rule>();

			foreach (Source source in Import.Sources)
			{
				// Stored rules of every imported source are gathered first; each one matched by an
				// imported rule is struck off, and whatever remains is stale.
				foundSourceRules.AddRange(Globals.Sources.AssociatedRules(source.Guid));
				stats.SourcesFound++;
				if (Globals.Sources.TryAddSource(source, CheckValidityOnly, IgnoreExistingSource)) stats.SourcesAdded++;
			}

			foreach (Category category in Import.Categories)
			{
				stats.CategoriesFound++;
				if (Globals.Categories.TryAddUserCategory(category, CheckValidityOnly)) stats.CategoriesAdded++;
			}

			var ExistingImportProcesses_V2_Guids = new Dictionary<Guid, Guid>();

			// Maps each imported process GUID to the GUID of the process that was added or already
			// present, e.g. import P1 to stored P9, so rules point at stored processes.
			foreach (Process process in Import.Processes) // these are only V2 processes
			{
				stats.ProcessesFound++;
				Process addedOrExistingProcess = null;
				Guid importProcessGUID = process.Guid;
				if (Globals.Processes.TryAddProcess(process, out addedOrExistingProcess, CheckValidityOnly)) stats.ProcessesAdded++;
				// addedOrExistingProcess is read whether or not TryAddProcess returned true.
				ExistingImportProcesses_V2_Guids[importProcessGUID] = addedOrExistingProcess.Guid;
			}

			var rulesToAdd = new List<Rule>();

			foreach(var rule in Import.Rules)
			{
				stats.RulesFound++;
				var ruleFound = foundSourceRules.Find(p => p.EqualsRule(rule));

				if (ruleFound != null) // as list of existing rules contains so removing one affects the collection later on
				{
					// A matched rule is neither added again nor deleted later.
					foundSourceRules.Remove(ruleFound);
				}
				else
				{
					List<Guid> NewProcessGUIDList = new List<Guid>();
					// GUIDs without a mapped process are dropped: a rule listing P1 and P2 where
					// only P1 maps ends up with just P9.
					foreach (Guid processGuid in rule.Process_Guid_List)
					{
						Guid guid = Guid.Empty;
						if (ExistingImportProcesses_V2_Guids.TryGetValue(processGuid, out guid))
							NewProcessGUIDList.Add(guid);
					}
					rule.Process_Guid_List = NewProcessGUIDList;
					rulesToAdd.Add(rule);
				}
			}

			stats.RulesAdded += Globals.Rules.TryAddUserRules(rulesToAdd, CheckValidityOnly);

			// This step does not consult CheckValidityOnly; the check entry points leave
			// deleteExistingRulesOfSource false.
			if (foundSourceRules.Count > 0 && deleteExistingRulesOfSource)
			{
				Globals.Rules.DeleteUserRules(foundSourceRules);
				stats.RulesRemoved = foundSourceRules.Count;
			}
			
			return stats;
		}

		private Stream GenerateStreamFromString(string s)
		{
			var stream = new MemoryStream();
			// The writer uses UTF-8 by default and is left undisposed, because disposing it would
			// close the stream; Position is reset so the reader starts at the first byte.
			var writer = new StreamWriter(stream);
			writer.Write(s);
			writer.Flush();
			stream.Position = 0;
			return stream;
		}

	}

}
