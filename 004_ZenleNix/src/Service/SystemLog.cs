using System;
using ZenleNix.Client;
using ZenleNix.Client.SQL;

namespace ZenleNix.Service
{
    /// <summary>
    /// Service starts and stops and power events, as rows of the system database that
    /// SystemStats reads back. A failed write is only logged, so it never stops the service.
    /// </summary>
    public static class SystemLog
    {
        public static void ServiceStarted(DateTime sstart)
        {
            Write(writer => writer.InsertServiceStart(sstart), "ServiceStarted");
        }

        public static void ServiceStopped(DateTime sstop, string stopCause = "Stop")
        {
            Write(writer => writer.InsertServiceStop(sstop, stopCause), "ServiceStopped");
        }

        public static void PowerResume(string status)
        {
            Write(writer => writer.InsertPowerResume(DateTime.Now, status), "PowerResume");
        }

        public static void PowerSuspend(string status)
        {
            Write(writer => writer.InsertPowerSuspend(DateTime.Now, status), "PowerSuspend");
        }

        static void Write(Action<SystemDB_Writer> insert, string what)
        {
            try
            {
                using (var writer = new SystemDB_Writer())
                {
                    insert(writer);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "SystemLog: {0} not written", what);
            }
        }
    }
}
