/*
 * Starts the control center: it sets up logging, configuration, culture and globals, checks that
 * both databases exist, then parses the command line. Service start, service stop and proxy reset
 * arguments run their action and shut down without showing a window. Invalid arguments show a
 * message and shut down, and otherwise the main window is shown. The startup arguments are kept so
 * RestartAsAdmin can relaunch with them, and Dispose releases the main window.
 */
using System;

using System.Windows;
using System.Windows.Threading;

using ZenleNix.Client;

namespace ZenleNix.ControlCenter
{
    public partial class App : Application, IDisposable
    {
        /// <summary>
        /// Created during startup only after the database check passes, so it stays null when
        /// startup ends early.
        /// </summary>
        public MainWindow wnd;
        private bool disposed = false;
        /// <summary>
        /// Command-line arguments from startup, reused unchanged by RestartAsAdmin.
        /// </summary>
        private string[] Args;
        ~App()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Standard dispose pattern: the window is disposed only on an explicit Dispose call, never
        /// from the finalizer, and the flag turns repeated calls into no-ops. Any failure from
        /// wnd.Dispose, including a null wnd, is swallowed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }
            if (disposing)
            {
                try
                {
                    wnd.Dispose();
                }
                catch { }
            }
            disposed = true;
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Logging starts first so every later step, including the parameter error below, can
            // write to the log.
            Log.Initialize("VALVIVEL", ZenleNix.Client.Product.Version, false, false, true);
            Config.Init(false);

            Dispatcher.UnhandledException += OnDispatcherUnhandledException;

            // The UI culture is set before the display names are built, so they come out in the
            // configured language.
            Client.User_Interface.UICulture.SetCurrentCultureAtStartup(Config.GetLanguageCulture());
            UI_Elements.CultureControlCenter.InitDisplayNames();
            Globals.Init();

            // A missing database has already been reported to the user inside DatabasesExist, so
            // startup stops here before any arguments are parsed.
            if (DatabasesExist() == false)
            {
                Shutdown();
                return;
            }
            
            AppStartControlCenter appStart = new AppStartControlCenter();

            bool parametersValid = appStart.ParseParameters(e.Args);
            Args = e.Args;
            // The main window is created before the parameter check, but it is shown only if no
            // branch below shuts down.
            wnd = new MainWindow();

            if (parametersValid == false)
            {
                Log.Error("Wrong or invalid parameters: " + string.Join(" ", e.Args));
                MessageBoxEx.Show(ZenleNix.ControlCenter.Properties.Resources.Application_MayNotBeLaunchedDirectly, ZenleNix.ControlCenter.Properties.Resources.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                Shutdown();
                return;
            }

            // Each of these argument types performs one action and exits. Any other valid type
            // falls through to showing the window.
            if (appStart.Param.Type == Client.AppStartControlCenter.Parameters.ArgType.Service_Start)
            {
                Logic.ServiceHandling.StartService(true);
                Shutdown();
                return;
            }
            else if (appStart.Param.Type == Client.AppStartControlCenter.Parameters.ArgType.Service_Stop)
            {
                Logic.ServiceHandling.StopService(true);
                Shutdown();
                return;
            }
            else if (appStart.Param.Type == Client.AppStartControlCenter.Parameters.ArgType.Network_Reset_Proxy)
            {
                Logic.ServiceHandling.ResetProxy();
                Shutdown();
                return;
            }

            wnd.Show();
        }

        /// <summary>
        /// Shuts down only when StartApp returns true; when it returns false this instance keeps
        /// running.
        /// </summary>
        public void RestartAsAdmin()
        {
            if (ZenleNix.Client.Helper.ProcessStart.StartApp(true, Args))
                Shutdown();
        }

        /// <summary>
        /// Checks the rule database first, so the stats database is not checked when the rule
        /// database is missing. Each reader is disposed before returning, and the message box is
        /// shown here, so the caller only has to stop.
        /// </summary>
        private bool DatabasesExist()
        {
            using (Client.SQL.RuleDB_Reader ruleReader = new Client.SQL.RuleDB_Reader())
            {
                if (ruleReader.DatabaseExists() == false)
                {
                    //WPF app - use WPF window!
                    MessageBoxEx.Show(ZenleNix.ControlCenter.Properties.Resources.App_DatabasesExist_RuleDBMissing,
                    ZenleNix.ControlCenter.Properties.Resources.App_DatabasesExist_DBMissing_Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;                   
                }
            }

            using (Client.SQL.StatsDB_Reader statsReader = new Client.SQL.StatsDB_Reader())
            {
                if (statsReader.DatabaseExists() == false)
                {
                   MessageBoxEx.Show(ZenleNix.ControlCenter.Properties.Resources.App_DatabasesExist_StatsDBMissing,
                    ZenleNix.ControlCenter.Properties.Resources.App_DatabasesExist_DBMissing_Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;                   
                }
            }
            
            return true;
        }

        /// <summary>
        /// Errors while closing the log are ignored so the base exit handling always runs.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            try
            {
                Log.DeInitialize();
            }
            catch { }
            base.OnExit(e);
        }


        /// <summary>
        /// Shows the exception message and HResult through a localized format string. e.Handled is
        /// left false, so the exception is still treated as unhandled after the box is closed.
        /// </summary>
        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            string error = string.Format(ZenleNix.ControlCenter.Properties.Resources.Application_UnhandledException, e.Exception.Message, e.Exception.HResult);
            MessageBox.Show(error, ZenleNix.ControlCenter.Properties.Resources.Application_UnhandledException_Title, 
                MessageBoxButton.OK, 
                MessageBoxImage.Error);
        }
    }
}    
