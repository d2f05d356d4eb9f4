/*
 * Windows service that sets up a local filtering proxy and redirects the system's web traffic
 * through it. OnStart loads configuration and the rule and stats databases. It then ensures a
 * firewall rule for the executable, enables Edge loopback, points the Windows proxy setting at the
 * local listener, starts the listener and watches the database files for changes. OnStop and
 * OnShutdown reverse this: the system proxy is switched off first, then the listeners stop,
 * loopback is disabled and stats logging ends. StopProxy relies on the two fields that StartProxy
 * sets.
 */
using System;
using System.Configuration.Install;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ZenleNix.Client;
using ZenleNix.Client.Database;
using ZenleNix.Client.SQL;
using ZenleNix.Service.User_Interaction;

namespace ZenleNix.Service
{
  public class WebProService : ServiceBase
  {

    #region Data Elements

    /// <summary>
    /// Holds the system proxy settings that point at the local listener. It is replaced each time
    /// _StartProxy moves to another port, and DisableProxy is called on it when the service stops
    /// or is uninstalled.
    /// </summary>
    WindowsProxySettings windowsProxySettings;
    /// <summary>
    /// Created in StartProxy and set to null once StopProxy has stopped its listeners.
    /// </summary>
    ZenleNixProxy proxy;
    System.ComponentModel.IContainer components;

    #endregion

    #region General Public Methods

    /// <summary>
    /// These flags make the service control manager deliver power, shutdown and stop requests to
    /// the overrides below.
    /// </summary>
    public WebProService()
    {
      InitializeComponent();

      CanHandlePowerEvent = true;         // enables sleep and hibernate usage
      CanShutdown = true;                   // for herds of shutting downs
      CanStop = true;                            // ... and for a better feeling as well
    }
    #endregion

    #region Callback

    /// <summary>
    /// Rebuilds Globals on a new thread so the file watcher's callback returns at once. Marking the
    /// thread as background keeps it from holding the process open.
    /// </summary>
    void RuleDatabaseHasChanged_Callback()
    {
      new Thread(() =>
                   {
                     Thread.CurrentThread.IsBackground = true;
                     Globals.Init();

                   }).Start();

    }

    void SystemDatabaseHasChanged_Callback()
    {
    }


    #endregion

    #region Service Control Manager - Methods

    void ImportRemoteSources()
    {
    }

    /// <summary>
    /// Looks for an existing firewall rule whose ApplicationName equals this executable's path. The
    /// comparison is an exact, case-sensitive string match. If no rule matches, the application is
    /// authorized for all scopes and both IP versions. It returns false on any exception, including
    /// failure to create the COM policy object.
    /// </summary>
    bool CreateFirewallRule()
    {
      try
      {
        var exefilePath = Product.ExecutablePath;
        //Create the policy object that represents the Windows Firewall
        var firewallPolicyType = Type.GetTypeFromProgID("HNetCfg.FwPolicy2");
        // The cast queries the COM object for INetFwPolicy2, whose Rules property provides the
        // rule collection.
        var firewallPolicy = (NetFwTypeLib.INetFwPolicy2)Activator.CreateInstance(firewallPolicyType);

        //Retrieve a list of all existing rules
        NetFwTypeLib.INetFwRules existingRules = firewallPolicy.Rules;

        NetFwTypeLib.INetFwRule zenleNixRule = null;
        // First throws when no rule matches the executable path; the empty catch turns that into
        // "no rule yet" by leaving zenleNixRule null.
        try
        {
          //Look whether the rule already exists
          zenleNixRule = existingRules.OfType<NetFwTypeLib.INetFwRule>().Where(x => x.ApplicationName == exefilePath).First();
        }
        catch
        {

        }
        if (zenleNixRule == null)
        {
          Log.Info("Creating rule for local firewall to allow access web");
          var firewallManager = new FirewallManager();
          firewallManager.AuthorizeApplication("O&O WireCutter", //ApplicationName
                                             exefilePath,        //FullyQualifiedPath
                                             NetFwTypeLib.NET_FW_SCOPE_.NET_FW_SCOPE_ALL, //Scope
                                             NetFwTypeLib.NET_FW_IP_VERSION_.NET_FW_IP_VERSION_ANY);//IpVersion
        }
        return true;
      }
      catch
      {
        return false;
      }
    }

    void RunMessagePump()
    {
      Log.Debug("Starting message pump");
      Application.Run(new HiddenForm());
    }

    /// <summary>
    /// Runs in three stages with different failure handling. A database or Globals failure is
    /// rethrown, so the service fails to start. Configuration, firewall and loopback errors are
    /// only logged. Errors from the proxy and the file watchers are also only logged, so the
    /// service keeps running.
    /// </summary>
    protected override void OnStart(String[] args)
    {
      // The time is taken before any setup work, so the start log shows when the start was
      // requested.
      var sstart = DateTime.Now;

      base.OnStart(args);

      Config.Init(true);

      SystemLog.ServiceStarted(sstart: sstart);

      // Lets the static Regex methods cache up to 1000 parsed patterns instead of the default 15.
      Regex.CacheSize = 1000;

      //Load Rules DB
      using (var ruleDB = new RuleDB_Writer())
      {
        ruleDB.Init();
      }

      try
      {
        // Init Stats DB
        var db = new StatsDB_Writer();
        db.Init();

        //Start DB extending logging 
        StatsDB.Logger.Init();

        Log.Debug("Init Globals");
        Globals.Init();
      }
      catch
      {
        Log.Error("Problem while initializing data structures");

        // Rethrowing lets the service control manager see the start as failed.
        throw;
      }


      try
      {
        // Must run before StartProxy, which reads ServiceConfig.Host and HttpPort.
        ServiceConfig.Init(false);

        // Firewall
        if (!CreateFirewallRule())
        {
          Log.Error("Problem while creating firewall rule");
        }

        // Turned off again in CleanUp.
        NetworkIsolation.SetEdgeLoopback(true);


      }
      catch (Exception ex)
      {
        Log.Error(ex, "Initializing start failed");
      }

      try
      {
        // Start Proxy
        StartProxy();
        Log.Info("Proxy successfully started");


        // Watch for system db file modification
        Log.Debug("Setting up watcher for system DB");
        SystemDB_Writer.FileWatcher.Init(SystemDB_Base.Path, SystemDB_Base.Filename, SystemDatabaseHasChanged_Callback);

        Log.Debug("Setting up watcher for rule DB");
        //Watch for rule db file modification
        RuleDB_Writer.FileWatcher.Init(RuleDB_Base.Path, RuleDB_Base.Filename, RuleDatabaseHasChanged_Callback, FileWatcher.FileWatcherType.WhiteGreyBlackListsDB, 2000);

        // import remote sources if enabled
        ImportRemoteSources();
      }
      catch (Exception ex)
      {
        Log.Error(ex, "Starting Proxy failed");
      }

    }



    /// <summary>
    /// The Windows proxy setting is pointed at Host and HttpPort before the listener starts. If
    /// binding fails, _StartProxy either re-points it at a new port or switches it off.
    /// </summary>
    protected void StartProxy()
    {
      Log.Debug("StartProxy: Configure Windows Proxy Settings");
      windowsProxySettings = new WindowsProxySettings(ServiceConfig.Host, ServiceConfig.HttpPort, 0);
      windowsProxySettings.EnableProxy();

      proxy = new ZenleNixProxy();
      _StartProxy();
    }

    /// <summary>
    /// Retries at most maxRetryCount times, 10 by default, so 11 bind attempts in all; any other
    /// socket error, or the last AddressAlreadyInUse, switches the system proxy off and is rethrown.
    /// </summary>
    void _StartProxy(int maxRetryCount = 10)
    {
      Log.Debug("StartProxyEx: maxRetryCount = {0}", maxRetryCount);
      try
      {
        Log.Debug("Starting listener...");
        proxy.StartListener(ServiceConfig.Host, ServiceConfig.HttpPort, ServiceConfig.FtpPort);
        Log.Info("Proxy globally set to {0}", windowsProxySettings.ToString());
      }
      catch (System.Net.Sockets.SocketException ex)
      {
        // Example: when the port is busy twice, FindNextFreeTcpPort runs twice and maxRetryCount
        // goes 10, 9, 8 before the third bind succeeds. The pre-decrement passes the reduced count
        // into the recursive call.
        if (ex.SocketErrorCode == System.Net.Sockets.SocketError.AddressAlreadyInUse && maxRetryCount > 0)
        {
          // Moves ServiceConfig to another port before the retry and points the system proxy at it.
          ServiceConfig.FindNextFreeTcpPort();
          windowsProxySettings = new WindowsProxySettings(ServiceConfig.Host, ServiceConfig.HttpPort, 0);
          windowsProxySettings.EnableProxy();

          Log.Debug("Address already in use - looking for next free tcp port...");
          _StartProxy(--maxRetryCount);
          return;
        }
        // Switches the system proxy off so it no longer points at a port with no listener, then
        // passes the error on to OnStart's catch.
        windowsProxySettings.DisableProxy();
        throw;
      }
    }

    /// <summary>
    /// The system proxy is disabled before the listeners stop, so requests stop being routed to the
    /// port before it closes.
    /// </summary>
    void StopProxy()
    {
      Log.Debug("Stopping proxy...");

      windowsProxySettings.DisableProxy();

      proxy.StopListeners();
      proxy = null;
      Log.Debug("Stopping proxy finished");
    }

    /// <summary>
    /// Stops the proxy, cleans up and calls the base class, then records the stop time in the
    /// system log.
    /// </summary>
    protected override void OnStop()
    {
      Log.Info("Stopping service by user...");

      StopProxy();

      CleanUp();

      base.OnStop();

      SystemLog.ServiceStopped(sstop: DateTime.Now);

      
      Log.Info("Stopping service by user finished");
    }


    /// <summary>
    /// Only resume and suspend are logged; the base class result is returned unchanged.
    /// </summary>
    protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
    {


      if (powerStatus == PowerBroadcastStatus.ResumeSuspend)
      {
        SystemLog.PowerResume(powerStatus.ToString());
      }



      if (powerStatus == PowerBroadcastStatus.Suspend)
      {
        SystemLog.PowerSuspend(powerStatus.ToString());
      }


      return base.OnPowerEvent(powerStatus);
    }

    /// <summary>
    /// Follows the same order as OnStop but records "Shutdown" as the stop cause.
    /// </summary>
    protected override void OnShutdown()
    {
      Log.Info("Stopping service by Windows shutdown...");

      StopProxy();

      CleanUp();

      base.OnShutdown();

      SystemLog.ServiceStopped(stopCause: "Shutdown", sstop: DateTime.Now);

      Log.Info("Stopping service by Windows shutdown finished");
    }

    /// <summary>
    /// Undoes the loopback change from OnStart and ends the stats logging started there.
    /// </summary>
    void CleanUp()
    {
      Log.Debug("Cleaning up...");
      NetworkIsolation.SetEdgeLoopback(false);
      StatsDB.Logger.DeInit();
      Log.Debug("Cleaning up finished");
    }


    /// <summary>
    /// Called by Program before InstallHelper; on its own it only writes a log line.
    /// </summary>
    public void InstallService()
    {
      Log.Debug("Installing service");
    }

    /// <summary>
    /// Disables the system proxy only when this instance has already set one through StartProxy.
    /// </summary>
    public void UninstallService()
    {
      Log.Debug("Uninstalling service");
      if (windowsProxySettings != null)
        windowsProxySettings.DisableProxy();
    }


    #endregion

    #region Main

    /// <summary> Clean up any resources being used.  </summary>    
    protected override void Dispose(Boolean disposing)
    {
      if (disposing && (components != null)) { components.Dispose(); }
      base.Dispose(disposing);
    }

    #endregion

    #region Component Designer generated code

    /// <summary>
    /// Sets the name the service control manager uses for this service, which RunInteractive also
    /// logs.
    /// </summary>
    void InitializeComponent()
    {
      components = new System.ComponentModel.Container();
      ServiceName = "OOWCSVC";
    }

    #endregion Component Designer generated code
  }
}
