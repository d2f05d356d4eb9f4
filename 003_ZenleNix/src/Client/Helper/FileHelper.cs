using System.Diagnostics;
using System.IO;

namespace ZenleNix.Client.Helper
{
    public static class FileHelper
    {
        /// <summary>
        /// Opens Explorer with the file selected; a missing file opens nothing.
        /// </summary>
        public static void OpenFileInExplorer(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return;

            Process.Start("explorer.exe", "/select,\"" + path + "\"");
        }
    }
}
