using System;
using ZenleNix.Client;
using System.IO;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters;
using ZenleNix.Core;

namespace ZenleNix.Client
{
	/// <summary>
	/// Every public field is written to and read back from the config file by XmlSerializer, so a
	/// renamed field loses its stored value and falls back to the default set here.
	/// </summary>
	[Serializable]
	public class Settings
	{
		/// <summary>
		/// allow requests to hosts present in allowed hosts
		/// </summary>
		public bool EnableAllowedHosts = true;

		/// <summary>
		/// block requests to hosts present in blocked hosts
		/// </summary>
		public bool EnableBlockedHosts = true;

		/// <summary>
		/// filter http links/url present in filtered hosts and URIs 
		/// </summary>
		public bool EnableFilteredHostsAndURIs = true;

		/// <summary>
		/// block the Downlaod Of Executable Files 
		/// </summary>
		public bool BlockDownloadOfExecutableFiles = false;

		/// <summary>
		/// block the ssl traffic
		/// </summary>
		public bool BlockSSLTraffic = false;

		/// <summary>
		/// Block hosts that are not loacated/present in any rules 
		/// </summary>
		public bool BlockUnknownHosts = false;

		/// <summary>
		/// Master switch for request logging; IsLoggingEnabled returns false before any of the
		/// finer log flags are looked at.
		/// </summary>
		public bool LogEnabled = true;
		public bool LogAllHosts = true;
		public bool LogSSL = true;

		/// <summary>
		/// These three pick the log flag by the rule action of a request, and LogAllHosts covers
		/// requests with no rule action.
		/// </summary>
		public bool LogAllowedHosts = true;
		public bool LogBlockedHosts = true;
		public bool LogFilteredHostsAndURIs = true;

		/// <summary>
		/// log http headers
		/// </summary>
		public bool LogHttpHeaders = false;

		/// <summary>
		/// Show Debug Info in User Training Dialog
		/// </summary>
		public bool ShowDebugInfoinUTD = true;

		/// <summary>
		/// Sending feedback of blocked hosts/files to the vendor
		/// </summary>
		public bool SendFeedbackToNortaRio = false;

		/// <summary>
		/// User training mode
		/// </summary>
		public bool UserTrainingMode = false;
		/// <summary>
		/// Separate training switches for processes and servers, next to the general
		/// UserTrainingMode.
		/// </summary>
		public bool UserTrainingMode_Process = false;
		public bool UserTrainingMode_Server  = false;

		/// <summary>
		/// User training mode level for Server
		/// </summary>
		public UserTrainingModeLevel UserTrainingModeLevel_Server = UserTrainingModeLevel.AskAlways;

		/// <summary>
		/// Rule management - master enable/disable of rules
		/// </summary>
		public bool EnableRules = true;
		public bool EnableProcesses = true;


		/// <summary>
		/// http proxy - dynamic port controll (experimental)
		/// </summary>
		public bool EnableDynamicProcessRelocation = true;

		/// <summary>
		/// Http proxy configuration
		/// </summary>
		public bool UseCustomIPConfiguration = false;

		/// <summary>
		/// http proxy IP address
		/// </summary>
		public int[] IP = new int[4];

		/// <summary>
		/// Zero means the port is not set; IsHttpPortSet and IsFtpPortSet test for exactly that.
		/// </summary>
		public int HttpPort = 0;
		public int FtpPort = 0;

		/// <summary>
		/// enable log
		/// </summary>
		public bool AppLogEnabled = true;

		/// <summary>
		/// logger setting
		/// </summary>
		public int AppLogLevel = 20;

		/// <summary>
		/// time out in seconds for Keep Alive HTTP connections 
		/// </summary>
		public int TimeoutForKeepAliveConnections = 120;

		/// <summary>
		/// boolean to check if we communicate with the vendor for webfilter and multicast rules
		/// </summary>
		public bool DownloadRulesFromWeb = true;

		/// <summary>
		/// Time interval between flushing of Statistic data ind DB
		/// </summary>
		public int StatsWaitUntilNextFlush = 10;

		/// <summary>
		/// maximum number of outgoing http connections
		/// </summary>
		public int MaxHttpConnections = 1000;

		/// <summary>
		/// max socket buffer size, for data incoming to proxy
		/// </summary>
		public int SocketBufferSizeIn = 64;

		/// <summary>
		/// Same client buffer, but for outgoing data from proxy
		/// </summary>
		public int SocketBufferSizeOut = 64;

		/// <summary>
		/// decides whether proxy server will set/unset the proxy for protocols for the entire system
		/// </summary>
		public Boolean SetProxySystemWide = true;

		/// <summary>
		/// decides whether to use the same proxy settings for all the protocols
		/// </summary>
		public Boolean UseSameProxyForAllProtocols = true;

		/// <summary>
		/// The maximum amount of rows for the log file
		/// </summary>
		public int MaxLogRows = -1;

		/// <summary>
		/// The user interface language code
		/// </summary>
		public string Language = "";

		public Settings()
		{
		}
	}//end class

	/// <summary>
	/// Static holder of the one Settings instance, its file on disk and the folders derived from
	/// the working folder.
	/// </summary>
	public static class Config
	{
		private const string FILENAME			= "raldevex.cfg";
		private const string REGKEY_WORKINGFOLDER = @"SYSTEM\CurrentControlSet\Services\OOWCSVC";
		private const string REGVAL_WORKINGFOLDER = "WorkingFolder";
		public  const string STATSDB_FILENAME	= "oowcstat.db";
		public  const string PROCESSDB_FILENAME	= "oowcproc.db";
		public  const string RULEDB_FILENAME	= "oowcrule.db";
		public  const string USERAGENTDB_FILENAME	= "oowcuagt.db";
		public  const string SYSTEMDB_FILENAME = "oowcsys.db";
		public static bool bEnableIPv6 = true;

		public static Settings Settings = new Settings();
		/// <summary>
		/// Set only by UpdateSetting when a value really changes; Save without forceSave writes
		/// nothing while this is false.
		/// </summary>
		static bool SettingsAreDirty = false;

		static FileWatcher FileWatcher = new FileWatcher();

		/// <summary>
		/// Initialize config settings, loads config file from disk
		/// </summary>
		/// <param name="watchConfigForChanges">true means the file changes will be watched too and the config is reloaded</param>
		public static void Init(bool watchConfigForChanges)
		{
			// Every exception is swallowed, so a failing first save or a failing watcher setup
			// leaves the in-memory defaults in use without notice.
			try
			{
				if (!File.Exists(FullPathFilename))
				{
					Log.Info("File does not exist, will now be created: {0}", FullPathFilename);
					// Creates the file from the current defaults so that the watcher below has a
					// file to watch.
					Save(true);
				}
				else
					Load();

				if (watchConfigForChanges)
				{
					Log.Debug("Creating file watcher for settings file");
					// Reloads only after the file has been quiet for 2000 ms, so a write in
					// several steps gives one reload.
					FileWatcher.Init(GetConfigFolder(), FILENAME, OnConfigChanged, FileWatcher.FileWatcherType.WaitTimeForNoChangesAnymore, 2000);
				}

			}
			catch
			{}
		}//end method

		/// <summary>
		/// value must not be null; .Value on a null bool? throws InvalidOperationException.
		/// </summary>
		public static void UpdateSetting(ref bool setting, bool? value)
		{
			if (setting != value.Value)
			{
				setting = value.Value;
				SettingsAreDirty = true;
			}
		}
		
		public static void UpdateSetting(ref int setting, int value)
		{
			if (setting != value)
			{
				setting = value;
				SettingsAreDirty = true;
			}
		}


		public static void UpdateSetting(ref UserTrainingModeLevel setting, UserTrainingModeLevel value)
		{
			if (setting != value)
			{
				setting = value;
				SettingsAreDirty = true;
			}
		}


		/// <summary>
		/// Saves config file to dsk
		/// </summary>
		/// <param name="forceSave">if true save is forced even if no changes were detected</param>
		public static void Save(bool forceSave = false)
		{
			if (!forceSave && !SettingsAreDirty)
				return;

			// The watcher is paused while writing so that saving the file does not trigger a
			// reload of it.
			using (PauseFileWatcher pfw = new PauseFileWatcher(FileWatcher))
			{

				Log.Info("Saving settings to {0}", FullPathFilename);
				// If Serialize throws, the stream is closed and the dirty flag stays set.
				using (FileStream objFileStream = FileEx.CreateTextWithUserAccess(FullPathFilename))
				{
					XmlSerializer objXmlSerializer = new XmlSerializer(typeof (Settings));
					objXmlSerializer.Serialize(objFileStream, Settings);
				}
				Log.Debug("Settings saved:\n{0}", Log.DumpObject(Settings));
				// Cleared only after a complete write, so a failed save is retried on the next
				// call.
				SettingsAreDirty = false;
			}
		}//end method


		static string FullPathFilename
		{
			// Plain concatenation; this depends on the config folder always ending in a backslash.
			get { return GetConfigFolder() + FILENAME; }
		}

		public static void Load()
		{
			
			try
			{
				Log.Info("Loading settings from {0}", FullPathFilename);
				// If the file cannot be read in time, Settings keeps its current values and the
				// debug log below shows those.
				if (FileEx.WaitForFileToRead(FullPathFilename))
				{
					using (FileStream objFileStream = new FileStream(FullPathFilename, FileMode.Open))
					{
						XmlSerializer objXmlSerializer = new XmlSerializer(typeof (Settings));
						// The whole Settings object is replaced, so code holding a reference to the
						// previous instance keeps seeing the old values.
						Settings = (Settings) objXmlSerializer.Deserialize(objFileStream);
					}
				}
				Log.Debug("Settings loaded:\n{0}", Log.DumpObject(Settings));
			}
			catch
			{
				// Any failure, a malformed file as well as a missing one, leaves the previous
				// Settings in place.
				Log.Debug("{0} not found - no settings used.",FullPathFilename);
			}

		

		}//end method


		public static void Reload()
		{
			Load();
		}//end method

		public static bool IsIPSet()
		{
			return (Settings.IP[0]!=0 || Settings.IP[1]!=0 || Settings.IP[2]!=0 || Settings.IP[3]!=0);
		}//end method


		public static string GetIP()
		{
			return string.Format("{0}.{1}.{2}.{3}", Settings.IP[0], Settings.IP[1], Settings.IP[2], Settings.IP[3]);
		}//end method

	
		public static int GetHttpPort()
		{
			return Settings.HttpPort;
		}//end method

		public static bool IsHttpPortSet()
		{
			return (Settings.HttpPort != 0);
		}

		public static int GetFtpPort()
		{
			return Settings.FtpPort;
		}//end method

		public static bool IsFtpPortSet()
		{
			return (Settings.FtpPort != 0);
		}


		/// <summary>
		/// Index 1 is "en", 2 is "de", and any other value clears the language so the default is
		/// used.
		/// </summary>
		public static void SetLanguageIndex( int index )
		{
			switch( index )
			{
				case 1:
					Config.Settings.Language = "en";
					break;
				case 2:
					Config.Settings.Language = "de";
					break;
				default:
					Config.Settings.Language = "";
					break;
			}//end switch
		}//end method;

		public static int GetLanguageIndex()
		{
			// An unknown stored code maps to index 0, the same as an empty one.
			switch( Settings.Language )
			{
				default: return 0;
				case "": return 0;
				case "en": return 1;
				case "de": return 2;
			}//end switch
		}//end method;

		public static string GetLanguageCulture()
		{
			switch( Settings.Language )
			{
				default: return "";
				case "": return "";
				case "en": return "en-US";
				case "de": return "de-DE";
			}//end switch
		}//end method;

		/// <summary>
		/// Checks run in order: master switch, then SSL, then the flag for the action type; an
		/// action matching none of the checks is logged.
		/// </summary>
		public static bool IsLoggingEnabled(RuleAction type, bool isSSLConnection)
		{
			// logging enable
			if( !Settings.LogEnabled )
				return false;

			//ssl logging enable
			if( !(Settings.LogSSL || !isSSLConnection ))
				return false;

			//allowed hosts to be saved in log
			if( RuleAction_Check.IsAllowed(type) )
				return Settings.LogAllowedHosts;

			//blocked hosts to be saved in log
			if( RuleAction_Check.IsBlocked(type) )
				return Settings.LogBlockedHosts;

			//filtered pages to be saved in log
			if( RuleAction_Check.IsFiltered(type) )
				return Settings.LogFilteredHostsAndURIs;

			//everything else to log
			if( RuleAction_Check.IsNone(type) )
				return Settings.LogAllHosts;

			return true;
		}//end method




		#region Directories and files


		public static string GetDatabaseFolder()
		{
			return GetWorkingFolder();
		}

		public static string GetLoggingFolder()
		{
			return GetWorkingFolder() + "logs\\";
		}

		public static string GetConfigFolder()
		{
			return GetDatabaseFolder();
		}

		static string _workingFolderAtStartup = null;

		public static string GetWorkingFolder()
		{
			// Worked out once and cached, so later changes to the environment are not seen.
			if (_workingFolderAtStartup == null)
			{
				string folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
				folder += @"\OO Software\ZenleNix\";

				_workingFolderAtStartup = folder;
				// Ensures a trailing backslash so that file names can be appended directly.
				if (_workingFolderAtStartup.Substring(_workingFolderAtStartup.Length - 1) != "\\")
					_workingFolderAtStartup += "\\";
			}

			return _workingFolderAtStartup;
		}

		static string _startupFolder = null;
		public static string GetStartupFolder()
		{
			if (_startupFolder == null)
			{
				_startupFolder = AppDomain.CurrentDomain.BaseDirectory;
				if (_startupFolder.Substring(_startupFolder.Length - 1) != "\\")
					_startupFolder += "\\";

			}
			return _startupFolder;
		}

		/// <summary>
		/// Takes the folder of the service executable from the ImagePath registry value; returns ""
		/// if the key or value is missing.
		/// </summary>
		static string GetServiceFolder()
		{
			string folder = "";

			Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(REGKEY_WORKINGFOLDER);
			if (key != null)
			{
				folder = (string) key.GetValue("ImagePath", "");

				if (folder != "")
				{
					// ImagePath may be quoted; quotes are trimmed before the folder is cut off.
					folder = folder.Trim(new char[] {'"'});

					int pos = folder.LastIndexOf("\\");
					if (pos >= 0)
					{
						// Keeps the trailing backslash, e.g. C:\a\b.exe gives C:\a\.
						folder = folder.Substring(0, pos + 1);
					}
				}
			}

			return folder;
		}//end method

		/// <summary>
		/// True if Path.GetFullPath accepts the string; only its exception is used, not the result.
		/// </summary>
		static bool IsValidPath(string path)
		{
			try
			{
				Path.GetFullPath(path);
				return true;
			}
			catch
			{
				return false;
			}
		}//end method

		#endregion Directories and files

		#region File Watcher

		/// <summary>
		/// when a config file changed
		/// </summary>
		static void OnConfigChanged()
		{
			Reload();
		}//end method

		#endregion File Watcher




	}//end class

}//end namespace
