/*
 * Writes chosen rules to an XML file the user picks, and shows an open-file dialog for imports.
 * ExportRules gets a target from BrowseForExportDialog and builds a RuleSet holding each rule plus
 * its category, source and referenced processes, adding each of these once by Guid. It then
 * serialises the set with XmlSerializer and reports how many rules were written. Both browse
 * methods return an empty string when the dialog is not confirmed, and callers treat that as "no
 * file".
 */
using System.Collections.Generic;
using System.IO;
using ZenleNix.Client;
using ZenleNix.Client.Helper;
using ZenleNix.ControlCenter.Properties;
using ZenleNix.Core;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace ZenleNix.ControlCenter.Logic
{
    /// <summary>
    /// Import/Export logic
    /// </summary>
    internal static class ImportExport
    {
        /// <summary>
        /// Exports rules to a XML file
        /// </summary>
        public static void ExportRules(List<Rule_ViewModel> ruleItems)
        {
            // The bare catch takes every exception from the dialog, file access or serialisation
            // and shows only a generic error box; nothing is logged.
            try
            {
                // Ask where to save to
                string saveTo = BrowseForExportDialog("export_" + System.DateTime.Now.ToString("yyyy-MM-dd"));
                // An empty path means the save dialog was cancelled, so the method returns without
                // opening or creating any file.
                if (saveTo.Length == 0)
                {
                    return;
                }

                var exportedCount = 0L;

                // Export
                using (var wait = new WaitCursor())
                using (FileStream fs = File.Open(saveTo, FileMode.Create))
                {
                    // The file was opened with FileMode.Create, so an existing file of that name
                    // is overwritten.
                    Log.Info("Exporting rules to '" + saveTo + "'");

                    var serializer = new XmlSerializer(typeof(RuleSet));

                    // Create a new ruleSet
                    RuleSet ruleSet = new RuleSet();

                    // Make sure that the Category element is added once
                    ruleItems.ForEach(ruleItem =>
                    {
                        // Categories and sources are compared by Guid, so when three rules share
                        // one category, that category is written once.
                        if (ruleSet.Categories.Find(p => p.Guid == ruleItem.Category.Guid) == null)
                            ruleSet.Categories.Add(ruleItem.Category);
                        if (ruleSet.Sources.Find(p => p.Guid == ruleItem.Source.Guid) == null)
                            ruleSet.Sources.Add(ruleItem.Source);

                        // Process Guids that Globals.Processes cannot resolve are skipped, so only
                        // processes known to this client go into the set.
                        ruleItem.Rule.Process_Guid_List.ForEach(guid =>
                        {
                            var process = Globals.Processes.Find(guid);
                            if (process != null && ruleSet.Processes.Find(p => p.Guid == guid) == null)
                                ruleSet.Processes.Add(process);
                        });

                        // Rules themselves are not checked for duplicates; every item in ruleItems
                        // is added and counted.
                        ruleSet.Rules.Add(ruleItem.Rule);

                        exportedCount++;
                    });

                    serializer.Serialize(fs, ruleSet);
                }

                // The success message comes after the using block has disposed the stream, so the
                // file is already closed when the user sees it.
                var message = string.Format(Resources.ExportFile_Msg_Success, exportedCount, saveTo);
                MessageBoxEx.Show(message, Resources.ExportFile_Msg_Title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            }
            catch
            {
                MessageBoxEx.Show(Resources.ExportFile_Msg_Error, Resources.ExportFile_Msg_Title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Browse for import file
        /// </summary>
        public static string BrowseForImportDialog()
        {
            // Create OpenFileDialog 
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = Resources.ImportFile_Dialog_Title;
            dlg.Filter = Resources.ImportFile_Dialog_Filter;

            // Open document 
            bool? result = dlg.ShowDialog();

            // ShowDialog returns a bool?; only true gives a path, while false or null gives "".
            if (result == true)
            {
                return dlg.FileName;
            }
            else
                return "";
        }

        /// <summary>
        /// Browse for export file
        /// </summary>
        private static string BrowseForExportDialog(string defaultFilename)
        {
            // Create SaveFileDialog 
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Title = Resources.ExportFile_Dialog_Title;
            // The suggested name is the given base, such as "export_" plus today's date in
            // yyyy-MM-dd form, followed by the resource extension.
            dlg.FileName = defaultFilename + "." + Resources.ExportFile_Dialog_DefaultExtension;
            // DefaultExt is added when the user types a file name without an extension.
            dlg.DefaultExt = Resources.ExportFile_Dialog_DefaultExtension;
            dlg.Filter = Resources.ExportFile_Dialog_Filter;

            // Open document 
            bool? result = dlg.ShowDialog();

            if (result == true)
            {
                return dlg.FileName;
            }
            else
                return "";
        }
    }
}
