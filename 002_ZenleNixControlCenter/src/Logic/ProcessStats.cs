using System;
using System.Diagnostics;
namespace ZenleNix.ControlCenter.Logic
{
    /// <summary>
    /// Fetches process stats of the service
    /// </summary>
    internal class ProcessStats
    {
        /// <summary>
        /// Gets the start of the service that controls RALDEVEX
        /// </summary>
        public static DateTime? GetServiceStartTime()
        {
            // Any failure, including no matching process or an unreadable start time, is reported
            // as null.
            try
            {
                // Find RALDEVEX service (as there might be multiple that the user has installed, the oldest is shown) 
                return GetStartTime("OOWCSVC");
            }
            catch 
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the start time of the process that was selected. If there is multiple (we find the older process)
        /// </summary>
        private static DateTime GetStartTime(string processName)
        {
            Process[] processes = Process.GetProcessesByName(processName);
            if (processes.Length == 0)
                throw new ApplicationException(string.Format("Process {0} is not running.", processName));

            // Starting from now means any running process replaces this value; with several
            // matches, the earliest start wins.
            DateTime earliest = DateTime.Now;
            foreach (Process process in processes)
            {
                if (process.StartTime < earliest)
                    earliest = process.StartTime;
            }

            // Return start time
            return earliest; 
        }

    }
}
