/*
 * Wraps one Rule for display in the rule list of a particular process. Most properties read and
 * write straight through to the wrapped Rule and raise change notifications so bindings refresh.
 * Whether the rule applies to this process is held only as membership of the process Guid in the
 * rule's Process_Guid_List. The rule's own enabled flag, by contrast, is written to the rule
 * database as soon as it changes. Allowed and Blocked act as a two-way toggle of the rule's
 * action, and DeepCopy clones the Rule so that edits on the copy leave the original untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenleNix.Client;
using ZenleNix.Core.Helper;
using ZenleNix.ControlCenter.Properties;
using ZenleNix.ControlCenter.UI_Elements;
using MicroMVVM;
using ZenleNix.Client.Helper;
using ZenleNix.Client.SQL;
using ZenleNix.Core;

namespace ZenleNix.ControlCenter
{
    public class ProcessRule_ViewModel : ObservableObject
    {
        public Rule Rule;
        public Process ParentProcess; //Needed for enabled status
       
        public string Pattern
        {
            get { return this.Rule.Pattern; }
            set
            {
                if (value != this.Rule.Pattern)
                {
                    this.Rule.Pattern = value;
                    this.RaisePropertyChanged("Pattern");
                }
            }
        }

        public Category Category
        {
            get { return this.Rule.Category; }
            set
            {
                // Compares by Guid, so assigning another instance of the same category changes
                // nothing and raises no notification.
                if (value.Guid != this.Rule.Category.Guid)
                {
                    this.Rule.Category = value;
                    this.RaisePropertyChanged("Category");
                }
            }
        }

        public string CategoryName
        {
            get { return this.Category.Name; }
        }

        public Nullable<DateTime> Date_LastAccessed { get; set; }
        public RuleAction AccessType
        {
            get { return this.Rule.Action; }
        }

        public string Comment
        {
            get { return this.Rule.Comment; }
            set
            {
                if (value != this.Rule.Comment)
                {
                    this.Rule.Comment = value;
                    this.RaisePropertyChanged("Comment");
                }
            }
        }
        
        /// <summary>
        /// List-display form of the comment, shortened by the Truncate helper with a limit of 80.
        /// </summary>
        public string CommentTruncated
        {
            get { return this.Rule.Comment.Truncate(80); }
        }

        public long Hits { get; set; }

        public string TypeText
        {
            get
            {
                string ret = "";
                // Each known action maps to a localized label; any other value yields an empty
                // string.
                switch (this.AccessType)
                {
                    case RuleAction.Allowed:
                        ret = Resources.General_Allowed;
                        break;
                    case RuleAction.Blocked:
                        ret = Resources.General_Blocked;
                        break;
                    case RuleAction.Filtered:
                        ret = Resources.General_Filtered;
                        break;
                    default:
                        return "";
                }

                return ret;
            }
        }

        public bool IsEnabled
        {
            get
            {
                // Reads membership of the parent process Guid; unlike IsEnabledImmediateChange,
                // nothing here is written to the database.
                return this.Rule.Process_Guid_List.Contains(this.ParentProcess.Guid);
            }
            set
            {
                // Adds only when absent and removes only when present, so the list never holds
                // duplicates and a notification fires only on a real change.
                if (value && !this.Rule.Process_Guid_List.Contains(this.ParentProcess.Guid))
                {
                    this.Rule.Process_Guid_List.Add(this.ParentProcess.Guid);
                    this.RaisePropertyChanged("IsEnabled"); 
                }
                else if(!value && this.Rule.Process_Guid_List.Contains(this.ParentProcess.Guid))
                {
                    this.Rule.Process_Guid_List.Remove(this.ParentProcess.Guid);
                    this.RaisePropertyChanged("IsEnabled"); 
                }
            }
        }

        public bool IsEnabledImmediateChange
        {
            get
            {
                // True only when the rule, its category and its source are all enabled.
                return this.Rule.Enabled == true && this.Category.Enabled == true && this.Source.Enabled == true;
            }
            set
            {
                // Only the rule's own flag is compared and changed, so setting true while the
                // category or source is disabled stores true but the getter still returns false.
                if (this.Rule.Enabled != value)
                {
                    this.Rule.Enabled = value;

                    // The timestamp is updated first and Date_LastModified is notified afterwards,
                    // because SetLastModified changed the value that property reads.
                    this.Rule.SetLastModified(); 
                    using (RuleDB_Writer ruleWriter = new RuleDB_Writer())
                    {
                        ruleWriter.SetRuleEnabled(this.Rule.Guid, this.Rule.Enabled == true); 
                    }
                    this.RaisePropertyChanged("IsEnabledImmediateChange");
                    this.RaisePropertyChanged("Date_LastModified"); 
                }
            }
        }
        
        public bool IsAllowed
        {
            get
            {
                return this.Rule.Action == RuleAction.Allowed;
            }
            set
            {
                if ((this.Rule.Action == RuleAction.Allowed) != value)
                {
                    // Setting false switches Allowed to Blocked. On a Filtered rule, setting true
                    // makes it Allowed, while setting false does nothing because the rule is
                    // already not Allowed.
                    this.Rule.Action = value ? RuleAction.Allowed : RuleAction.Blocked;
                    // Every property derived from Rule.Action is notified, so labels and icons
                    // refresh together.
                    this.RaisePropertyChanged("IsAllowed");
                    this.RaisePropertyChanged("IsBlocked");
                    this.RaisePropertyChanged("AccessType");
                    this.RaisePropertyChanged("TypeText");
                    this.RaisePropertyChanged("Icon");
                }
            }
        }
        
        public bool IsBlocked
        {
            get
            {
                return this.Rule.Action == RuleAction.Blocked;
            }
            set
            {
                if ((this.Rule.Action == RuleAction.Blocked) != value)
                {
                    this.Rule.Action = value ? RuleAction.Blocked : RuleAction.Allowed;
                    this.RaisePropertyChanged("IsAllowed");
                    this.RaisePropertyChanged("IsBlocked");
                    this.RaisePropertyChanged("AccessType");
                    this.RaisePropertyChanged("TypeText");
                    this.RaisePropertyChanged("Icon");
                }
            }
        }
        
        //Bad style - rule skin specific!
        public bool IsControlEnabled
        {
            get
            {
                // Editing requires administrator rights as well as an enabled category and source.
                return ServiceHelper.IsAdministrator() && this.Category.Enabled && this.Source.Enabled;
            }
        }

        public bool IsLocal
        {
            get
            {
                return this.Source.IsLocal;
            }
        }

        public bool IsImported
        {
            get
            {
                // Any source that is not local counts as imported.
                return !this.IsLocal;
            }
        }

        public Source.CreatorType SourceType
        {
            get
            {
                return this.Source.SourceType;
            }
        }

        public Source Source
        {
            get { return this.Rule.Source; }
            set
            {
                // Same Guid comparison as Category: an equal Guid means no change.
                if (value.Guid != this.Rule.Source.Guid)
                {
                    this.Rule.Source = value;
                    this.RaisePropertyChanged("Source");
                }
            }
        }

        public string SourceName
        {
            get { return this.Source.Name; }
        }

        public string Icon
        {
            get
            {
                string path = "";

                switch (this.AccessType)
                {
                    case RuleAction.Allowed:
                        path = "allowedhost";
                        break;
                    case RuleAction.Blocked:
                        path = "blockedhost";
                        break;
                    case RuleAction.Filtered:
                        path = "filteredhost";
                        break;
                    default:
                        path = "none";
                        break;
                }

                if (path != "")
                {
                    return "pack://application:,,,/Resources/fileobjects/" + path + "-small.png";
                }
                else return "";
            }
        }

        public DateTime Date_Created
        {
            get { return this.Rule.Date_Created; }
        }

        public DateTime Date_LastModified
        {
            get { return this.Rule.Date_LastModified; }
        }

        //
        // Methods
        //

        public ProcessRule_ViewModel(Rule rule, Process parentProcess)
        {
            this.Rule = rule;
            this.ParentProcess = parentProcess;
            // Statistics start empty and are filled in by whoever builds the list.
            this.Date_LastAccessed = null;
            this.Hits = 0;
        }

        public ProcessRule_ViewModel DeepCopy()
        {
            // MemberwiseClone shares ParentProcess and copies the stats; only Rule is replaced by
            // a clone.
            ProcessRule_ViewModel newObj = (ProcessRule_ViewModel) this.MemberwiseClone();
            newObj.Rule = this.Rule.Clone() as Rule;
            return newObj;
        }
    }
}
