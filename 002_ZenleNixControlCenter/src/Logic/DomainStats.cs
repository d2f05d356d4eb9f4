using System;
using System.Linq;
using System.Windows.Media;
using ZenleNix.Core;

namespace ZenleNix.ControlCenter.Logic
{
    /// <summary>
    /// Contains data about a domain/subdomain that is requested
    /// </summary>
    public class DomainStats
    {
        /// <summary>
        /// Supplies the maxima that the relative properties scale against; it must not be null when
        /// those properties are read.
        /// </summary>
        private DomainStatsList ParentList;
        private SolidColorBrush _HashedColor;
        private ZenleNix.Core.Process _Process;
        private ImageSource _ProgramIcon;

        public enum GroupBy
        {
            Domain = 0,
            Host = Domain,
            Subdomain = 1,
            Process = 2,
            Time = 3
        }

        public DomainStats(DomainStatsList parentList)
        {
            this.ParentList = parentList;
        }

        /// <summary>
        /// Gets the process guid
        /// </summary>
        public Guid? ProcessGuid = null;

        #region "Display properties"

        /// <summary>
        /// Only port 443 shows the lock; every other port shows none, whatever protocol it carries.
        /// </summary>
        public bool ShowLockIcon
        {
            get
            {
                return (Port == 443);
            }
        }

        /// <summary>
        /// Gets the color of that is associated with the path
        /// </summary>
        public SolidColorBrush HashedColor
        {
            get
            {
                // Built once from the hash of Domain and cached, so a later change to Domain keeps
                // the old color. Bits 16-23 give red, 8-15 green and 0-7 blue; the top byte is
                // dropped and the color is opaque. For hash 0x12345678: red 0x34, green 0x56, blue
                // 0x78.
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
        /// Gets the associated process
        /// </summary>
        private ZenleNix.Core.Process Process
        {
            get
            {
                // Looked up once per instance. A guid missing from the process list gets a
                // placeholder with an empty path and the unknown-process name. The placeholder is
                // cached too, so the lookup is not repeated.
                if (_Process == null && ProcessGuid != null)
                {
                    _Process = Client.Globals.Processes.Find((System.Guid)ProcessGuid);
                    if (_Process == null)
                    {
                        _Process = new Core.Process("", ZenleNix.ControlCenter.Properties.Resources.GetDomainStats_UnknownProcess, "", new Version());
                    }
                }

                return _Process;
            }
        }

        /// <summary>
        /// Gets the process name (from executable properties)
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (Process != null)
                    return Process.ProductName;
                else
                    return "";
            }
        }

        /// <summary>
        /// Gets the path to the executable
        /// </summary>
        public string ProcessPath
        {
            get
            {
                if (Process != null)
                    return Process.Path;
                else
                    return "";
            }
        }

        /// <summary>
        /// Gets the icon associated with the process
        /// </summary>
        public ImageSource ProgramIcon
        {
            get
            {
                // An empty path, as the placeholder has, yields no icon. A null result from the
                // conversion is not cached, so the conversion is tried again on every read.
                if (_ProgramIcon == null)
                {
                    if (Process != null && Process.Path != "")
                        _ProgramIcon = Client.ImageConvert.PathToImageSource(Process.Path);
                }
                return _ProgramIcon;
            }
        }

        #endregion

        

        /// <summary>
        /// Gets the full path
        /// </summary>
        public string FullPath
        {
            get
            {
                // The two parts are joined with no separator added between them.
                return this.Subdomain + this.Domain;
            }
        }

        /// <summary>
        /// Gets the Domain name for the logEntry
        /// </summary>
        public string Domain { get; set; }

        /// <summary>
        /// Gets the subdomain for the logEntry
        /// </summary>
        public string Subdomain { get; set; }

        /// <summary>
        /// Gets the last access
        /// </summary>
        public DateTime? Date_LastAccessed { get; set; }

        /// <summary>
        /// Gets the amount of total requests
        /// </summary>
        public long Requests { get; set; }

        /// <summary>
        /// GET the request relative to the highest request
        /// </summary>
        public long RequestsRelative
        {
            get
            {
                // Scaled against the list maximum with integer division and floored at 1, so a row
                // never shows empty while the maximum is nonzero. For example, 3 of 400 gives
                // 300/400 = 0, which is shown as 1. A zero maximum yields 0.
                if (ParentList.MaxRequestValue != 0)
                {
                    return Math.Max(1, (100 * Requests) / ParentList.MaxRequestValue);
                }
                return 0;
            }
        }

        /// <summary>
        /// Gets the amount of bytes that where incoming
        /// </summary>
        public long BytesIn { get; set; }

        /// <summary>
        /// GET the amount of incoming data relative to max requests
        /// </summary>
        public long BytesInRelative
        {
            get
            {
                // Same scaling and floor as RequestsRelative, measured against MaxBytesInValue.
                if (ParentList.MaxBytesInValue != 0)
                {
                    return Math.Max(1, (100 * BytesIn) / ParentList.MaxBytesInValue);
                }
                return 0;
            }
        }

        /// <summary>
        /// Gets the amount of bytes that where outgoing
        /// </summary>
        public long BytesOut { get; set; }

        /// <summary>
        /// GET the amount of outgoing data relative to max request
        /// </summary>
        public long BytesOutRelative
        {
            get
            {
                // Same scaling and floor as RequestsRelative, measured against MaxBytesOutValue.
                if (ParentList.MaxBytesOutValue != 0)
                {
                    return Math.Max(1, (100 * BytesOut) / ParentList.MaxBytesOutValue);
                }
                return 0;
            }
        }

        /// <summary>
        /// Gets the port used
        /// </summary>
        public long Port { get; set; }

        /// <summary>
        /// Gets the network action allow/block
        /// </summary>
        public RuleAction AccessType { get; set; }

        /// <summary>
        /// Returns true if the compared string is equal to this object
        /// </summary>
        public bool IsEqual(DomainStats other)
        {
            // Identity is Domain plus Subdomain only; port, process, action and counters are not
            // compared.
            return (Domain == other.Domain
                && Subdomain == other.Subdomain);
        }

        /// <summary>
        /// Runs a filter
        /// </summary>
        /// <returns>True if the filter produces a hit</returns>
        public bool FilterMatch(string Filter)
        {
            // An empty filter matches every entry. Only Domain is searched, case-insensitively in
            // the current culture; Subdomain is not searched. A null Domain never matches a
            // non-empty filter.
            if (Filter.Length == 0)
                return true;

            if (Domain != null && Domain.IndexOf(Filter, StringComparison.CurrentCultureIgnoreCase) >= 0)
                return true;

            return false;
        }

    }
}
