/*
 * Runs the executable either as a Windows service or as a console installer. When a user runs it
 * with exactly one argument, "/install" or "/uninstall" registers or removes the service and the
 * exit code reports the result. Any other interactive call prints the usage text and exits with 1.
 * Without a user session it hands a single WebProService to the service control manager. Logging
 * is initialized first and closed from the ProcessExit handler, so every exit path flushes it.
 */
using System;
using System.Configuration.Install;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using Microsoft.Win32;
using ZenleNix.Client;

namespace ZenleNix.Service
{
  static class Program
  {
    public static bool IsInteractive = false;


    static int Main(string[] args)
    {
      try
      {
        // The handler is attached before logging starts, so the log is shut down on every exit,
        // including the early returns of the install branches.
        AppDomain.CurrentDomain.ProcessExit += OnProcessExit;
        Log.Initialize("DORLADEX", Product.Version);

        Log.Debug("Main started");

        var servicesToRun = new ServiceBase[] { new WebProService() };

        Log.Debug("Check User Interactive");
        if (Environment.UserInteractive)
        {
          // Zero arguments or more than one skip the switch and fall straight to the usage text.
          if (args.Length == 1)
          {
            // Lower-casing makes "/INSTALL" and "/Install" match the same case.
            switch (args[0].ToLowerInvariant())
            {
              case "/install":
                Log.Info("Installing service");
                return InstallService();
              case "/uninstall":
                Log.Info("Uninstalling service");
                return UninstallService();
              default:
                Log.Info("Argument not recognized: {0}", args[0]);
                Console.WriteLine("Argument not recognized: {0}", args[0]);
                Console.WriteLine();
                break;
            }
          }
          DisplayUsage();
          return 1;
        }

        Log.Info("Starting service");
        // Blocks until every service in the array has stopped; only then does Main return 0.
        ServiceBase.Run(servicesToRun);

        return 0;
      }
      catch
      {
        // Catches any exception from setup or from the service run and turns it into exit code 1.
        Log.Error("Severe Error - Service will terminate");

        return 1;
      }

    }

    static void OnProcessExit(object sender, EventArgs e)
    {
      Log.DeInitialize();
    }

    /// <summary>
    /// Starts and stops services without the service control manager by calling the protected
    /// OnStart and OnStop through reflection. It waits a fixed 300000 ms, five minutes, between the
    /// two.
    /// </summary>
    static int RunInteractive(ServiceBase[] servicesToRun)
    {
      Log.Debug("Service running in interactive mode.");

      var onStartMethod = typeof(ServiceBase).GetMethod("OnStart", BindingFlags.Instance | BindingFlags.NonPublic);
      foreach (var service in servicesToRun)
      {
        Log.Debug("Starting {0}...", service.ServiceName);
        // OnStart takes one string[] parameter, so the empty argument array is wrapped in the
        // object[] that Invoke expects.
        onStartMethod.Invoke(service, new object[] { new string[] { } });
        Log.Debug("Started");
      }


      Console.WriteLine("Press any key to stop the services and end the process...");

      Thread.Sleep(300000);
      var onStopMethod = typeof(ServiceBase).GetMethod("OnStop", BindingFlags.Instance | BindingFlags.NonPublic);
      foreach (var service in servicesToRun)
      {
        Log.Debug("Stopping {0}...", service.ServiceName);
        // OnStop has no parameters, so null is passed as the argument list.
        onStopMethod.Invoke(service, null);
        Log.Debug("Stopped");
      }
      Log.Debug("All services stopped.");

      Thread.Sleep(1000);
      return 0;
    }

    static void DisplayUsage()
    {
      Console.WriteLine("USAGE: {0} [/install|/uninstall]", "DORLADEX.EXE");
      Console.WriteLine("/install:   Install service");
      Console.WriteLine("/uninstall: Uninstall service");
      Console.WriteLine();
    }

    /// <summary>
    /// Returns 0 on success, the inner Win32Exception's NativeErrorCode when the installer reports
    /// one, and -1 for any other failure. ManagedInstallerClass runs the installer classes found in
    /// this assembly.
    /// </summary>
    static int InstallService()
    {
      var kartinaService = new WebProService();
      try
      {
        kartinaService.InstallService();

        ManagedInstallerClass.InstallHelper(new[] { Assembly.GetExecutingAssembly().Location });
      }
      catch (Exception exc)
      {
        // A Win32Exception inside the install error is reported as "already installed", and its
        // NativeErrorCode becomes the exit code.
        if (exc.InnerException != null)
          if (exc.InnerException.GetType() == typeof(System.ComponentModel.Win32Exception))
          {
            var win32Exc = exc.InnerException as System.ComponentModel.Win32Exception;
            Console.WriteLine("Error(0x{0:X}): Service already installed!", win32Exc.NativeErrorCode);

            return win32Exc.NativeErrorCode;
          }

        Console.WriteLine(exc.ToString());

        return -1;
      }

      return 0;
    }

    static int UninstallService()
    {
      var kartinaService = new WebProService();
      try
      {
        kartinaService.UninstallService();
        // The "/u" flag makes InstallHelper run the assembly's installers in uninstall mode.
        ManagedInstallerClass.InstallHelper(new[] { "/u", Assembly.GetExecutingAssembly().Location });
      }
      catch (Exception exc)
      {
        // A Win32Exception inside the uninstall error is reported as "not installed", and its
        // NativeErrorCode becomes the exit code.
        if (exc.InnerException != null && exc.InnerException.GetType() == typeof(System.ComponentModel.Win32Exception))
        {
          var win32Exc = exc.InnerException as System.ComponentModel.Win32Exception;
          Console.WriteLine("Error(0x{0:X}): Service not installed!", win32Exc.NativeErrorCode);

          return win32Exc.NativeErrorCode;
        }

        Console.WriteLine(exc.ToString());

        return -1;
      }

      return 0;
    }

  }
}
