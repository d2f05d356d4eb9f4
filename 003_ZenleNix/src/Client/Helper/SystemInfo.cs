/*
 * Turns the version numbers from OperatingSystem.GetOSInfo into a WindowsVersion value. The struct
 * is read once, when the class is first used, and every property reads that cached copy. A lookup
 * that filled nothing leaves all numbers at zero and Version at Undefined.
 */
using System;

namespace ZenleNix.Client.Helper
{
  public static class SystemInfo
  {
    public enum WindowsVersion
    {
      Undefined = 0,
      Win2000 = 1,
      WinXP = 2,
      WinVista = 3,
      Win7 = 4,
      Win8 = 5,
      Win81 = 6,
      Win10_1507_Threshold1 = 7,
      /// <summary>
      /// Each Windows 10 release is one above the previous, giving 7 through 11; Win10_Newer sits
      /// apart at 121.
      /// </summary>
      Win10_1511_Threshold2 = Win10_1507_Threshold1 + 1,
      Win10_1607_Redstone1 = Win10_1511_Threshold2 + 1,
      Win10_1703_CreatorsUpdate = Win10_1607_Redstone1 + 1,
      Win10_1709_FallCreatorsUpdate = Win10_1703_CreatorsUpdate + 1,
      Win10_Newer = 121
    }

    /// <summary>
    /// The static initializer runs GetOSInfo once per process, so WMI or the API is queried only on
    /// first access.
    /// </summary>
    private static NativeMethods.OSVERSIONINFOEX osInfo = ZenleNix.Client.Helper.OperatingSystem.GetOSInfo();

    /// <summary>
    /// Return the Major version of the Windows instance.
    /// </summary>
    public static int Major
    {
      get
      {
        return osInfo.dwMajorVersion;
      }
    }
    /// <summary>
    /// Return the Minor version of the Windows instance.
    /// </summary>
    public static int Minor
    {
      get { return osInfo.dwMinorVersion; }
    }
    /// <summary>
    /// Return the Build version of the Windows instance.
    /// </summary>
    public static int Build
    {
      get { return osInfo.dwBuildNumber; }
    }

    public static WindowsVersion Version
    {
      get
      {
        switch (Major)
        {
          case 10:
            // Windows 10 releases are told apart only by build number; for example, 15063 maps to
            // Win10_1703_CreatorsUpdate, and any unlisted build such as 19045 falls to
            // Win10_Newer.
            switch (Build)
            {

              case 10240:
                return WindowsVersion.Win10_1507_Threshold1;
              case 10586:
                return WindowsVersion.Win10_1511_Threshold2;
              case 14393:
                return WindowsVersion.Win10_1607_Redstone1;
              case 15063:
                return WindowsVersion.Win10_1703_CreatorsUpdate;
              case 16299:
                return WindowsVersion.Win10_1709_FallCreatorsUpdate;
              default:
                return WindowsVersion.Win10_Newer;
            }
          case 6:
            switch (Minor)
            {
              case 3:
                return WindowsVersion.Win81;
              case 2:
                return WindowsVersion.Win8;
              case 1:
                return WindowsVersion.Win7;
              case 0:
                return WindowsVersion.WinVista;
            }
            // An unlisted minor under major 6 breaks out to Undefined.
            break;
          case 5:
            // Minor versions 1 and 2 share the WinXP result.
            switch (Minor)
            {
              case 1:
              case 2:
                //XP 64-bit Edition Version 2002 (Service Pack 1) -- http://msdn.microsoft.com/en-us/library/ms724833(VS.85).aspx
                return WindowsVersion.WinXP;
              case 0:
                return WindowsVersion.Win2000;
            }
            break;
        }
        // Reached for any major other than 10, 6 or 5, such as the zeroes from a failed lookup.
        return WindowsVersion.Undefined;
      }
    }
  }
}
