using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using ZenleNix.Client;
using ZenleNix.Client.Helper;
using ZenleNix.Client.SQL;
using ZenleNix.Core;
using Process = ZenleNix.Core.Process;

namespace ZenleNix
{
  /// <summary>
  /// In-memory mirror of the processes table; entries are matched by path, image name or GUID.
  /// </summary>
  public class ProcessList : List<Process>
  {
    /// <summary>
    /// Static, so every ProcessList instance shares one lock.
    /// </summary>
    private static readonly object mapPIDtoProcessSection = new object();
    public void Init()
    {
      try
      {
        Log.Info("Connecting to database for reading processes...");
        using (var rdr = new RuleDB_Reader())
        {          
          var processesFromDB = rdr.GetProcessesFromDB();

          //Sort by path length, so that shortest paths (system path processes) are placed first.
          //Second sorting will be by path string comparison.

          processesFromDB.Sort((Process x, Process y) =>
          {
            if (x.Path == null && y.Path == null)
              return 0;
            else if (x.Path == null)
              return -1;
            else if (y.Path == null)
              return 1;
            else if (x.Path.Length < y.Path.Length)
              return -1;
            else if (x.Path.Length > y.Path.Length)
              return 1;
            else
              return x.Path.CompareTo(y.Path);
          });


          Clear();
          this.AddRange(processesFromDB);
        }
      }
      catch (Exception e)
      {
        Log.Error(e, "Error while reading Processs");
        // Unlike categories, process loading failures are rethrown so startup stops.
        throw;
      }
    }

    public long GetNumberOfAllowedProcesses()
    {
      return this.Count(p => p.IsAllowed);
    }
    public long GetNumberOfBlockedProcesses()
    {
      return this.Count(p => p.IsBlocked);
    }

    public new void Clear()
    {
      base.Clear();
    }

    public new void Add(Process Process)
    {
      // Duplicates are judged by EqualCoreValues, not by reference or GUID.
      if (!Contains(Process))
      {
        base.Add(Process);
      }
    }

    /// <summary>
    /// Searches for the process of the ProcessID and adds the entry if not found.
    /// </summary>
    /// <param name="ProcessID"></param>
    /// <returns>returns a processentry. if the processentry cant be found, it will return null</returns>
    public Process MapPIDtoProcess(int ProcessID)
    {
      Process process = null;

      // Serialised so two events for the same new executable cannot insert it twice.
      lock (mapPIDtoProcessSection)
      {
        try
        {
          var path = ProcessInformation.GetExecutablePath(ProcessID);

          //first try to find a process by path in the cache
          bool isNewProcess = true;
          if (TryFindProcessByPath(path, out process))
            isNewProcess = false;
          else if (TryFindProcessByImage(System.IO.Path.GetFileName(path), out process)) //then try to find a process (possibly updated) by image name
          {
            if (Config.Settings.EnableDynamicProcessRelocation) //check if dynamic relocation is enabled
            {
              var pathProcess = ExtractProcessInformation(path); //extract information about the new process
              // Relocation requires the product name and description to match, so a different
              // program with the same file name gets its own entry.
              if (process.ProductName == pathProcess.ProductName && process.Description == pathProcess.Description) //check that both processes have the same product name and description (sanity check) 
              {
                process.Path = pathProcess.Path; //update cached process with new path
                using (var wr = new RuleDB_Writer())
                {
                  wr.UpdateProcess(process);
                }
                isNewProcess = false;
              }
            }
          }
          if (isNewProcess)
          {
            // Also reached when relocation is off or the check fails, so one image can hold
            // entries for several paths.
            process = ExtractProcessInformation(path);
            Log.Debug("NEW PROCESS: Image: {0}, Path: {1}", process.Image, process.Path);


            //Insert in to Database
            using (var wr = new RuleDB_Writer())
            {
              wr.InsertProcess(process);
            }
            Add(process);
          }

          Log.Debug("NEW PID: {0}, Process: {1}", new object[] { ProcessID, process.Image });
          return process;
        }
        catch (Exception e)
        {
          Log.Error(e, "Exception in MapPIDtoProcess: PID={0}", new object[] { ProcessID });
          // Any failure, including a missing path, gives null, so callers must check for it.
          return null;
        }
      }
    }

    /*
    * Try to add a new process to the list and also to the database.
    * Return false, if process could not be added or is another process exist.
    * On true, addedOrExistingProcess is the process entry that was (or, on a check, would be) added.
    */
    public bool TryAddProcess(Process newProcess, out Process addedOrExistingProcess, bool checkValidityOnly)
    {
      // The GUID is checked before the path; in both cases the out value is the existing entry.
      addedOrExistingProcess = this.Find(p => (p.Guid == newProcess.Guid));

      if (addedOrExistingProcess != null)
        return false; //The process already exists.

      addedOrExistingProcess = this.Find(p => p.Path == newProcess.Path);

      if (addedOrExistingProcess != null)
        return false; //duplicate path

      addedOrExistingProcess = newProcess;
      if (!checkValidityOnly)
      {
        using (var wr = new RuleDB_Writer())
        {
          wr.InsertProcess(newProcess);
        }
        Add(newProcess);
      }
      return true;
    }

    private Process ExtractProcessInformation(string Path)
    {
      string productName = "";
      string description = "";
      Version version = new Version("0.0.0.0");

      FileVersionInfo fileVersionInfo;
      try
      {
        //Try to get the file version info without impersonation first
        fileVersionInfo = FileVersionInfo.GetVersionInfo(Path);
        productName = fileVersionInfo.ProductName;
        description = fileVersionInfo.FileDescription;
        // Version throws on product versions with non-numeric parts, and that throw also starts
        // the impersonation retry.
        version = new Version(fileVersionInfo.ProductVersion);
      }
      catch
      {
        //did not succeed, so we ty via imporsontation
        try
        {
          var procExt = new ProcessExtended("", "", "");
          if (procExt.Impersonate())
          {
            try
            {
              fileVersionInfo = FileVersionInfo.GetVersionInfo(Path);
              productName = fileVersionInfo.ProductName;
              description = fileVersionInfo.FileDescription;
              version = new Version(fileVersionInfo.ProductVersion);
            }
            finally
            {
              // Reverted also when reading the version throws.
              procExt.Revert();
            }
          }
        }
        catch
        {
          //failed to get file version info even with impersonation, proceeding without version
        }
      }

      return new Process(Path, productName ?? "", description ?? "", version);
    }

    public void DeleteProcess(Process Process)
    {
      List<Process> ProcessList = new List<Process>();
      ProcessList.Add(Process);
      DeleteProcesses(ProcessList);
    }

    public void DeleteProcesses(List<Process> Processes)
    {
      using (var wr = new RuleDB_Writer())
      {
        // Rows are deleted before rules are updated; a throw midway leaves list and database out
        // of step.
        int count = wr.DeleteProcesses(Processes);
        foreach (var process in Processes)
        {
          foreach (var rule in Globals.Rules)
          {
            if (rule.Process_Guid_List.Contains(process.Guid))
            {
              rule.Process_Guid_List.Remove(process.Guid);
              // Only rules that end up with no processes are disabled; rules already off are not
              // written.
              if (rule.Process_Guid_List.Count == 0 && rule.Enabled == true)
              { //Disable Rule by default, if all Processs are deleted it does not make sense to keep the rule enabled. 
                //This does not overwrite user settings!
                rule.Enabled = false;
                wr.UpdateRule(rule);
              }
            }
          }
          if (!this.Remove(process))
          {
            // Only entries in the list can be removed without error; others throw after their rows
            // are deleted.
            throw new Exception("Error while removing Process");
          }

        }

      }
    }

    public void UpdateProcess(Process Process)
    {
      using (var wr = new RuleDB_Writer())
      {
        wr.UpdateProcess(Process);
      }
    }

    public bool DeleteDB()
    {
      return false;
    }

    public bool Contains(Process Process)
    {
      return !(this.Find(p => p.EqualCoreValues(Process)) == null);
    }

    private bool TryFindProcessByPath(string path, out Process process)
    {
      // Paths are compared without case, matching Windows file names.
      process = this.Find(p => string.Equals(p.Path, path, StringComparison.InvariantCultureIgnoreCase));
      return (process != null);
    }

    private bool TryFindProcessByImage(string image, out Process process)
    {
      process = this.Find(p => p.Image.Equals(image, StringComparison.InvariantCultureIgnoreCase));
      return (process != null);
    }


    public Process Find(Guid guid)
    {
      return this.Find(p => p.Guid == guid);
    }
  }

}
