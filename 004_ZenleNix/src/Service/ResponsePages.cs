using ZenleNix.Core;

namespace ZenleNix.Service
{
    /// <summary>
    /// The pages the proxy answers with instead of the server. ASCII only: the client sends as
    /// many bytes as the page has characters.
    /// </summary>
    public class ResponsePages
    {
        public string DownloadBlocked
        {
            get { return Page("Download blocked", "ZenleNix blocked the download of an executable file."); }
        }

        public string ForAction(RuleAction action)
        {
            switch (action)
            {
                case RuleAction.BlockDownload:
                    return DownloadBlocked;
                case RuleAction.Process_Blocked:
                    return Page("Program blocked", "ZenleNix blocks web access for this program.");
                case RuleAction.BlockedBySettingToBlockUnknown:
                    return Page("Unknown host blocked", "ZenleNix blocks hosts that no rule names.");
                case RuleAction.BlockedBySettingToBlockSSL:
                    return Page("Secure connection blocked", "ZenleNix blocks secure (HTTPS) connections.");
                case RuleAction.Rule_FilterList:
                    return Page("Page filtered", "A ZenleNix filter rule holds back this address.");
                default:
                    return Page("Page blocked", "A ZenleNix rule blocks this address.");
            }
        }

        static string Page(string title, string text)
        {
            return "<html><head><title>" + title + "</title></head><body><h1>" + title + "</h1><p>" + text + "</p></body></html>";
        }
    }
}
