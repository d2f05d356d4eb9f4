using System;
using NetFwTypeLib;

namespace ZenleNix.Service
{
    /// <summary>
    /// Adds programs to the authorized applications of the Windows Firewall's current profile.
    /// </summary>
    public class FirewallManager
    {
        /// <summary>
        /// Throws when the firewall cannot be reached; without its COM classes (not on Windows)
        /// that is ArgumentNullException from Activator.
        /// </summary>
        public void AuthorizeApplication(string name, string path, NET_FW_SCOPE_ scope, NET_FW_IP_VERSION_ ipVersion)
        {
            var manager = (INetFwMgr)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwMgr"));
            var application = (INetFwAuthorizedApplication)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwAuthorizedApplication"));
            application.Name = name;
            application.ProcessImageFileName = path;
            application.Scope = scope;
            application.IpVersion = ipVersion;
            application.Enabled = true;
            manager.LocalPolicy.CurrentProfile.AuthorizedApplications.Add(application);
        }
    }
}
