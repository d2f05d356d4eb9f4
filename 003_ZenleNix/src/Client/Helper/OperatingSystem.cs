/*
 * Reports facts about the running Windows instance: version and product data, last boot time,
 * bitness and the portable-OS registry flag. The WMI queries read only the first
 * Win32_OperatingSystem object. GetOSInfo falls back to GetVersionEx when WMI throws, and IsServer
 * builds on its result. Failures are logged and turned into default values rather than passed to
 * the caller.
 */
using System;
using System.Linq;
using System.Management;
using Microsoft.Win32;

using System.Security.Principal;

namespace ZenleNix.Client.Helper
{
  public static class OperatingSystem
  {
    /// <summary>
    /// Read Information from WMI. If this fails, we use a pinvoke to Windows API.
    /// We avoid any invalid cast exception, because if there is an malformed entry in WMI
    /// it maybe faulty.
    /// </summary>
    /// <returns></returns>
    internal static NativeMethods.OSVERSIONINFOEX GetOSInfo()
    {
      var osInfo = new NativeMethods.OSVERSIONINFOEX();
      // The size field is set first because GetVersionEx reads it to know which structure layout
      // it was given; every return path still carries it.
      osInfo.dwOSVersionInfoSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(NativeMethods.OSVERSIONINFOEX));
      try
      {
        using (ManagementObjectSearcher win32OSInfo = new ManagementObjectSearcher("Select * from Win32_OperatingSystem"))
        using (ManagementObjectCollection osCollection = win32OSInfo.Get())
        foreach (ManagementObject os in osCollection)
        {
          // Version parses the dotted WMI string, so "10.0.19045" yields Major 10, Minor 0, Build
          // 19045.
          Version version = new Version(os["Version"].ToString());
          osInfo.dwMajorVersion = version.Major;
          osInfo.dwMinorVersion = version.Minor;
          osInfo.dwBuildNumber = version.Build;
          osInfo.dwPlatformId = 2; //dont rely on this information
          // A missing property becomes an empty string or zero instead of throwing.
          osInfo.szCSDVersion = (os["CSDVersion"] != null) ? os["CSDVersion"].ToString() : string.Empty;
          osInfo.wServicePackMajor = (os["ServicePackMajorVersion"] != null) ? Convert.ToInt16(os["ServicePackMajorVersion"]) : Convert.ToInt16(0);
          osInfo.wServicePackMinor = (os["ServicePackMinorVersion"] != null) ? Convert.ToInt16(os["ServicePackMinorVersion"]) : Convert.ToInt16(0);
          osInfo.wSuiteMask = (os["SuiteMask"] != null) ? Convert.ToInt16(os["SuiteMask"]) : Convert.ToInt16(0);
          osInfo.wProductType = (os["ProductType"] != null) ? Convert.ToByte(os["ProductType"]) : Convert.ToByte(0);
          return osInfo;
        }
      }
      catch (Exception e)
      { // Cant access WMI? Try pInvoke.
        Log.Warning(e);
        if (!NativeMethods.GetVersionEx(ref osInfo))
        { //Cant access WinAPI? Give up and return no information
          return osInfo;
        }
      }
      // If WMI returns no objects, or both sources fail, the struct comes back with only its size
      // and any fields already set.
      return osInfo; 
    }


    public static bool IsServer()
    {
      // Any product type other than the workstation value counts as a server.
      return !(GetOSInfo().wProductType == NativeMethods.VER_NT_WORKSTATION);
    }

    public static TimeSpan GetTimeSinceBootUp()
    {
      // Defaults to now, so a failed query gives a span of about zero.
      var dt = DateTime.Now;
      try
      {
        using (var searcher = new ManagementObjectSearcher("SELECT LastBootUpTime FROM Win32_OperatingSystem"))
        {
          foreach (var os in searcher.Get().Cast<ManagementObject>())
          {
            dt = ManagementDateTimeConverter.ToDateTime(os["LastBootUpTime"].ToString());
            break;
          }
        }
      }
      catch (Exception e)
      {
        Log.Error(e);
      }

      // Both sides are converted to UTC so local offsets cancel; a boot two hours ago yields
      // 02:00:00.
      return DateTime.Now.ToUniversalTime() - dt.ToUniversalTime();
    }
    public static bool Is64Bit()
    {
      return Environment.Is64BitOperatingSystem;
    }

    public static bool IsPortable()
    {
      object value;
      // OpenSubKey returns null when the key is absent, and GetValue would then throw.
      using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control"))
        value = key.GetValue(@"portableOperatingSystem");

      // True only when the value exists and is the integer 1; a value of another type makes the
      // cast throw.
      return value != null && (int)value == 1;
    }

    public static DateTime LastBootUpTime()
    {
      try
      {

        using (ManagementObjectSearcher win32OperatingSystem = new ManagementObjectSearcher("Select * from Win32_OperatingSystem"))
        using (ManagementObjectCollection osCollection = win32OperatingSystem.Get())
        foreach (ManagementObject os in osCollection)
        {
          return ManagementDateTimeConverter.ToDateTime(os["LastBootUpTime"].ToString());
        }
      }
      catch (Exception e)
      {
        Log.Warning(e);
        // Both a failure and an empty result return default(DateTime), the year-1 minimum.
        return new DateTime();
      }
      return new DateTime();
    }
    
  }
}
