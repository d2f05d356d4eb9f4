using System;
using ZenleNix.Client.SQL;

namespace ZenleNix.Client
{
	/// <summary>
	/// Access to db for system data like last start/stop times
	/// 
	/// Service start time needs to be refreshed after service start & stop manually?
	/// </summary>
	public static class SystemStats
	{
		static DateTime? _ServiceStartTime = null;
		static DateTime? _ComputerResumeTime = null;
		static DateTime? _ServiceStopTime = null;

		/// <summary>
		/// Combines service and resume to one start time, so we know the earliest time the service could possibly have been running
		/// </summary>
		public static DateTime? StartTime
		{
			get
			{
				DateTime? resumeTime = ComputerResumeTime;
				DateTime? startTime = ServiceStartTime;

				// A null start time compares as false, so with no start time this still takes the
				// resume time when it exists.
				if (resumeTime!=null && resumeTime>startTime)
				{
					return ComputerResumeTime;
				}
				else
				{
					return ServiceStartTime;
				}
			}//end property
		}//end property


		public static DateTime? ServiceStartTime
		{
			get
			{
				if (_ServiceStartTime == null)
				{
					using (var sysDB = new SystemDB_Reader())
					{
						_ServiceStartTime = sysDB.GetLastStartTime();
					}
				}
				return _ServiceStartTime;
			}//end get
		}//end get


		public static DateTime? ComputerResumeTime
		{
			get
			{
				if (_ComputerResumeTime == null)
				{
					using (var sysDB = new SystemDB_Reader())
					{
						_ComputerResumeTime = sysDB.GetLastResumeTime();
					}
				}
				return _ComputerResumeTime;
			}//end get
		}//end get


		public static DateTime? ServiceStopTime
		{
			get
			{
				if (_ServiceStopTime == null)
				{
					using (var sysDB = new SystemDB_Reader())
					{
						_ServiceStopTime = sysDB.GetLastStopTime();
					}
				}
				return _ServiceStopTime;
			}//end get
		}//end get


		public static void RefreshServiceStartTime()
		{
			_ServiceStartTime = null;
		}//end method

		public static void RefreshServiceStopTime()
		{
			_ServiceStopTime = null;
		}//end method
	}//end class
}//end namespace
