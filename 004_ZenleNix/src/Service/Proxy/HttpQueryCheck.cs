namespace ZenleNix.Service.Proxy
{
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;

    public class HttpQueryCheck
    {
        protected string Host = "";
        protected Dictionary<string, string> HeaderFields;
        protected string HttpPost;
        protected string HttpQuery = "";
        protected string HttpRequestType = "";
        protected string HttpVersion = "";
        protected bool IsFTPConnection;
        protected bool IsSSLConnection;
        protected string Protocol = "";
        protected string RequestedPath;
        protected int Port;


        public bool IsValidQuery(string Query)
        {
            // Accepts only text that starts with an HTTP/1.x status line, meaning a response and
            // not a request line.
            if ((Query.Length > 7) && (Query.Substring(0, 7) == "HTTP/1."))
            {
                return true;
            }
            return false;
        }


        protected bool ParseQuery(string Query)
        {
            HeaderFields = new Dictionary<string, string>();

            // Request line, optional scheme, host, optional port of up to 5 digits, path, and
            // optional version, followed by headers up to the first blank line. The rest is the
            // body. Singleline lets the header and body groups span line breaks.
            string Pattern = @"^(?<httprequesttype>\w+)\s((?<protocol>(http|ftp)[s]?)://)?(?<host>[^/\s:]+)(:(?<port>[0-9]{1,5}))?(?<requestedpath>[^\s]*)\s(?<httpversion>HTTP/1.[0|1])?\r\n(?<content>.+?)\r\n\r\n(?<post>.*)$";

            Regex Request = new Regex(Pattern, RegexOptions.Compiled | RegexOptions.Singleline);

            Match Parts = Request.Match(Query);
            if (Parts.Success)
            {

                if (Parts.Groups["httprequesttype"].Success)
                {
                    HttpRequestType = Parts.Groups["httprequesttype"].Value;
                }

                if (Parts.Groups["protocol"].Success)
                {
                    Protocol = Parts.Groups["protocol"].Value;
                }

                if (Parts.Groups["host"].Success)
                {
                    Host = Parts.Groups["host"].Value;
                }

                // Five digits can exceed 65535, and this value is not range-checked.
                if (Parts.Groups["port"].Success)
                {
                    Port = Convert.ToInt32(Parts.Groups["port"].Value);
                }

                IsSSLConnection = (HttpRequestType.ToUpper().Equals("CONNECT"));
                IsFTPConnection = (Protocol.ToUpper().Equals("FTP") || Protocol.ToUpper().Equals("FTPS"));

                if (Port == 0)
                {
                    // if no port is supplied use default
                    if (IsFTPConnection)
                    {
                        Port = IsSSLConnection ? 22 : 21;
                    }
                    else
                    {
                        Port = IsSSLConnection ? 443 : 80;
                    }
                }


                // The body is only kept for POST requests.
                if (HttpRequestType.ToUpper().Equals("POST") && Parts.Groups["post"].Success)
                {
                    HttpPost = Parts.Groups["post"].Value;
                }

                if (Parts.Groups["requestedpath"].Success)
                {
                    RequestedPath = Parts.Groups["requestedpath"].Value;
                }

                if (RequestedPath.Length == 0)
                {
                    RequestedPath = "/";
                }

                if (Parts.Groups["httpversion"].Success)
                {
                    HttpVersion = Parts.Groups["httpversion"].Value;
                }


                string FieldBlock = "";
                if (Parts.Groups["content"].Success)
                {
                    FieldBlock = Parts.Groups["content"].Value;
                }

                if (FieldBlock.Length > 0)
                {
                    string HeaderPattern = @"^(?<key>[^:]+):\s?(?<value>[^\r]*)\r?$";

                    MatchCollection hfields = Regex.Matches(FieldBlock, HeaderPattern, RegexOptions.Compiled | RegexOptions.Multiline);
                    foreach (Match hfield in hfields)
                    {
                        // Add throws on a repeated header name, so a request with a duplicate
                        // header fails parsing with an exception.
                        HeaderFields.Add(hfield.Groups["key"].Value, hfield.Groups["value"].Value);
                    }
                }

                return true;
            }
            return false;
        }

        private string MyEncoding(byte[] buffer, int length)
        {
            string output = "";
            for (int i = 0; i < length; ++i)
            {
                output += buffer[i];
            }

            return output;
        }

    }



}
