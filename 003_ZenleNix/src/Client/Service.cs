/*
 * Wraps a Windows service controller for one fixed service name so callers can query and change
 * its startup mode, check whether it is running, and start, stop or restart it. Every operation
 * swallows exceptions, so failures show up only as a false, a Boot sentinel or nothing happening.
 * Start, Stop and Restart wait at most two seconds for the target status, then tell SystemStats to
 * record the start or stop time.
 */
using System;
using System.ServiceProcess;

namespace ZenleNix.Client
{
    public class Service : IDisposable
    {
        /// <summary>
        /// Each single wait in Start and Stop uses this budget, and Restart splits it across its
        /// stop and start phases.
        /// </summary>
        private const long timeoutMilliseconds = 2000;
        private ServiceController sc = null;
        private TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);
        private bool disposed = false;

        public Service()
        {
            // If construction fails, sc stays null, and each member then either checks for null or
            // relies on its catch.
            try { sc = new ServiceController("OOWCSVC"); }
            catch { }
        }

        #region IDisposable Members
        ~Service()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed) return;
            if (disposing)
            {
                try { sc.Dispose(); }
                catch { }
            }
            disposed = true;
        }
        #endregion
        public ServiceStartMode StartupType
        {
            get
            {
                // A null sc throws here, is caught, and the getter returns Boot.
                try { if (sc.ServiceName != null) return ServiceHelper.GetStartMode(sc); }
                catch { }
                // Boot is never valid in the setter, so it serves as a "could not read" sentinel.
                return ServiceStartMode.Boot;
            }
            set
            {
                if (!(value == ServiceStartMode.Automatic || value == ServiceStartMode.Manual || value == ServiceStartMode.Disabled)) throw new Exception("The valid values are Automatic, Manual or Disabled");
                // Reads the current mode first and skips the change when it already matches.
                try { if (sc.ServiceName != null) { if (StartupType != value) ServiceHelper.ChangeStartMode(sc, value); } }
                catch { }
            }
        }
        public bool IsRunning
        {
            get
            {
                if (sc == null) return false;
                try
                {
                    sc.Refresh();
                    return sc.Status == ServiceControllerStatus.Running;
                }
                catch { return false; }
            }
        }
        public void Start()
        {
            try
            {
                if (sc == null) return;
                sc.Start();
                sc.WaitForStatus(ServiceControllerStatus.Running, timeout);
                // If the wait times out it throws, so the start time is recorded only after the
                // service really reached Running.
                SystemStats.RefreshServiceStartTime();
            }
            catch { }
        }
        public void Stop()
        {
            try
            {
                if (sc == null) return;
                sc.Stop();
                sc.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                SystemStats.RefreshServiceStopTime();
            }
            catch { }
        }
        public void Restart()
        {
            try
            {
                int dwStartTickCount = Environment.TickCount;

                // A stopped service is only started; Stop would throw on it.
                sc.Refresh();
                if (sc.Status != ServiceControllerStatus.Stopped)
                {
                    sc.Stop();
                    sc.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                    SystemStats.RefreshServiceStopTime();
                }
                int dwStopTickCount = Environment.TickCount;

                // The start wait gets what is left of the budget, so if stopping took 500 ms, the
                // start wait is 1500 ms.
                TimeSpan TimeOut = TimeSpan.FromMilliseconds(timeoutMilliseconds - (dwStopTickCount - dwStartTickCount));
                sc.Start();
                sc.WaitForStatus(ServiceControllerStatus.Running, TimeOut);
                SystemStats.RefreshServiceStartTime();
            }
            catch { }
        }
    }
}
