using System.Net;
using System.Text;

namespace ZenleNix.Client
{
	public static class WebHelper
	{
		/// <summary>
		/// The body of a GET request, read as UTF-8; errors reach the caller as WebException.
		/// </summary>
		public static string GETfromURI(string uri)
		{
			using (WebClient client = new WebClient())
			{
				client.Encoding = Encoding.UTF8;
				return client.DownloadString(uri);
			}
		}
	}
}
