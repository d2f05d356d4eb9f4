using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ZenleNix.Client.Helper
{
    /// <summary>
    /// Acts as the user logged on at the console, from a service that runs as LocalSystem: reads
    /// files with that user's rights (Impersonate/Revert) or starts a program in that user's
    /// session (RunImpersonated). Without a logged-on user, or off Windows, these answer false.
    /// </summary>
    public class ProcessExtended
    {
        private readonly string FileName;
        private readonly string Arguments;
        private readonly string WorkingDirectory;
        private IntPtr ImpersonationToken = IntPtr.Zero;

        public ProcessExtended(string fileName, string arguments, string workingDirectory)
        {
            FileName = fileName;
            Arguments = arguments;
            WorkingDirectory = workingDirectory;
        }

        private static bool GetUserToken(out IntPtr token)
        {
            token = IntPtr.Zero;
            try
            {
                return NativeMethods.WTSQueryUserToken(NativeMethods.WTSGetActiveConsoleSessionId(), out token);
            }
            catch (DllNotFoundException)
            {
                return false;
            }
            catch (EntryPointNotFoundException)
            {
                return false;
            }
        }

        public bool Impersonate()
        {
            if (!GetUserToken(out ImpersonationToken))
                return false;
            if (NativeMethods.ImpersonateLoggedOnUser(ImpersonationToken))
                return true;

            Revert();
            return false;
        }

        public void Revert()
        {
            NativeMethods.RevertToSelf();
            NativeMethods.CloseHandle(ImpersonationToken);
            ImpersonationToken = IntPtr.Zero;
        }

        /// <summary>
        /// Starts the program on the user's desktop; with wait, blocks until it ends and gives its
        /// exit code. False when the program could not be started or its exit code not read.
        /// </summary>
        public bool RunImpersonated(out uint exitCode, bool wait)
        {
            exitCode = 0;
            IntPtr userToken;
            if (!GetUserToken(out userToken))
                return false;

            IntPtr primaryToken = IntPtr.Zero;
            IntPtr environment = IntPtr.Zero;
            try
            {
                if (!NativeMethods.DuplicateTokenEx(userToken, NativeMethods.MAXIMUM_ALLOWED, IntPtr.Zero, NativeMethods.SecurityImpersonation, NativeMethods.TokenPrimary, out primaryToken)
                    || !NativeMethods.CreateEnvironmentBlock(out environment, primaryToken, false))
                    return false;

                var startupInfo = new NativeMethods.STARTUPINFO();
                startupInfo.cb = Marshal.SizeOf(startupInfo);
                startupInfo.lpDesktop = @"winsta0\default";
                NativeMethods.PROCESS_INFORMATION processInfo;
                if (!NativeMethods.CreateProcessAsUser(primaryToken, FileName, new StringBuilder("\"" + FileName + "\" " + Arguments), IntPtr.Zero, IntPtr.Zero, false, NativeMethods.CREATE_UNICODE_ENVIRONMENT, environment, WorkingDirectory, ref startupInfo, out processInfo))
                {
                    Log.Error("Could not start {0}: error {1}", FileName, Marshal.GetLastWin32Error());
                    return false;
                }

                try
                {
                    if (!wait)
                        return true;
                    using (ProcessWaitHandle waitHandle = new ProcessWaitHandle(processInfo.hProcess))
                        waitHandle.WaitOne();
                    return NativeMethods.GetExitCodeProcess(processInfo.hProcess, out exitCode);
                }
                finally
                {
                    NativeMethods.CloseHandle(processInfo.hThread);
                    NativeMethods.CloseHandle(processInfo.hProcess);
                }
            }
            finally
            {
                if (environment != IntPtr.Zero)
                    NativeMethods.DestroyEnvironmentBlock(environment);
                if (primaryToken != IntPtr.Zero)
                    NativeMethods.CloseHandle(primaryToken);
                NativeMethods.CloseHandle(userToken);
            }
        }
    }
}
