/*
 * Holds the user agents read from the database, filling on construction and again on each Init,
 * and answers lookups by GUID, by HTTP user-agent string, and for the blocked flag.
 */
using ZenleNix.Core;
using System;
using System.Collections.Generic;

namespace ZenleNix
{
    public class UserAgentList : List<UserAgent>
    {
        public UserAgentList()
        {
            Init();
        }

        public void Init()
        {
            this.Clear();

            var retriever = new ZenleNix.Client.SQL.UserAgentDB_Reader();
            var userAgentList = retriever.GetUserAgents();

            this.AddRange(userAgentList);
        }

        public UserAgent GetByGUID(Guid GUID)
        {
            return this.Find(p => p.Guid == GUID);
        }

        public string GetDisplayNameForUserAgent(string httpUserAgent)
        {
            // The first match in list order wins; with no match the given string itself comes back
            // as the display name.
            var res = this.Find(p => p.IsMatch(httpUserAgent));
            return res != null ? res.DisplayName : httpUserAgent;
        }

        public bool IsBlocked(Guid GUID)
        {
            var userAgent = GetByGUID(GUID);

            return (userAgent != null && userAgent.Blocked);
        }

    }
}
