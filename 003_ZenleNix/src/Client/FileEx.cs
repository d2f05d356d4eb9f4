using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace ZenleNix.Client
{
	/// <summary>
	/// File helpers for files that the service and the programs of ordinary users share.
	/// </summary>
	public static class FileEx
	{
		private const int MAXRETRYCOUNT = 10;

		/// <summary>
		/// Creates the file (and its folder) or empties it. A file it creates gets a rule that lets the
		/// built-in Users group modify it; an existing file keeps its rules, which only its owner or an
		/// administrator may change. Where the system keeps no Windows access rules the file is left
		/// with its default rights.
		/// </summary>
		public static FileStream CreateTextWithUserAccess(string path)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			bool created = !File.Exists(path);
			FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None);
			if (!created)
				return stream;
			try
			{
				FileSecurity security = File.GetAccessControl(path);
				security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), FileSystemRights.Modify, AccessControlType.Allow));
				File.SetAccessControl(path, security);
			}
			catch (PlatformNotSupportedException e)
			{
				Log.Debug("No access rules set on {0}: {1}", path, e.Message);
			}
			return stream;
		}

		/// <summary>
		/// Waits until the file can be opened for reading: up to 10 tries 500 ms apart while another
		/// process holds it. A missing file gives false at once.
		/// </summary>
		public static bool WaitForFileToRead(string path)
		{
			for (int tries = 0; tries < MAXRETRYCOUNT; tries++)
			{
				try
				{
					using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
						return true;
				}
				catch (FileNotFoundException)
				{
					return false;
				}
				catch (DirectoryNotFoundException)
				{
					return false;
				}
				catch (IOException)
				{
					Thread.Sleep(500);
				}
			}
			return false;
		}
	}
}
