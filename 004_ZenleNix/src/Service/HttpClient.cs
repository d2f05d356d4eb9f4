using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using ZenleNix.Client;
using ZenleNix.Core;
using ZenleNix.Service.Proxy;
using StatsDB = ZenleNix.Client.Database.StatsDB;

namespace ZenleNix.Service
{
    /// <summary>
    /// One HTTP proxy connection: reads the request head, lets InterceptRequest decide, logs the
    /// request, then sends it on to the server, tunnels it (CONNECT) or answers it with a 403 page.
    /// </summary>
    public class HttpClient : Client
    {
        /// <summary>
        /// Latin-1 turns each byte into one character and back, so the request goes on unchanged.
        /// </summary>
        static readonly Encoding RequestEncoding = Encoding.GetEncoding(28591);
        /// <summary>
        /// The request line's scheme and host, which the server does not expect.
        /// </summary>
        static readonly Regex AbsoluteUri = new Regex(@"^(\w+ )\w+://[^/\s]+/?");
        string query = "";

        public HttpClient(Socket clientSocket, DestroyDelegate destroyer)
            : base(clientSocket, destroyer)
        {
        }

        public override void StartHandshake()
        {
            try
            {
                ClientSocket.BeginReceive(Buffer, 0, Buffer.Length, SocketFlags.None, OnQueryReceive, ClientSocket);
            }
            catch (Exception ex)
            {
                LogException(Host, ex);
                Dispose();
            }
        }

        /// <summary>
        /// Reads until the blank line that ends the request head.
        /// </summary>
        void OnQueryReceive(IAsyncResult ar)
        {
            try
            {
                if (disposed) { return; }
                SocketError errorCode;
                var bytes = ClientSocket.EndReceive(ar, out errorCode);
                UpdateLastTrafficTimestamp();
                if (errorCode != SocketError.Success || bytes <= 0)
                {
                    LogSocket(Host, errorCode, bytes);
                    Dispose();
                    return;
                }

                query += RequestEncoding.GetString(Buffer, 0, bytes);
                if (query.Contains("\r\n\r\n"))
                    ProcessQuery(query);
                else
                    ClientSocket.BeginReceive(Buffer, 0, Buffer.Length, SocketFlags.None, OnQueryReceive, ClientSocket);
            }
            catch (Exception ex)
            {
                LogException(Host, ex);
                Dispose();
            }
        }

        protected override void ProcessQuery(string Query, bool DoParseQuery = true)
        {
            if (DoParseQuery && !new RequestParser().Parse(Query, this))
            {
                Log.Debug("Request not understood: {0}", Query.Split('\r')[0]);
                Dispose();
                return;
            }
            string referrer = Header("referer");
            KeepAlive = (Header("proxy-connection") + Header("connection")).ToLowerInvariant().Contains("keep-alive");

            // A new InterceptRequest per request, since one must not check two at once.
            var intercept = new InterceptRequest(RequestingProcessGuid, RequestingProcessPID);
            RuleAction action = intercept.Check(Host, Port, IsSSLConnection, RequestedPath, referrer);
            if (action == RuleAction.ObjectNotFound && Config.Settings.BlockUnknownHosts)
                action = RuleAction.BlockedBySettingToBlockUnknown;

            bool allowed = action.IsAllowed() || action.IsNone();
            // As for a response (OnRemoteReceive), only an allow rule lets an executable through.
            if (allowed && action != RuleAction.Rule_Allowed && Globals.Rules.IsDownloadOfExecutableBlocked(RequestedPath))
            {
                action = RuleAction.BlockDownload;
                allowed = false;
            }

            LogAction(allowed ? "ALLOWED" : action.IsFiltered() ? "FILTERED" : "BLOCKED");
            StatsDB.Logger.AddLogEntry(stateObject.Guid, Host, RequestedPath, Port, IsSSLConnection, action,
                referrer, Header("user-agent"), intercept.ResponsibleRuleGuid, RequestingProcessGuid);
            stateObject.WriteBytesOut(Query.Length, Query.Substring(0, Query.IndexOf("\r\n\r\n") + 4));

            if (allowed)
                ConnectAndRelay(Query);
            else
                SendForbidden(pages.ForAction(action));
        }

        void ConnectAndRelay(string Query)
        {
            try
            {
                DestinationSocket = new TcpClient(Host, Port).Client;
                if (IsSSLConnection)
                    ClientSocket.Send(RequestEncoding.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));
                else
                    DestinationSocket.Send(RequestEncoding.GetBytes(AbsoluteUri.Replace(Query, "$1/", 1)));
                StartRelay();
            }
            catch (Exception ex)
            {
                LogException(Host, ex);
                Dispose();
            }
        }

        /// <summary>
        /// OnErrorSent disposes the client once the page is sent.
        /// </summary>
        void SendForbidden(string page)
        {
            string response = "HTTP/1.1 403 Forbidden\r\nConnection: close\r\nContent-Type: text/html\r\n\r\n" + page;
            stateObject.WriteBytesIn(response.Length, "");
            ClientSocket.BeginSend(Encoding.Default.GetBytes(response), 0, response.Length, SocketFlags.None,
                OnErrorSent, ClientSocket);
        }

        string Header(string name)
        {
            return HeaderFields.ContainsKey(name) ? HeaderFields[name] : "";
        }

        /// <summary>
        /// HttpQueryCheck's parser, its results handed to the client; header names are matched
        /// without case.
        /// </summary>
        class RequestParser : HttpQueryCheck
        {
            public bool Parse(string query, HttpClient client)
            {
                if (!ParseQuery(query))
                    return false;
                client.Host = Host;
                client.Port = Port;
                client.RequestedPath = RequestedPath;
                client.IsSSLConnection = IsSSLConnection;
                client.IsFTPConnection = IsFTPConnection;
                client.HeaderFields = new Dictionary<string, string>(HeaderFields, StringComparer.OrdinalIgnoreCase);
                return true;
            }
        }
    }
}
