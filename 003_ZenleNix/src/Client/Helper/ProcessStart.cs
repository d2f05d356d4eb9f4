using System.ComponentModel;
using System.Diagnostics;
using System.Linq;

namespace ZenleNix.Client.Helper
{
    public static class ProcessStart
    {
        /// <summary>
        /// Starts the running program once more with the given arguments, elevated through the
        /// Windows consent prompt when runAsAdmin is set. False when it could not be started, also
        /// when the user declines the prompt.
        /// </summary>
        public static bool StartApp(bool runAsAdmin, string[] args)
        {
            var info = new ProcessStartInfo(Product.ExecutablePath, string.Join(" ", args.Select(p => "\"" + p + "\"")));
            info.UseShellExecute = true;
            if (runAsAdmin)
                info.Verb = "runas";

            try
            {
                return Process.Start(info) != null;
            }
            catch (Win32Exception ex)
            {
                Log.Warning(ex);
                return false;
            }
        }
    }
}
