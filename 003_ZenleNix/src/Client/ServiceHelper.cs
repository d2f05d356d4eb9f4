using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.ServiceProcess;
using ZenleNix.Client.Helper;

namespace ZenleNix.Client
{
    public static class ServiceHelper
    {
        public static ServiceStartMode GetStartMode(ServiceController service)
        {
            return service.StartType;
        }

        /// <summary>
        /// Throws Win32Exception when the service control manager refuses the change.
        /// </summary>
        public static void ChangeStartMode(ServiceController service, ServiceStartMode mode)
        {
            using (SafeHandle handle = service.ServiceHandle)
            {
                if (!NativeMethods.ChangeServiceConfig(handle, NativeMethods.SERVICE_NO_CHANGE, (uint)mode, NativeMethods.SERVICE_NO_CHANGE, null, null, System.IntPtr.Zero, null, null, null, null))
                    throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }

        /// <summary>
        /// True when the program runs with administrator rights.
        /// </summary>
        public static bool IsAdministrator()
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }
    }
}
