using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace ZenleNix.Client
{
    /// <summary>
    /// The system proxy of WinINet, kept in the Internet Settings of the registry. EnableProxy
    /// points it at the ZenleNix listener and DisableProxy switches it off. With
    /// SetProxySystemWide the machine's settings are written and per-user settings are turned off
    /// by policy; otherwise the settings of the user the program runs as.
    /// </summary>
    public class WindowsProxySettings
    {
        const string INTERNET_SETTINGS = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";
        const string INTERNET_SETTINGS_POLICY = @"Software\Policies\Microsoft\Windows\CurrentVersion\Internet Settings";
        const int INTERNET_OPTION_REFRESH = 37;
        const int INTERNET_OPTION_SETTINGS_CHANGED = 39;

        string Host;
        int HttpPort;
        int FtpPort;

        public WindowsProxySettings(string host, int httpPort, int ftpPort)
        {
            Host = host;
            HttpPort = httpPort;
            FtpPort = ftpPort;
        }

        public void EnableProxy()
        {
            if (Config.Settings.SetProxySystemWide)
            {
                using (RegistryKey policy = Registry.LocalMachine.CreateSubKey(INTERNET_SETTINGS_POLICY))
                {
                    policy.SetValue("ProxySettingsPerUser", 0, RegistryValueKind.DWord);
                }
            }
            Write(SettingsRoot, true, ToString());
        }

        public void DisableProxy()
        {
            Write(SettingsRoot, false, null);
        }

        /// <summary>
        /// Switches the proxy off for the user and for the machine; with removeProxyServer the
        /// stored proxy addresses are deleted as well.
        /// </summary>
        public void ResetProxy(bool removeProxyServer)
        {
            Write(Registry.CurrentUser, false, removeProxyServer ? "" : null);
            Write(Registry.LocalMachine, false, removeProxyServer ? "" : null);
        }

        /// <summary>
        /// The ProxyServer value: "host:port" for all protocols, or one entry per protocol, the
        /// FTP entry only with an FTP port.
        /// </summary>
        public override string ToString()
        {
            string http = Host + ":" + HttpPort;
            if (Config.Settings.UseSameProxyForAllProtocols)
                return http;
            return "http=" + http + ";https=" + http + (FtpPort != 0 ? ";ftp=" + Host + ":" + FtpPort : "");
        }

        static RegistryKey SettingsRoot
        {
            get { return Config.Settings.SetProxySystemWide ? Registry.LocalMachine : Registry.CurrentUser; }
        }

        /// <summary>
        /// A null server leaves ProxyServer as it is, an empty one deletes it.
        /// </summary>
        static void Write(RegistryKey root, bool enable, string server)
        {
            using (RegistryKey key = root.CreateSubKey(INTERNET_SETTINGS))
            {
                key.SetValue("ProxyEnable", enable ? 1 : 0, RegistryValueKind.DWord);
                if (server == "")
                    key.DeleteValue("ProxyServer", false);
                else if (server != null)
                    key.SetValue("ProxyServer", server);
            }
            NotifySettingsChanged();
        }

        /// <summary>
        /// Tells running programs to read the proxy settings again; without WinINet (not on
        /// Windows) they read them at their next start.
        /// </summary>
        static void NotifySettingsChanged()
        {
            try
            {
                InternetSetOption(IntPtr.Zero, INTERNET_OPTION_SETTINGS_CHANGED, IntPtr.Zero, 0);
                InternetSetOption(IntPtr.Zero, INTERNET_OPTION_REFRESH, IntPtr.Zero, 0);
            }
            catch (Exception ex)
            {
                Log.Debug("InternetSetOption not available: {0}", ex.Message);
            }
        }

        [DllImport("wininet.dll", SetLastError = true)]
        static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);
    }
}
