namespace ZenleNix.Client
{
    /// <summary>
    /// Names the browser or program behind an HTTP User-Agent header for the log views.
    /// </summary>
    public static class MapUserAgent
    {
        /// <summary>
        /// Read from the user agent database on first use.
        /// </summary>
        private static UserAgentList UserAgents;

        public static string TranslateHttpUserAgentToDisplayname(string httpUserAgent)
        {
            if (UserAgents == null)
                UserAgents = new UserAgentList();
            return UserAgents.GetDisplayNameForUserAgent(httpUserAgent);
        }
    }
}
