/*
 * Wraps a Rule for grid rows and dialogs. It exposes the rule's fields with change notification
 * and derives display values: a process count, action text, an icon pack URI and a truncated
 * comment. Effective enablement combines the rule's flag with its category's and source's flags.
 * IsEnabled changes only memory, while IsEnabledImmediateChange also stamps the modification time
 * and writes the flag to the rule database. Hits and Date_LastAccessed start empty, and the list
 * view models fill them from statistics.
 */
using System;
using System.Collections.Generic;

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
    public class Rule_ViewModel : ObservableObject, ICloneable
    {
        public Rule Rule = null;
        


        // Rule

        public int ProcessCount
        {
            get
            {
                if (this.Rule.Process_Guid_List.Count > 0)
                {
                    return this.Rule.Process_Guid_List.Count;
                }
                return Int32.MaxValue; // so that "any" rule targets will on top on sorting by number of processes
            }
        }
        public string ProcessCountText
        {
            get
            {
                // An empty list shows the resource text for all processes rather than "0".
                if (this.Rule.Process_Guid_List.Count == 0)
                {
                    return Resources.General_ProcessCount_All;
                }
                else
                {
                    return this.Rule.Process_Guid_List.Count.ToString();
                }
            }
        }

        public string Pattern
        {
            get
            {
                return this.Rule.Pattern;
            }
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
            get
            {
                return this.Rule.Category;
            }
            set
            {
                // When a category is already set, value.Guid is read, so a non-null value is
                // required. A change is raised only when the Guid differs, or when no category was
                // set.
                if (this.Rule.Category == null || value.Guid != this.Rule.Category.Guid)
                {
                    this.Rule.Category = value;

                    this.RaisePropertyChanged("Category");
                }
            }
        }
        public string CategoryName
        {
            get
            {
                // Requires Category to be non-null.
                return Category.Name;
            }
        }

        public DateTime? Date_LastAccessed { get; set; }


        public RuleAction AccessType
        {
            get
            {
                return this.Rule.Action;
            }
        }

        public string Comment
        {
            get
            {
                return this.Rule.Comment;
            }
            set
            {
                if (value != this.Rule.Comment)
                {
                    this.Rule.Comment = value;

                    this.RaisePropertyChanged("Comment");
                }
            }
        }

        public string CommentTruncated
        {
            get
            {
                return this.Rule.Comment.Truncate(80);
            }
        }

        public long Hits { get; set; }

        public string TypeText
        {
            get
            {
                string Text = "";
                // Filtered, Allowed and Blocked each map to a resource string. Any other action,
                // such as None, gives an empty string.
                switch (this.AccessType)
                {
                    case RuleAction.Allowed:
                        Text = Properties.Resources.General_Allowed;
                        break;
                    case RuleAction.Blocked:
                        Text = Properties.Resources.General_Blocked;
                        break;
                    case RuleAction.Filtered:
                        Text = Properties.Resources.General_Filtered;
                        break;
                    default:
                        return "";
                }
                return Text;
            }
        }


        public bool IsEnabled
        {
            get
            {
                // Enabled flag of this rule, as well as rule-category and rule-source
                try
                {
                    // Rule.Enabled is compared with true, so a null flag counts as disabled. If
                    // Category or Source is null, the dereference throws and the catch falls back
                    // to the rule's own flag.
                    return (this.Rule.Enabled == true)  && (this.Category.Enabled && this.Source.Enabled);
                }
                catch // very first call, stats may not exist as they are loaded on service 
                {
                    return (this.Rule.Enabled == true);
                }
            }
            set
            {
                // Only the rule's own flag changes. The getter can still read false afterwards
                // when the category or source is disabled.
                if (Rule.Enabled != value)
                {
                    this.Rule.Enabled = value;
                    this.RaisePropertyChanged("IsEnabled");
                }
            }
        }

        public bool IsRegEx
        {
            get
            {
                // A null flag counts as not regex.
                return this.Rule.IsRegEx == true;
            }
            set
            {
                if (Rule.IsRegEx != value)
                {
                    this.Rule.IsRegEx = value;
                    this.RaisePropertyChanged("IsRegEx");
                }
            }
        }

        public bool IsEnabledImmediateChange
        {
            // Unlike IsEnabled, there is no fallback here, so a null Category or Source throws on
            // read.
            get
            {
                // Enabled flag of this rule, as well as rule-category and rule-source
                return (this.Rule.Enabled == true) && (this.Category.Enabled && this.Source.Enabled);
            }
            set
            {
                if (Rule.Enabled != value)
                {
                    this.Rule.Enabled = value;
                    // The modification stamp is set before the database write. Date_LastModified
                    // is raised as well, so the grid shows the new time.
                    this.Rule.SetLastModified();

                    // update database entry immediately
                    using (RuleDB_Writer dbwriter = new RuleDB_Writer())
                        dbwriter.SetRuleEnabled(this.Rule.Guid, this.Rule.Enabled == true);

                    this.RaisePropertyChanged("IsEnabledImmediateChange");
                    this.RaisePropertyChanged("Date_LastModified");
                }
            }
        }



        public bool IsRuleAllowed
        {
            get { return (this.Rule.Action == RuleAction.Allowed); }
            set
            {
                // Setting false turns an Allowed rule into Blocked. On a Filtered rule, setting
                // false changes nothing because it already differs from Allowed. Setting true
                // turns it into Allowed. No change notification is raised.
                if ((this.Rule.Action == RuleAction.Allowed) != value)
                {
                    if (value)
                    {
                        this.Rule.Action = RuleAction.Allowed;
                    }
                    else
                    {
                        this.Rule.Action = RuleAction.Blocked;
                    }
                }
            }
        }
        public bool IsRuleBlocked
        {
            get { return this.Rule.Action == RuleAction.Blocked; }
            set
            {
                // The mirror of IsRuleAllowed: setting false turns Blocked into Allowed, and
                // setting true turns any other action into Blocked.
                if (this.Rule.Action == RuleAction.Blocked != value)
                {
                    if (value)
                    {
                        this.Rule.Action = RuleAction.Blocked;
                    }
                    else
                    {
                        this.Rule.Action = RuleAction.Allowed;
                    }
                }
            }
        }

        public bool IsAllowed
        {
            get
            {
                return RuleAction_Check.IsAllowed (this.AccessType);
            }
        }

        public bool IsBlocked
        {
            get
            {
                return RuleAction_Check.IsBlocked(this.AccessType);
            }
        }

        public bool IsFiltered
        {
            get
            {
                return RuleAction_Check.IsFiltered(this.AccessType);
            }
        }

        public bool IsNone
        {
            get
            {
                return RuleAction_Check.IsNone(this.AccessType);
            }
        }

        public bool IsControlEnabled
        {
            get
            {
                // Editing needs administrator rights, an enabled category and an enabled source.
                // If the category or source is null, only the administrator check decides.
                try
                {
                    return (ServiceHelper.IsAdministrator()
                        && this.Category.Enabled && this.Source.Enabled);
                }
                catch // very first call, stats may not exist as they are loaded on service 
                {
                    return (ServiceHelper.IsAdministrator());
                }
            }
        }

        public bool IsLocal
        {
            get { return this.Source.IsLocal; }
        }
        public bool IsImported
        {
            get { return ! this.IsLocal; }
        }

        public Source.CreatorType SourceType
        {
            get { return this.Source.SourceType; }
        }

        // Rule Source

        public Source Source
        {
            get
            {
                return this.Rule.Source;
            }
            set
            {
                // Reads the current Source's Guid, so the rule must already have a source.
                if (value.Guid != this.Rule.Source.Guid)
                {
                    this.Rule.Source = value;

                    this.RaisePropertyChanged("Source");
                }
            }
        }
        public string SourceName
        {
            get
            {
                return Source.Name;
            }
        }


        // Other Stuff

        public string Icon
        {
            get
            {
                string Path = "";
                // Builds a pack URI into the application's resources. For example, Blocked gives
                // ".../fileobjects/blockedhost-small.png", and any action other than Allowed,
                // Blocked or Filtered gives ".../none-small.png".
                switch (this.AccessType)
                {
                    case RuleAction.Allowed:
                        Path = "allowedhost";
                        break;
                    case RuleAction.Blocked:
                        Path = "blockedhost";
                        break;
                    case RuleAction.Filtered:
                        Path = "filteredhost";
                        break;
                    default:
                        Path = "none";
                        break;
                }
                if (Path != "")
                {
                    return "pack://application:,,,/Resources/fileobjects/" + Path + "-small.png";
                }
                return "";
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

        // constructors

        public Rule_ViewModel(Rule rule)
        {
            // The given Rule is wrapped, not copied, so edits through this view model change the
            // caller's object.
            this.Rule = rule;
            Date_LastAccessed = null;
            Hits = 0;
        }

        public Rule_ViewModel()
        {
            // Starts with a fresh Rule. Rule_EditViewModel relies on this to preset the action,
            // category and source.
            this.Rule = new Rule();
            Date_LastAccessed = null;
            Hits = 0;
        }



        // Filter Method

        public bool FilterMatch (string Filter)
        {
            if (Filter != "")
            {
                // Case-insensitive substring test under the current culture. For example, "ADS"
                // matches the pattern "myads.net". An empty filter matches every rule.
                if (this.Pattern.IndexOf(Filter, StringComparison.CurrentCultureIgnoreCase) < 0)
                {
                    return false;
                }
            }
            return true;
        }




        // Clone
        public object Clone()
        {
            Rule_ViewModel RuleNew = (Rule_ViewModel)MemberwiseClone();
            // The shallow copy carries Hits and Date_LastAccessed. Rule is cloned, with a process
            // list of its own, so edits on the copy stay separate.
            RuleNew.Rule = this.Rule.Clone() as Rule;
            RuleNew.Rule.Process_Guid_List = new List<Guid>(this.Rule.Process_Guid_List);
            return RuleNew;
        }

    }
}
