using System;
using ZenleNix.Client;
using ZenleNix.Client.Helper;
using ZenleNix.Core;
using System.Windows.Media;
using MicroMVVM;

namespace ZenleNix.ControlCenter
{
    public class LogEntry_ViewModel : ObservableObject
    {
        #region "Variables"

        /// <summary>
        /// Guid.Empty until a rule is applied; the setter only acts when the value changes.
        /// </summary>
        private Guid _RuleGuidApplied = Guid.Empty;

        private long? _BytesIn = null;
        private long? _BytesOut = null;

        /// <summary>
        /// This is a public field, not a property, so WPF data binding cannot see it.
        /// </summary>
        public long RowID;

        private SolidColorBrush _HashedColor = null;

        private ImageSource _ProcessProgramIcon = null;

        private string _FullURIPath = null;

        #endregion

        #region "Public properties"

        /// <summary>
        /// Gets the subdomain for the logEntry
        /// </summary>
        public string SubDomain
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the Domain name for the logEntry
        /// </summary>
        public string Domain
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the last accessed path (Else "/")
        /// </summary>
        public string Path
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the date that the logEntry was last accessed by
        /// </summary>
        public DateTime LastAccessed
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the rule guid that was applied to the log entry
        /// </summary>
        public Guid RuleGuidApplied
        {
            get
            {
                return _RuleGuidApplied;
            }
            set
            {
                // The rule lookup runs only when the guid changes. If no rule matches, RulePattern
                // keeps its previous value. Neither property raises change notification.
                if (_RuleGuidApplied != value)
                {
                    // Update the rule guid
                    _RuleGuidApplied = value;

                    // Find rule
                    Core.Rule rule = Globals.Rules.FindByGuid(_RuleGuidApplied); 

                    // Set RulePattern
                    if (rule != null)
                        RulePattern = rule.Pattern;
                }
            }
        }

        /// <summary>
        /// Gets the rule pattern that was applied (based on rule guid)
        /// </summary>
        public string RulePattern
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the surfing path (This is the path the user is surfing his information from)
        /// </summary>
        public string Referrer
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the browser used
        /// </summary>
        public string UserAgent
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the port used
        /// </summary>
        public long? Port
        {
            get;
            set;
        }

        /// <summary>
        /// Action was performed on the network
        /// </summary>
        public RuleAction AccessType
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the process on the network that this request belongs to
        /// </summary>
        public ZenleNix.Core.Process Process
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the amount of bytes that where on the logEntry regarding income. Returns nothing if this is not set.
        /// </summary>
        public long? BytesIn
        {
            get
            {
                return _BytesIn;
            }
            set
            {
                // Only BytesIn and BytesOut notify bindings, and only when the value actually
                // changes; the other properties raise no notification.
                if (value != _BytesIn)
                {
                    _BytesIn = value;
                    RaisePropertyChanged("BytesIn");
                }
            }
        }

        /// <summary>
        /// Gets the amount of bytes that were on the logEntry regarding outcome. Returns nothing if this is not set.
        /// </summary>
        public long? BytesOut
        {
            get
            {
                return _BytesOut;
            }
            set
            {
                if (value != _BytesOut)
                {
                    _BytesOut = value;
                    RaisePropertyChanged("BytesOut");
                }
            }
        }

        /// <summary>
        /// Gets the header received (if any)
        /// </summary>
        public string HeaderReceived
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the header sent (if any)
        /// </summary>
        public string HeaderSent
        {
            get;
            set;
        }

        /// <summary>
        /// This is the name of the program that is associated with the logentry
        /// </summary>
        public string ProcessProductName
        {
            get
            {
                // Returns an empty string rather than null when no process is attached.
                if (Process == null)
                    return "";
                else
                    return Process.ProductName;
            }
        }

        /// <summary>
        /// Returns if the logentry should display the lock icon
        /// </summary>
        public bool ShowLockIcon
        {
            get
            {
                // A null port, or any port other than 443, shows no lock.
                return (Port == 443);
            }
        }

        /// <summary>
        /// Gets the associated color with the domain
        /// </summary>
        public SolidColorBrush HashedColor
        {
            get
            {
                // Cached on first read from the hash of Domain: bits 16-23 give red, 8-15 green
                // and 0-7 blue, and the top byte is dropped. Hash 0x12345678 gives red 0x34, green
                // 0x56, blue 0x78.
                if (_HashedColor == null)
                {
                    int hash = Domain.GetHashCode();
                    byte red = (byte)((hash & 0x00FF0000) >> 16);
                    byte green = (byte)((hash & 0x0000FF00) >> 8);
                    byte blue = (byte)(hash & 0x000000FF);

                    _HashedColor = new SolidColorBrush(System.Windows.Media.Color.FromRgb(red, green, blue));
                }
                return _HashedColor;
            }
        }

        /// <summary>
        /// Gets the icon associated with the process
        /// </summary>
        public ImageSource ProcessProgramIcon
        {
            get
            {
                // Cached once a process is attached and the conversion yields an icon. With no
                // process, nothing is cached and the check repeats on every read.
                if (_ProcessProgramIcon == null && Process != null)
                {
                    _ProcessProgramIcon = ImageConvert.PathToImageSource(Process.Path);
                }
                return _ProcessProgramIcon;
            }
        }

        /// <summary>
        /// Gets the full path (Including https or http prefix)
        /// </summary>
        public string FullURIPath
        {
            get
            {
                if (_FullURIPath == null)
                {
                    _FullURIPath = (Port == 443 ? "https://" : "http://");
                    _FullURIPath += SubDomain + "<b>" + Domain + "</b>" + Path;
                }
                return _FullURIPath;
            }
        }

        public bool IsAllowed
        {
            get
            {
                return RuleAction_Check.IsAllowed(AccessType);
            }
        }

        public bool IsBlocked
        {
            get
            {
                return RuleAction_Check.IsBlocked(AccessType);
            }
        }

        public bool IsFiltered
        {
            get
            {
                return RuleAction_Check.IsFiltered(AccessType);
            }
        }

        public bool IsNone
        {
            get
            {
                return RuleAction_Check.IsNone(AccessType);
            }
        }

        #endregion

        #region "Public methods"

        public void OpenFileInExplorer()
        {
            // Does nothing when no process is attached.
            if (Process != null)
                FileHelper.OpenFileInExplorer(Process.Path);
        }

        #endregion


        #region "Filter methods"

        /// <summary>
        /// Each disabled category drops matching entries before the text filter runs. An entry
        /// survives only if no disabled category claims it and the text filter, when set, hits.
        /// </summary>
        public bool FilterMatch(LogWatcherParameters logWatcherParams)
        {
            // Remove events that are none?
            if (!logWatcherParams.logNone)
            {
                if (RuleAction_Check.IsNone(AccessType))
                    return false;
            }

            // Remove events that are allowed?
            if (!logWatcherParams.logAllowed)
            {
                if (RuleAction_Check.IsAllowed(AccessType))
                    return false;
            }

            // Log blocked unkown domains?
            if (!logWatcherParams.logUnknownBlocked)
            {
                // BlockedUnknown is tested by exact value under its own flag; the broader
                // IsBlocked test follows under logBlocked.
                if (AccessType == RuleAction.BlockedUnknown)
                    return false;
            }

            // Log blocked domains?
            if (!logWatcherParams.logBlocked)
            {
                if (RuleAction_Check.IsBlocked(AccessType))
                    return false;
            }

            // Log filtered emmits?
            if (!logWatcherParams.logFiltered)
            {
                if (RuleAction_Check.IsFiltered(AccessType))
                    return false;
            }

            // Filter out some stuff!
            if (logWatcherParams.filter != "")
            {
                // A case-insensitive substring match in the current culture against Domain,
                // SubDomain or Path; a hit in any one of them keeps the entry. An empty filter
                // skips this step entirely.
                bool found = false;

                if (Domain.IndexOf(logWatcherParams.filter, StringComparison.CurrentCultureIgnoreCase) >= 0)
                    found = true;
                if (SubDomain.IndexOf(logWatcherParams.filter, StringComparison.CurrentCultureIgnoreCase) >= 0)
                    found = true;
                if (Path.IndexOf(logWatcherParams.filter, StringComparison.CurrentCultureIgnoreCase) >= 0)
                    found = true;

                if (!found)
                    return false;
            }
            return true;
        }


        #endregion

    }
}
