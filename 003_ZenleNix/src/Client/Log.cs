using System;
using System.Reflection;
using System.Text;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace ZenleNix.Client
{
	/// <summary>
	/// Application log over log4net. Every call first looks at the live settings: nothing is written
	/// while AppLogEnabled is false, nor below AppLogLevel (10 debug, 20 info, 30 warning, 40 error).
	/// Before Initialize no appender exists and calls write nothing.
	/// </summary>
	public static class Log
	{
		private const int LEVEL_DEBUG = 10;
		private const int LEVEL_INFO = 20;
		private const int LEVEL_WARNING = 30;
		private const int LEVEL_ERROR = 40;

		private static readonly ILog logger = LogManager.GetLogger(typeof(Log));

		/// <summary>
		/// The log file is Config.GetLoggingFolder() + application + ".log"; log4net creates the folder.
		/// </summary>
		public static void Initialize(string application, string version, bool logToConsole = true, bool logToTrace = true, bool logToFile = true)
		{
			Hierarchy hierarchy = (Hierarchy)LogManager.GetRepository(typeof(Log).Assembly);
			PatternLayout layout = new PatternLayout("%date [%thread] %-5level %message%newline");
			layout.ActivateOptions();

			if (logToConsole)
				AddAppender(hierarchy, new ConsoleAppender { Layout = layout });
			if (logToTrace)
				AddAppender(hierarchy, new TraceAppender { Layout = layout });
			if (logToFile)
				AddAppender(hierarchy, new RollingFileAppender
				{
					Layout = layout,
					File = Config.GetLoggingFolder() + application + ".log",
					AppendToFile = true,
					RollingStyle = RollingFileAppender.RollingMode.Size,
					MaximumFileSize = "10MB",
					MaxSizeRollBackups = 5
				});

			hierarchy.Root.Level = Level.All;
			hierarchy.Configured = true;
			Info("{0} {1} started", application, version);
		}

		private static void AddAppender(Hierarchy hierarchy, AppenderSkeleton appender)
		{
			appender.ActivateOptions();
			hierarchy.Root.AddAppender(appender);
		}

		public static void DeInitialize()
		{
			LogManager.GetRepository(typeof(Log).Assembly).Shutdown();
		}

		public static void Debug(string format, params object[] args)
		{
			Write(LEVEL_DEBUG, Level.Debug, null, format, args);
		}

		public static void Info(string format, params object[] args)
		{
			Write(LEVEL_INFO, Level.Info, null, format, args);
		}

		public static void Warning(string format, params object[] args)
		{
			Write(LEVEL_WARNING, Level.Warn, null, format, args);
		}

		public static void Warning(Exception ex)
		{
			Write(LEVEL_WARNING, Level.Warn, ex, ex.Message, null);
		}

		public static void Error(string format, params object[] args)
		{
			Write(LEVEL_ERROR, Level.Error, null, format, args);
		}

		public static void Error(Exception ex, string format = null, params object[] args)
		{
			Write(LEVEL_ERROR, Level.Error, ex, format ?? ex.Message, args);
		}

		/// <summary>
		/// A message without arguments is written as it is, so braces in it need no escaping.
		/// </summary>
		private static void Write(int level, Level logLevel, Exception ex, string format, object[] args)
		{
			if (!Config.Settings.AppLogEnabled || level < Config.Settings.AppLogLevel)
				return;

			string message = (args == null || args.Length == 0) ? format : string.Format(format, args);
			logger.Logger.Log(typeof(Log), logLevel, message, ex);
		}

		/// <summary>
		/// One line "name = value" for each public field and readable property.
		/// </summary>
		public static string DumpObject(object obj)
		{
			StringBuilder dump = new StringBuilder();
			foreach (FieldInfo field in obj.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
				dump.AppendFormat("{0} = {1}\n", field.Name, Format(field.GetValue(obj)));
			foreach (PropertyInfo property in obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
				if (property.CanRead && property.GetIndexParameters().Length == 0)
					dump.AppendFormat("{0} = {1}\n", property.Name, Format(property.GetValue(obj, null)));
			return dump.ToString();
		}

		private static string Format(object value)
		{
			Array array = value as Array;
			if (array == null)
				return Convert.ToString(value);

			string[] items = new string[array.Length];
			for (int i = 0; i < array.Length; i++)
				items[i] = Convert.ToString(array.GetValue(i));
			return string.Join(", ", items);
		}
	}
}
