/*
 * Presents one process in the context of a parent rule. Its setters write to the wrapped Process
 * object in place and raise change notifications. IsEnabled reads and edits whether the process's
 * Guid is in the parent rule's process list, which directly changes that rule. The program icon is
 * loaded from the process path on first read and then kept. Clone copies the process but keeps the
 * same parent rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

using MicroMVVM;

using ZenleNix.Core;
using ZenleNix.Core.Helper;
using ZenleNix.Core.XmlHelper;
using ZenleNix.Client;
using ZenleNix.Client.SQL;
using ZenleNix.Client.Database;
using ZenleNix.ControlCenter.Properties;

namespace ZenleNix.ControlCenter
{
    public class RuleProcess_ViewModel : ObservableObject, ICloneable
    {
        public ZenleNix.Core.Process Process;
        public Rule ParentRule;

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
            get { return ServiceHelper.IsAdministrator(); }
        }

        /// <summary>
        /// The getter returns false for an empty list, even though an empty list is shown elsewhere
        /// as "all processes". The setter adds the Guid only if it is absent, so no duplicates
        /// arise, and removes it only if present. A null value changes nothing, and a change is
        /// raised only when the list actually changes.
        /// </summary>
        public bool? IsEnabled
        {
            get
            {
                return (this.ParentRule.Process_Guid_List.Count > 0
                        && this.ParentRule.Process_Guid_List.Contains(this.Process.Guid));
            }
            set
            {
                if (value == true && ! this.ParentRule.Process_Guid_List.Contains(this.Process.Guid))
                {
                    this.ParentRule.Process_Guid_List.Add(this.Process.Guid);
                    this.RaisePropertyChanged("IsEnabled");
                } 
                else if (value == false && this.ParentRule.Process_Guid_List.Contains(this.Process.Guid))
                {
                    this.ParentRule.Process_Guid_List.Remove(this.Process.Guid);
                    this.RaisePropertyChanged("IsEnabled");
                }
            }
        }

        ImageSource _ProgramIcon = null;
        public ImageSource ProgramIcon
        {
            get
            {
                // The icon is cached after the first non-null result, and changing ProcessPath
                // does not clear it. A null result is looked up again on the next read.
                if (_ProgramIcon == null)
                {
                    _ProgramIcon = ImageConvert.PathToImageSource(Process.Path);
                }
                return _ProgramIcon;
            }
        }



        
        // Filter

        public bool FilterMatch(string Filter)
        {
            // An empty filter matches everything. Otherwise the filter must occur in the product
            // name, path or description, using case-sensitive string.Contains.
            if (Filter.Length == 0) { return true; }

            if (this.Process.ProductName.Contains(Filter)) { return true; }
            if (this.Process.Path.Contains(Filter)) { return true; }
            if (this.Process.Description.Contains(Filter)) { return true; }

            return false;
        }


        // Constructor
        public RuleProcess_ViewModel(ZenleNix.Core.Process process, Rule parentRule)
        {
            this.Process = process;
            this.ParentRule = parentRule;
            this.Date_LastAccessed = null;
        }

        // Clone
        public object Clone()
        {
            // The Process is replaced with its clone. ParentRule stays the same object, so
            // toggling IsEnabled on the copy edits the original rule's process list.
            RuleProcess_ViewModel ProcessNew = (RuleProcess_ViewModel)MemberwiseClone();
            ProcessNew.Process = this.Process.Clone() as ZenleNix.Core.Process;
            return ProcessNew;
        }

    }
}
