using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Loopback
{
    /// <summary>
    /// The app containers (store apps such as Edge) and their loopback exemptions, read and
    /// written through the network isolation functions of FirewallAPI.dll (Windows 8 and later).
    /// </summary>
    public class LoopUtil
    {
        public class AppContainer
        {
            public string appContainerName;
            public SecurityIdentifier appContainerSid;
            /// <summary>
            /// True when the container may connect to the loopback address.
            /// </summary>
            public bool LoopUtil;
        }

        public List<AppContainer> Apps = new List<AppContainer>();

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct INET_FIREWALL_APP_CONTAINER
        {
            public IntPtr appContainerSid;
            public IntPtr userSid;
            public string appContainerName;
            public string displayName;
            public string description;
            public uint capabilityCount;
            public IntPtr capabilities;
            public uint binaryCount;
            public IntPtr binaries;
            public string workingDirectory;
            public string packageFullName;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct SID_AND_ATTRIBUTES
        {
            public IntPtr Sid;
            public uint Attributes;
        }

        [DllImport("FirewallAPI.dll")]
        static extern uint NetworkIsolationEnumAppContainers(uint flags, out uint count, out IntPtr appContainers);

        [DllImport("FirewallAPI.dll")]
        static extern uint NetworkIsolationFreeAppContainers(IntPtr appContainers);

        [DllImport("FirewallAPI.dll")]
        static extern uint NetworkIsolationGetAppContainerConfig(out uint count, out IntPtr appContainerSids);

        [DllImport("FirewallAPI.dll")]
        static extern uint NetworkIsolationSetAppContainerConfig(uint count, SID_AND_ATTRIBUTES[] appContainerSids);

        /// <summary>
        /// Apps stays empty when the containers cannot be read.
        /// </summary>
        public LoopUtil()
        {
            uint count;
            IntPtr sids;
            var exempted = new List<SecurityIdentifier>();
            if (NetworkIsolationGetAppContainerConfig(out count, out sids) == 0)
            {
                for (int i = 0; i < count; i++)
                {
                    var entry = (SID_AND_ATTRIBUTES)Marshal.PtrToStructure(sids + i * Marshal.SizeOf(typeof(SID_AND_ATTRIBUTES)), typeof(SID_AND_ATTRIBUTES));
                    exempted.Add(new SecurityIdentifier(entry.Sid));
                }
            }

            IntPtr containers;
            if (NetworkIsolationEnumAppContainers(0, out count, out containers) != 0)
                return;
            try
            {
                for (int i = 0; i < count; i++)
                {
                    var container = (INET_FIREWALL_APP_CONTAINER)Marshal.PtrToStructure(containers + i * Marshal.SizeOf(typeof(INET_FIREWALL_APP_CONTAINER)), typeof(INET_FIREWALL_APP_CONTAINER));
                    var sid = new SecurityIdentifier(container.appContainerSid);
                    Apps.Add(new AppContainer { appContainerName = container.appContainerName, appContainerSid = sid, LoopUtil = exempted.Contains(sid) });
                }
            }
            finally
            {
                NetworkIsolationFreeAppContainers(containers);
            }
        }

        /// <summary>
        /// Writes the exemptions of all Apps: those with LoopUtil set may use the loopback address.
        /// </summary>
        public bool SaveLoopbackState()
        {
            var sids = Apps.Where(a => a.LoopUtil).Select(a =>
            {
                var binary = new byte[a.appContainerSid.BinaryLength];
                a.appContainerSid.GetBinaryForm(binary, 0);
                var entry = new SID_AND_ATTRIBUTES { Sid = Marshal.AllocHGlobal(binary.Length) };
                Marshal.Copy(binary, 0, entry.Sid, binary.Length);
                return entry;
            }).ToArray();
            try
            {
                return NetworkIsolationSetAppContainerConfig((uint)sids.Length, sids) == 0;
            }
            finally
            {
                foreach (var entry in sids)
                    Marshal.FreeHGlobal(entry.Sid);
            }
        }
    }
}
