/*
 * Wraps one Process for the process list. Path, Guid, description and product name pass through to
 * the wrapped Process with change notifications. Hit and byte statistics are plain properties that
 * the list view model fills in. Toggling IsEnabled writes straight to the rule database,
 * FilterMatch is the test the list applies on each rebuild, and the program icon is loaded once
 * from the executable path and cached.
 */
using System;
using System.Linq;
using MicroMVVM;
using ZenleNix.Client;
using ZenleNix.Core.Helper;
using System.Windows.Media;
using ZenleNix.ControlCenter.Properties;
using ZenleNix.ControlCenter.UI_Elements;
using ZenleNix.Client.Helper;
using ZenleNix.Client.SQL;
using ZenleNix.Core;

namespace ZenleNix.ControlCenter
{
    public class Process_ViewModel : ObservableObject, System.ICloneable
    {
        public Process Process;

        private ImageSource _ProgramIcon;

        public string ProcessPath
        {
            get
            {
                return this.Process.Path;
            }
            set
            {
                if (value != this.Process.Path)
                {
                    this.Process.Path = value;
                    this.RaisePropertyChanged("ProcessPath");
                }
            }
        }
        
        public Guid GUID
        {
            get
            {
                return this.Process.Guid;
            }
            set
            {
                if (value != this.Process.Guid)
                {
                    this.Process.Guid = value;
                    this.RaisePropertyChanged("GUID");
                }
            }
        }

        public string ProcessDescription
        {
            get
            {
                return this.Process.Description;
            }
            set
            {
                if (value != this.Process.Description)
                {
                    this.Process.Description = value;
                    this.RaisePropertyChanged("ProcessDescription");
                }
            }
        }

        public string DisplayName
        {
            get
            {
                // The name shown for a process is its ProductName.
                return this.Process.ProductName;
            }
            set
            {
                if (value != this.Process.ProductName)
                {
                    this.Process.ProductName = value;
                    this.RaisePropertyChanged("DisplayName");
                }
            }
        }

        public long Hits { get; set; }
        public long? BytesIn { get; set; }
        public long? BytesOut { get; set; }
        public DateTime? Date_LastAccessed { get; set; }
        public DateTime? Date_Created
        {
            get { return this.Process.Date_Created; }
        }
        public DateTime? Date_LastModified
        {
            get { return this.Process.Date_LastModified; }
        }

        public bool IsControlEnabled
        {
            get
            {
                return ServiceHelper.IsAdministrator();
            }
        }

        public bool? IsEnabled
        {
            get
            {
                return this.Process.Enabled;
            }
            set
            {
                // Writes only on a real change, and persists immediately through a fresh
                // RuleDB_Writer rather than waiting for a later save.
                if (this.Process.Enabled != value)
                {
                    this.Process.Enabled = value;

                    using (RuleDB_Writer ruleWriter = new RuleDB_Writer())
                    {
                        ruleWriter.SetProcessEnabled(Process.Guid, value);
                    }
                }
            }
        }

        public ImageSource ProgramIcon
        {
            get
            {
                // The icon is cached after the first read, so changing ProcessPath later does not
                // reload it.
                if (_ProgramIcon == null)
                {
                    _ProgramIcon = ImageConvert.PathToImageSource(Process.Path);
                }
                return _ProgramIcon;
            }
        }

        //
        // Methods
        //
        public bool FilterMatch(string Filter)
        {
            // An empty filter matches every process. Otherwise String.Contains compares ordinally
            // and case-sensitively, so "note" does not match "Notepad". ProductName, Path and
            // Description must be non-null whenever the filter is non-empty.
            if (Filter.Length == 0)
                return true;

            if (Process.ProductName.Contains(Filter))
                return true;

            if (Process.Path.Contains(Filter))
                return true;

            if (Process.Description.Contains(Filter))
                return true;

            return false;
        }

        public Process_ViewModel(Process process)
        {
            this.Process = process;
            this.Date_LastAccessed = null;
        }

        public Process_ViewModel()
        {
            // A new view model with no process supplied wraps a fresh, empty Process.
            this.Process = new Process();
            this.Date_LastAccessed = null;
        }

        public object Clone()
        {
            // MemberwiseClone copies the stats and the cached icon reference; only Process is
            // replaced by a clone.
            Process_ViewModel newObj = (Process_ViewModel) this.MemberwiseClone();
            newObj.Process = this.Process.Clone() as Process;
            return newObj;
        }

        public void OpenFileInExplorer()
        {
            FileHelper.OpenFileInExplorer(this.ProcessPath);
        }
    }
}
