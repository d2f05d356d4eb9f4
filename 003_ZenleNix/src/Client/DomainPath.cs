using System;
using System.Collections.Generic;

namespace ZenleNix.Client
{
	/// <summary>
	/// separates a host name into its domain and subdomain parts
	/// </summary>
	public class DomainPath
	{
		/// <param name="fullURI">http://WWW.DOMAIN.COM:8080/dir1/dir2/file1.php?param1=1&amp;param2=2</param>
		public static Result ExtractDomainAndPathParts(string fullURI)
		{
			try
			{
				// Null or empty input gives a failed Result instead of an exception from Uri.
				if (fullURI == null || fullURI == "")
					return new Result(false);

				//extracts port, scheme, host and path
				Uri uri = new Uri(fullURI);
				string host = uri.Host;

				//extracts domain and subdomains
				Result result = ExtractDomainParts(host);
				// PathAndQuery keeps the query, e.g. "/dir1/file1.php?param1=1".
				result.Path = uri.PathAndQuery;
				result.Port = uri.Port;
				result.Scheme = uri.Scheme;
				return result;
			}
			catch
			{
				return new Result(false);
			}
		}//end method


		public static string ExtractHost(string fullURI)
		{
			try
			{
				// Unlike ExtractDomainAndPathParts, null is not checked here; the Uri exception is
				// caught and "" returned.
				if (fullURI == "")
					return "";
				//extracts port, scheme, host and path
				Uri uri = new Uri(fullURI);
				return uri.Host;
			}
			catch
			{
				return "";
			}
		}//end method

		public static bool IsValidURI(string fullURI)
		{
			try
			{
				//extracts port, scheme, host and path
				Uri uri = new Uri(fullURI);
				return true;
			}
			catch
			{
				return false;
			}
		}


		/// <param name="host">WWW.DOMAIN.COM</param>
		/// <param name="validForAllHosts">true means abc.def.com will be accepted for the host WWW.DOMAIN.COM</param>
		public static string CreatePattern(string host, bool validForAllHosts)
		{
			Result res = ExtractDomainParts(host);
			string pattern = "";
			if (validForAllHosts)
			{
				// IP addresses and single-label names have no parent domain to widen to, so the
				// host is used as given.
				if (res.DomainIsIPAddress || res.DomainIsLocalMachine)
					pattern = host;
				else
					pattern = @"@." + res.Domain; //match all hosts in this domain (thus it  is a superset of the use of explicit hosts only)
			}
			else
				pattern = host;

			return pattern + "/@"; //match all pathes & query string
		}//end method


		/// <param name="host">WWW.DOMAIN.COM</param>
		static public Result ExtractDomainParts(string host)
		{
			try
			{
				Result result = new Result();

				// The Subdomain parts keep their trailing dot, e.g. "a.b.domain.com" gives
				// Subdomain "a.b." and Domain "domain.com".
				string[] parts = host.Split(new char[]{'.'});

				//localhost if single name or any computer by NETBIOS name
				if (parts.Length == 1)
				{
					result.Domain = host;
					result.DomainIsLocalMachine = true;
					return result;
				}//if

				//ip address if four numbers
				if (parts.Length == 4)
				{
					// Four parts that are not all 0..255 numbers fall through and are handled as a
					// normal host name.
					if (_IsValidIPAddress(parts[0], parts[1], parts[2], parts[3]))
					{
						result.Domain = host;
						result.DomainIsIPAddress = true;
						return result;
					}//if
				}//if

				//just a top level domain + ?
				if (parts.Length <= 2)
				{
					result.Domain = host;
					return result;
				}//end if

				//special case, British top level domains like .co.uk
				if (_IsSpecialTopLevelDomain(parts[parts.Length - 1], parts[parts.Length - 2]))
				{
					//extract with only three parts
					result.Domain = parts[parts.Length - 3] + "." + parts[parts.Length - 2] + "." + parts[parts.Length - 1];

					//write rest to subdomain
					if (parts.Length >= 4)
					{
						for (int i = 0; i < parts.Length - 3; i++)
							result.Subdomain += parts[i] + ".";
					}//end if

					return result;
				}//end if

				//normal top level domain
				result.Domain = parts[parts.Length - 2] + "." + parts[parts.Length - 1];

				//write rest to subdomain
				if (parts.Length >= 3)
				{
					for (int i = 0; i < parts.Length - 2; i++)
						result.Subdomain += parts[i] + ".";
				}//end if

				return result;
			}
			catch
			{
				return new Result(false);
			}
		}//end method


		static bool _IsValidIPPart(string ipPart)
		{
			try
			{
				// Convert.ToInt32 accepts a leading sign or whitespace, so " 1" also counts as a
				// valid part.
				int n = Convert.ToInt32(ipPart);
				return (n >= 0 && n <= 255);
			}
			catch
			{}

			return false;
		}//end method

		static bool _IsValidIPAddress(string ip1, string ip2, string ip3, string ip4)
		{
			return (_IsValidIPPart(ip1) && _IsValidIPPart(ip2) && _IsValidIPPart(ip3) && _IsValidIPPart(ip4));
		}//end method

		static List<string> SecondPartTopLevelDomain = new List<string>();
		static bool _IsSpecialTopLevelDomain(string topLevelDomain, string secondPartTopLevelDomain)
		{
			// Only "uk" is matched, and case-sensitively, while the second part is lowercased
			// first.
			if (topLevelDomain != "uk")
				return false;

			// The list is filled lazily on first use; calls from several threads at once can add
			// entries twice.
			if (SecondPartTopLevelDomain.Count == 0)
			{
				SecondPartTopLevelDomain .Add("ac");
				SecondPartTopLevelDomain .Add("co");
				SecondPartTopLevelDomain .Add("gov");
				SecondPartTopLevelDomain .Add("judiciary");
				SecondPartTopLevelDomain .Add("ltd");
				SecondPartTopLevelDomain .Add("me");
				SecondPartTopLevelDomain .Add("mod");
				SecondPartTopLevelDomain .Add("net");
				SecondPartTopLevelDomain .Add("nhs");
				SecondPartTopLevelDomain .Add("nic");
				SecondPartTopLevelDomain .Add("org");
				SecondPartTopLevelDomain .Add("parliament");
				SecondPartTopLevelDomain .Add("plc");
				SecondPartTopLevelDomain .Add("police");
				SecondPartTopLevelDomain .Add("sch");
			}//end if

			return SecondPartTopLevelDomain.Contains(secondPartTopLevelDomain.ToLower());
		}//end method



		/// <summary>
		/// Strings default to "" rather than null so that callers can concatenate and compare
		/// without null checks.
		/// </summary>
		public class Result
		{
			public bool Success { get; set; }
			public string Domain { get; set; }
			public string Subdomain { get; set; }
			public string Path { get; set; }
			public int Port { get; set; }
			public string Scheme { get; set; }
			public bool DomainIsIPAddress { get; set; }
			public bool DomainIsLocalMachine { get; set; }

			public Result(bool success = true)
			{
				Success = success;
				DomainIsIPAddress = false;
				DomainIsLocalMachine = false;

				Domain = "";
				Subdomain = "";
				Path = "";
				Port = 0;
				Scheme = "";
			}//end constructor
		}//end class
	}//end class
}//end namespace
