using System.Reflection;

namespace ZenleNix.Client
{
    /// <summary>
    /// Facts about the running program (DORLADEX.exe, VALVIVEL.exe or TORRIRIO.exe), taken from
    /// its entry assembly.
    /// </summary>
    public static class Product
    {
        static Assembly EntryAssembly
        {
            // A host that runs no entry assembly (a test runner) gives this library instead.
            get { return Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly(); }
        }

        public static string Version
        {
            get { return EntryAssembly.GetName().Version.ToString(); }
        }

        /// <summary>
        /// Full path of the running program's executable file.
        /// </summary>
        public static string ExecutablePath
        {
            get { return EntryAssembly.Location; }
        }
    }
}
