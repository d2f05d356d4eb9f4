/*
 * Presents one Source for lists and edit forms, passing most properties through to the wrapped
 * object and raising change notices for the editable ones. Hits and Date_LastAccessed are not
 * stored on the Source; the list view model fills them in from the stats database after
 * construction. Some getters compute on every read, querying the global source list or the current
 * account's rights. IsEnabled writes each change straight to the rule database. Clone returns a
 * copy that holds a cloned Source and a new schedule object.
 */
using System;
using MicroMVVM;
using ZenleNix.Core;
using ZenleNix.Client;
using ZenleNix.Client.SQL;

namespace ZenleNix.ControlCenter
{
    public class Source_ViewModel : ObservableObject, ICloneable
    {
        public Source Source;


        //////////////////////////
        #region Properties
        //////////////////////////


        public String SourcePath
        {
            get
            {
                return Source.Path;
            }
            set
            {
                if (value != Source.Path)
                {
                    Source.Path = value;
                    RaisePropertyChanged("SourcePath");
                }
            }
        }

        public Source.Schedule.Occurence SourceScheduleOccurence
        {
            get
            {
                return Source.SourceSchedule.ScheduleOccurence;
            }
            set
            {
                if (value != Source.SourceSchedule.ScheduleOccurence)
                {
                    Source.SourceSchedule.ScheduleOccurence = value;
                    RaisePropertyChanged("SourceScheduleOccurence");
                }
            }
        }


        public Guid GUID
        {
            get
            {
                return Source.Guid;
            }
            set
            {
                if (value != Source.Guid)
                {
                    Source.Guid = value;
                    RaisePropertyChanged("GUID");
                }
            }
        }

        public Source.CreatorType SourceType
        {
            get
            {
                return Source.SourceType;
            }
        }

        public String SourceTypeName
        {
            get
            {
                string Str = "";
                // Maps the creator type to a display label. The update-source, private-group and
                // public types all show the external label, and any type not listed yields an
                // empty string.
                switch (SourceType)
                {
                    case Source.CreatorType.Local_Installation:
                        Str = Properties.Resources.SourceTypeName_Local;
                        break;
                    case Source.CreatorType.Private_User:
                        Str = Properties.Resources.SourceTypeName_Private;
                        break;
                    case Source.CreatorType.Update_Source:
                    case Source.CreatorType.Private_Group:
                    case Source.CreatorType.Public:
                        Str = Properties.Resources.SourceTypeName_External;
                        break;
                    default:
                        break;
                }
                return Str;
            }
        }


        public Source.StorageLocation SourceStorageLocation
        {
            get
            {
                return Source.SourceStorageLocation;
            }
            set
            {
                if (value != Source.SourceStorageLocation)
                {
                    Source.SourceStorageLocation = value;
                }
            }
        }

        public Boolean IsDefault
        {
            get
            {
                return Source.IsDefault;
            }
        }

        public Boolean IsLocal
        {
            get
            {
                return Source.IsLocal;
            }
        }

        /// <summary>
        /// Derived from IsLocal, so it is always the negation of it.
        /// </summary>
        public Boolean IsImported
        {
            get
            {
                return !IsLocal;
            }
        }
 
        public string DisplayName
        {
            get
            {
                return Source.Name;
            }
            set
            {
                if (value != Source.Name)
                {
                    Source.Name = value;
                    RaisePropertyChanged("DisplayName");
                }
            }
        }

        public string Comment
        {
            get
            {
                return Source.Comment;
            }
            set
            {
                if (value != Source.Comment)
                {
                    Source.Comment = value;
                    RaisePropertyChanged("Comment");
                }
            }
        }

        /// <summary>
        /// Filled in by SourceList_ViewModel from hit statistics; it stays 0 when no statistics
        /// exist for the source.
        /// </summary>
        public long Hits { get; set; }

        public DateTime? Date_LastAccessed { get; set; }

        public DateTime? Date_Created { get { return this.Source.Date_Created; } }

        public DateTime? Date_LastModified { get { return this.Source.Date_LastModified; } }

        /// <summary>
        /// Counted through the global source list on every read and never cached.
        /// SourceList_ViewModel's usage filter reads it once per source during each rebuild.
        /// </summary>
        public long AssociatedRulesCount { get { return Client.Globals.Sources.AssociatedRulesCount(this.Source.Guid); } }

        /// <summary>
        /// Checks for administrator rights on each read, so a binding that reads it again repeats
        /// the check.
        /// </summary>
        public Boolean IsControlEnabled { get { return ServiceHelper.IsAdministrator(); } }

        public bool IsEnabled
        {
            get
            {
                return Source.Enabled;
            }
            set 
            {
                // Only a real change is stored. The flag is updated in memory and then written for
                // this source's Guid through a RuleDB_Writer, which is disposed once the write is
                // done; no change notice is raised.
                if (Source.Enabled != value)
                {
                    Source.Enabled = value;
                    using (var sqlDB = new RuleDB_Writer())
                    {
                        sqlDB.SetSourceEnabled(Source.Guid, value);
                    }
                }
            }
        }

        #endregion

        //////////////////////////
        #region Init
        //////////////////////////

        public Source_ViewModel(Source ruleSource)
        {
            Init(ruleSource);
        }

        public Source_ViewModel()
        {
            // A blank form starts from a new source created with the private-user creator type.
            Init(new Source(Source.CreatorType.Private_User));
        }

        private void Init(Source source)
        {
            this.Source = source;
            // Last access stays unknown until hit statistics are copied in.
            Date_LastAccessed = null;
        }

        #endregion

        //////////////////////////
        #region An ICloneable-Interface Member
        //////////////////////////

        public object Clone()
        {
            // MemberwiseClone copies Hits and Date_LastAccessed. Source is then replaced by
            // Source.Clone(); if that result is not a Source, the as-cast leaves it null. The
            // schedule, which the wizard's combo edits, gets its own object.
            Source_ViewModel sourceVM = (Source_ViewModel)this.MemberwiseClone();
            sourceVM.Source = this.Source.Clone() as Source;
            sourceVM.Source.SourceSchedule = new Source.Schedule { ScheduleOccurence = this.Source.SourceSchedule.ScheduleOccurence };
            return sourceVM;
        }


        #endregion
    }
}
