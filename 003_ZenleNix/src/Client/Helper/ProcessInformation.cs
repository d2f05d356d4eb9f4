namespace ZenleNix.Client.Helper
{
    public static class ProcessInformation
    {
        /// <summary>
        /// Full path of the executable of a running process; throws when the process is gone or
        /// its path cannot be read.
        /// </summary>
        public static string GetExecutablePath(int pid)
        {
            using (System.Diagnostics.Process process = System.Diagnostics.Process.GetProcessById(pid))
            {
                return process.MainModule.FileName;
            }
        }
    }
}
