using System;
using ZenleNix.Core;

namespace ZenleNix.Client
{
	public class AppStart
	{
		/// <summary>
		/// Case-insensitive prefix match: "/HOST:abc" for key "/host:" gives value "abc" in its
		/// original case.
		/// </summary>
		protected bool GetArgument(string argument, string key, ref string value)
		{
			key = key.ToLower();
			if (argument.Length >= key.Length && argument.ToLower().Substring(0,key.Length) == key.ToLower() )
			{
				value = argument.Substring(key.Length);
				return true;
			}
			else
				return false;
		}//end method


		/// <summary>
		/// Prefix match only, so "/autostartX" also matches "/autostart".
		/// </summary>
		protected bool GetArgument(string argument, string key)
		{
			key = key.ToLower();
			if (argument.Length >= key.Length && argument.ToLower().Substring(0, key.Length) == key.ToLower())
				return true;
			else
				return false;
		}//end method



		protected static string AddParameter(string args, string key)
		{
			// The key goes in as the value, since an empty value writes nothing.
			return AddParameter(args, "", key);
		}//end method

		protected static string AddParameter(string args, string key, bool value)
		{
			// Booleans are written as "1" or "0"; the parser compares with "1".
			return AddParameter(args, key, value ? "1" : "0");
		}//end method

		protected static string AddParameter(string args, string key, string value)
		{
			// An empty value writes nothing, so the key-only overload passes its key as the value.
			if (value.Length > 0)
			{
				if (args.Length > 0 && value.Length > 0)
					args += " ";

				// Key and value are quoted as one token, e.g. "\"/host:abc\""; a value holding a
				// quote would break the quoting.
				args += "\"" + key + value + "\"";
			}

			return args;
		}//end method
	}//end class



	public class AppStartControlCenter : AppStart
	{
		/// <summary>
		/// service action for the service control manager
		/// </summary>
		private const string PARAMETER_SERVICE = "/service:";

		/// <summary>
		/// start by service control manager - wil always start as windows service
		/// </summary>
		public const string PARAMETER_SERVICE_START = "start";

		/// <summary>
		/// stop by service control manager
		/// </summary>
		public const string PARAMETER_SERVICE_STOP = "stop";

		/// <summary>
		/// stop and start service by service control manager - wil always start as windows service
		/// </summary>
		public const string PARAMETER_SERVICE_RESET = "reset";

		/// <summary>
		/// relaunch by the control center itself (elevated or not) - opens the window
		/// </summary>
		public const string PARAMETER_ADMIN = "/admin";

		public class Parameters
		{
			public enum ArgType
			{
				Undefined,
				Start,
				Stop,
				Reset,
				Service_Start = Start,
				Service_Stop = Stop,
				Network_Reset_Proxy = Reset
			}

			ArgType type = ArgType.Undefined;
			public ArgType Type
			{
				get { return type; }
				set { type = value; }
			}

			
			public Parameters()
			{
				Type = ArgType.Undefined;
			}//end constructor
		}//end class

		public Parameters Param = new Parameters();

		public bool ParseParameters(string[] args)
		{
			bool allArgsValid = true;
			if (args.Length >= 1)
			{
				// Every argument has to be a known /service: action or /admin; one unknown argument
				// makes the result false, and the last valid action wins.
				foreach (string arg in args)
				{
					string value = "";
					if (GetArgument(arg, PARAMETER_SERVICE, ref value))
					{
						// The value is compared case-sensitively, although the key match ignores
						// case.
						switch(value)
						{
							case PARAMETER_SERVICE_START:
								Param.Type = Parameters.ArgType.Start;
								break;
							case PARAMETER_SERVICE_STOP:
								Param.Type = Parameters.ArgType.Stop;
								break;
							case PARAMETER_SERVICE_RESET:
								Param.Type = Parameters.ArgType.Reset;
								break;

							default:
								allArgsValid = false;  //only one of the args must match
								break;
						}//end switch
					}
					else if (!GetArgument(arg, PARAMETER_ADMIN))
						allArgsValid = false;
				}
			}//end if

			return allArgsValid;
		}//end method

		/// <summary>
		/// Produces for example "\"/service:start\""; an empty action produces "".
		/// </summary>
		public static string CreateStartArgument(string serviceAction)
		{
			string args = "";
			args = AddParameter(args, PARAMETER_SERVICE, serviceAction);
			return args;
		}//end method

	}//end class



	public class AppStartDiagnostics : AppStart
	{
		/// <summary>
		/// log window/app to start with the service (hidden or showing?
		/// </summary>
		public const string	PARAMETER_AUTOSTART		= @"/autostart";

		public class Parameters
		{
			public bool AutoStart = false;
		}//end class

		public Parameters Param = new Parameters();

		public bool ParseParameters(string[] args)
		{
			bool allArgsValid = true;
			if (args.Length >= 1)
			{
				foreach (string arg in args)
				{
					if (GetArgument(arg, PARAMETER_AUTOSTART))
						Param.AutoStart = true;
					else
						allArgsValid = false;
				}
			}//end if

			return allArgsValid;
		}//end method


		/// <summary>
		/// Produces "\"/autostart\"".
		/// </summary>
		public static string CreateStartArgument()
		{
			string args = "";
			args = AddParameter(args, PARAMETER_AUTOSTART);
			return args;

		}//end method

	}//end class


	public class AppStartUserTraining : AppStart
	{
		/// <summary>
		/// user training, dialog window type to show up in the gui app
		/// </summary>
		private const string	PARAMETER_DIALOG_TYPE		= @"/type:";
		/// <summary>
		/// host dialog window
		/// </summary>
		private const string	PARAMETER_DIALOG_TYPE_HOST		= "host";
		/// <summary>
		/// process dialog window
		/// </summary>
		private const string	PARAMETER_DIALOG_TYPE_PROCESS		= "process";
		/// <summary>
		/// user training dialog window
		/// </summary>
		private const string	PARAMETER_DIALOG_TYPE_USERTRAINING	= "usertraining";
		/// <summary>
		/// user training, contains the host's domain name
		/// </summary>
		private const string	PARAMETER_HOSTDOMAIN		= @"/host:";
		/// <summary>
		/// user training, contains the host's subdomain name
		/// </summary>
		private const string	PARAMETER_HOSTSUBDOMAIN		= @"/sub:";
		/// <summary>
		/// user training, contains the http referrer which caused the problem 
		/// </summary>
		private const string	PARAMETER_REFERRER			= @"/ref:";
		/// <summary>
		/// user training, contains the user agent which caused the problem 
		/// </summary>
		private const string	PARAMETER_USERAGENT			= @"/ua:";
		/// <summary>
		/// user training, was a ssl connection problem involved
		/// </summary>
		private const string	PARAMETER_SSL			= @"/ssl:";
		/// <summary>
		/// user training, debug string
		/// </summary>
		private const string	PARAMETER_DEBUG			= @"/debug:";
		/// <summary>
		/// user training, contains the name of the process where the http request problem came from
		/// </summary>
		private const string	PARAMETER_PROCESSNAME			= @"/process:";
		/// <summary>
		/// user training, contains the process path where the http request problem came from
		/// </summary>
		private const string	PARAMETER_PROCESSPATH		= @"/path:";
		/// <summary>
		/// user training, contains the description of the process where the http request problem came from
		/// </summary>
		private const string	PARAMETER_PROCESSDESCRIPTION			= @"/desc:";
		/// <summary>
		/// user training, contains the timestamp for the visit
		/// </summary>
		private const string	PARAMETER_TIMESTAMP			= @"/time:";

		public class Parameters
		{
			public enum ArgType
			{
				Undefined,
				Host,
				Process,
				UserTraining
			}

			ArgType type = ArgType.Undefined;
			public ArgType Type
			{
				get { return type; }
				set { type = value; }
			}

			public string HostDomain = "";
			public string HostSubdomain = "";
			public string Referrer = "";
			public bool SSL = false;
		    public string ProcessPath = "";
			public string ProcessName = "";
			public string ProcessDescription = "";

			public DateTime TimeStamp = DateTime.Now;
			public string Debug = "";

			public Parameters()
			{
				TimeStamp = DateTime.Now;
			}//end constructor
		}//end class


		public Parameters Param = new Parameters();

		public bool ParseParameters(string[] args)
		{
			// Unlike the other parsers, no arguments at all counts as invalid here.
			bool allArgsValid = false;
			if (args.Length >= 1)
			{
				allArgsValid = true;
				foreach (string arg in args)
				{
					string value = "";
					if (GetArgument(arg, PARAMETER_DIALOG_TYPE, ref value))
					{
						// An unknown dialog type resets Type to Undefined, which makes the whole
						// parse fail.
						switch(value)
						{
							case PARAMETER_DIALOG_TYPE_HOST:
								Param.Type = Parameters.ArgType.Host;
								break;
							case PARAMETER_DIALOG_TYPE_PROCESS:
								Param.Type = Parameters.ArgType.Process;
								break;
							case PARAMETER_DIALOG_TYPE_USERTRAINING:
								Param.Type = Parameters.ArgType.UserTraining;
								break;
							default:
								Param.Type = Parameters.ArgType.Undefined;
								break;
						}//end switch
					}
					else if (GetArgument(arg, PARAMETER_HOSTDOMAIN, ref value))
						Param.HostDomain = value;
					else if (GetArgument(arg, PARAMETER_HOSTSUBDOMAIN, ref value))
						Param.HostSubdomain = value;
					else if (GetArgument(arg, PARAMETER_REFERRER, ref value))
						Param.Referrer = value;
					else if (GetArgument(arg, PARAMETER_SSL, ref value))
						Param.SSL = (value == "1");
					else if (GetArgument(arg, PARAMETER_PROCESSNAME, ref value))
						Param.ProcessName = value;
					else if (GetArgument(arg, PARAMETER_PROCESSPATH, ref value))
						Param.ProcessPath = value;
					else if (GetArgument(arg, PARAMETER_PROCESSDESCRIPTION, ref value))
						Param.ProcessDescription = value;
					else if (GetArgument(arg, PARAMETER_TIMESTAMP, ref value))
						Param.TimeStamp = new DateTime(Convert.ToInt64(value));
					else if (GetArgument(arg, PARAMETER_DEBUG, ref value))
						Param.Debug = value;
					else
						allArgsValid = false;
				}//next
			}//end if

			// Valid only if every argument was known and a dialog type was given.
			return allArgsValid && (Param.Type != Parameters.ArgType.Undefined);
		}//end method

		public string CreateStartArgument(
			string hostDomain, string hostSubdomain, string referrer, string processName, string processPath, string processDescription, 
			bool ssl, string debug, DateTime timeStamp)
		{
			string args = "";
			args = AddParameter(args, PARAMETER_DIALOG_TYPE, PARAMETER_DIALOG_TYPE_HOST);
			args = AddParameter(args, PARAMETER_HOSTDOMAIN, hostDomain);
			args = AddParameter(args, PARAMETER_HOSTSUBDOMAIN, hostSubdomain);
			args = AddParameter(args, PARAMETER_REFERRER, referrer);
			args = AddParameter(args, PARAMETER_PROCESSNAME, processName);
			args = AddParameter(args, PARAMETER_PROCESSPATH, processPath);
			args = AddParameter(args, PARAMETER_PROCESSDESCRIPTION, processDescription);
			args = AddParameter(args, PARAMETER_SSL, ssl);
			args = AddParameter(args, PARAMETER_DEBUG, debug);
			// Ticks carry the exact time and round-trip through new DateTime(long).
			args = AddParameter(args, PARAMETER_TIMESTAMP, timeStamp.Ticks.ToString());

			return args;
		}//end method

		public string CreateStartArgument(ZenleNix.Core.Process process, DateTime timeStamp)
		{
			string args = "";
			args = AddParameter(args, PARAMETER_DIALOG_TYPE, PARAMETER_DIALOG_TYPE_PROCESS);
			// The process path is passed as both name and path.
			args = AddParameter(args, PARAMETER_PROCESSNAME, process.Path);
			args = AddParameter(args, PARAMETER_PROCESSPATH, process.Path);
			args = AddParameter(args, PARAMETER_PROCESSDESCRIPTION, process.Description);
			args = AddParameter(args, PARAMETER_TIMESTAMP, timeStamp.Ticks.ToString());

			return args;
		}//end method
	}//end class
}//end namespace
