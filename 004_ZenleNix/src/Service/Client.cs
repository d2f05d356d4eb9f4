/*
 * Relays bytes both ways between an accepted client socket and a destination socket. While
 * relaying, it can stop HTTP downloads whose content type marks an executable. Each direction
 * keeps one receive pending at a time: a receive from one side starts a send to the other, and
 * only when that send completes is the next receive started. The HTTP header is built up across
 * response chunks in ResponseHeader. Any socket error, zero-byte read or exception disposes the
 * object, which shuts down both sockets and passes the object to the destroy callback.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using ZenleNix.Client;
using ZenleNix.Core.Helper;
using ZenleNix.Service.Proxy;
using StatsDB = ZenleNix.Client.Database.StatsDB;

namespace ZenleNix.Service
{

    /// <summary>
    /// Subclasses implement StartHandshake, set Host, Port, RequestedPath, HeaderFields and
    /// DestinationSocket, and then call StartRelay.
    /// </summary>
    public abstract class Client : IDisposable
    {
        #region Constructor

        /// <summary>
        /// Sets up a relaying instance: it allocates both buffers and looks up the local process
        /// behind the client socket.
        /// </summary>
        public Client(Socket clientSocket, DestroyDelegate destroyer)
        {
            ClientSocket = clientSocket;
            Destroyer = destroyer;
            // Settings give sizes in KiB, so a setting of 16 gives a 16384-byte buffer. Buffer
            // holds client-to-destination data and RemoteBuffer holds destination-to-client data.
            m_Buffer = new byte[Config.Settings.SocketBufferSizeOut * 1024];
            m_RemoteBuffer = new byte[Config.Settings.SocketBufferSizeIn * 1024];

            // ClientSocket must be assigned before this runs, since the lookup reads its remote
            // endpoint.
            InitProcess();
        }

        /// <summary>
        /// Allocates no buffers, looks up no process and has no destroy callback.
        /// </summary>
        public Client()
        {
            ClientSocket = null;
            Destroyer = null;
        }

        private void InitProcess()
        {
            // With a null socket, the PID stays 0 and the Guid stays Guid.Empty.
            RequestingProcessPID = MapSocketToProcessPID(ClientSocket);
            RequestingProcessGuid = MapSocketToProcessGuid(ClientSocket);
        }

        /// <summary>
        /// Returns Guid.Empty when the socket is null or no process is found for the PID.
        /// </summary>
        public static Guid MapSocketToProcessGuid(Socket socket)
        {
            var process = socket != null ? Globals.Processes.MapPIDtoProcess(MapSocketToProcessPID(socket)) : null;
            return process == null ? Guid.Empty : process.Guid;
        }

        /// <summary>
        /// On an accepted loopback connection, the remote port is the port the requesting program
        /// bound locally, so that port is the key for finding its process. A null socket yields 0.
        /// </summary>
        private static int MapSocketToProcessPID(Socket socket)
        {
            var processPid = 0;
            if (socket != null)
            {
                var remotePort = ((System.Net.IPEndPoint)socket.RemoteEndPoint).Port;
                processPid = MapIPtoPID.MapLocalPortToProcessId(remotePort);
            }
            return processPid;
        }

        /// <summary>
        /// The finalizer path only sets the disposed flag, so pending callbacks stop. It touches no
        /// sockets and calls no callback.
        /// </summary>
        ~Client()
        {
            Dispose(false);
        }

        #endregion

        #region Dispose

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag is set before shutdown so that callbacks which complete afterwards, and
            // repeated Dispose calls from several error paths, return early. The lock makes the
            // check and the set one step when both directions fail at once.
            lock (disposeLock)
            {
                if (disposed) { return; }
                disposed = true;
            }
            // Only an explicit Dispose shuts the sockets and runs the destroy callback. Any
            // exception from either is swallowed, so Dispose never throws from a socket callback.
            if (disposing)
            {
                try
                {
                    // Shutdown comes first so that no more traffic flows once the owner is told
                    // the object is gone.
                    Shutdown();
                    Destroyer.Invoke(this);
                }
                catch { }
            }
        }

        /// <summary>
        /// Each socket is skipped when null. An exception from the first shutdown also skips the
        /// second.
        /// </summary>
        public void Shutdown()
        {
            try
            {
                if (ClientSocket != null)
                {
                    ClientSocket.Shutdown(SocketShutdown.Both);
                }
                if (DestinationSocket != null)
                {
                    DestinationSocket.Shutdown(SocketShutdown.Both);
                }
            }
            catch
            { }
        }

        #endregion

        protected string Host = "";
        protected string RequestedPath;
        protected int Port;
        protected bool IsSSLConnection;
        protected bool IsFTPConnection;
        /// <summary>
        /// Updated by every completed send or receive, failed ones included.
        /// SecondsSinceLastTraffic reads it.
        /// </summary>
        protected DateTime LastTrafficTimestamp = DateTime.Now;

        public bool KeepAlive;
        /// <summary>
        /// Request headers, filled by subclasses. Only "user-agent" is read here, and only for the
        /// download log entries.
        /// </summary>
        protected Dictionary<string, string> HeaderFields;
        /// <summary>
        /// Replaced with a new case-insensitive dictionary each time a full response header is
        /// parsed.
        /// </summary>
        protected Dictionary<string, string> ResponseHeaderFields;
        /// <summary>
        /// Counts bytes in each direction and supplies the Guid used for log entries.
        /// </summary>
        protected ClientTransferState stateObject = new ClientTransferState();
        /// <summary>
        /// Holds the current response's chunks until the header's blank line arrives. It is empty
        /// between responses.
        /// </summary>
        private string ResponseHeader = "";
        bool bFirstLog = true;
        /// <summary>
        /// Called once, from Dispose, with this object.
        /// </summary>
        private DestroyDelegate Destroyer;
        private byte[] m_Buffer;
        private byte[] m_RemoteBuffer;
        /// <summary>
        /// Static, so a single set of response pages serves every connection.
        /// </summary>
        protected static ResponsePages pages = new ResponsePages();
        /// <summary>
        /// Read without the lock by the callbacks. Only Dispose writes it.
        /// </summary>
        protected bool disposed;
        private readonly object disposeLock = new object();

        /// <summary>
        /// Both stay at their defaults when the parameterless constructor is used.
        /// </summary>
        public Guid RequestingProcessGuid = Guid.Empty;
        public int RequestingProcessPID;

        #region Public Accessors

        protected byte[] Buffer { get { return m_Buffer; } }
        protected byte[] RemoteBuffer { get { return m_RemoteBuffer; } }
        internal Socket ClientSocket;
        internal Socket DestinationSocket;

        #endregion

        public abstract void StartHandshake();
        /// <summary>
        /// The base does nothing with the query.
        /// </summary>
        protected virtual void ProcessQuery(string Query, bool DoParseQuery = true)
        { }

        #region INFO

        /// <summary>
        /// Reports the remote address of DestinationSocket. Any exception, such as from a null or
        /// closed socket, gives the fallback text.
        /// </summary>
        public override string ToString()
        {
            try
            {
                return "Incoming connection from " +
                ((System.Net.IPEndPoint)DestinationSocket.RemoteEndPoint).Address.ToString();
            }
            catch
            {
                return "Client connection";
            }
        }

        #endregion

        #region logging

        /// <summary>
        /// memberName is filled in by the compiler with the calling method's name, so each log line
        /// names the callback it came from.
        /// </summary>
        protected void LogSocket(string Host, SocketError errorCode, int bytes, [CallerMemberName]string memberName = "")
        {
            if (errorCode == SocketError.Success)
            {
                Log.Debug("{0}: Host: {1} - Success - Bytes: {2} ", memberName, Host, bytes);
            }
            else
            {
                Log.Error("{0}: Host: {1} - SocketError: {2} - Bytes: {3} ", memberName, Host, errorCode, bytes);
            }
        }

        protected void LogException(string Host, Exception ex, [CallerMemberName]string memberName = "")
        {
            Log.Error("{0}: Host: {1} - Exception: {2} - StackTrace: {3}",
                memberName,
                Host,
                ex.Message,
                ex.StackTrace);
        }

        #endregion

        #region START RELAYING

        /// <summary>
        /// Starts one receive in each direction. From then on, the completion callbacks keep the
        /// relay going until Dispose. Both sockets must be non-null.
        /// </summary>
        public void StartRelay()
        {
            if (ClientSocket.Connected)
                ClientSocket.BeginReceive(Buffer, 0, Buffer.Length, SocketFlags.None,
                    OnClientReceive, ClientSocket);
            if (DestinationSocket.Connected)
                DestinationSocket.BeginReceive(RemoteBuffer, 0, RemoteBuffer.Length, SocketFlags.None,
                    OnRemoteReceive, DestinationSocket);
        }

        /// <summary>
        /// Completes a client read and forwards it to the destination. The next client read is
        /// started only in OnRemoteSent, so Buffer is not overwritten while a send still uses it.
        /// </summary>
        protected void OnClientReceive(IAsyncResult ar)
        {
            try
            {
                if (disposed) { return; }

                SocketError errorCode;
                var bytes = ClientSocket.EndReceive(ar, out errorCode);

                UpdateLastTrafficTimestamp();

                // A zero-byte read means the client closed its side, so the whole connection is
                // torn down.
                if (errorCode != SocketError.Success || bytes <= 0)
                {
                    LogSocket(Host, errorCode, bytes);
                    Dispose();
                    return;
                }

                if (!disposed)
                {
                    stateObject.WriteBytesOut(bytes, "");
                    // If the destination is no longer connected, nothing is sent and no new
                    // receive is started. The client direction then stops without a dispose.
                    if (DestinationSocket.Connected)
                        DestinationSocket.BeginSend(Buffer, 0, bytes, SocketFlags.None,
                            OnRemoteSent, DestinationSocket);
                }
            }
            catch (Exception ex)
            {
                LogException(Host, ex);
                Dispose();
            }
        }

        /// <summary>
        /// Completes a destination read and, unless the download check blocks it, forwards the
        /// chunk to the client. The next destination read starts in OnClientSent.
        /// </summary>
        protected void OnRemoteReceive(IAsyncResult ar)
        {
            try
            {
                if (disposed) { return; }

                SocketError errorCode;
                var bytes = DestinationSocket.EndReceive(ar, out errorCode);

                UpdateLastTrafficTimestamp();

                if (errorCode != SocketError.Success || bytes <= 0)
                {
                    LogSocket(Host, errorCode, bytes);
                    Dispose();
                    return;
                }

                // ParseResponseHeader keeps appending chunks until the status line and blank line
                // have both arrived. After that it starts again at the next response's first chunk.
                if (Config.Settings.BlockDownloadOfExecutableFiles && ParseResponseHeader(RemoteBuffer, bytes))
                { // Try to intersect file downloads as soon as we got the header fields
                    // Keys are compared case-insensitively, so "Content-Type" matches.
                    if (ResponseHeaderFields.ContainsKey("content-type"))
                    {
                        var downloadForbiddenContentTypes = new List<string>(new[] { 
                            "application/x-msdos-program", 
                            "application/octet-stream", 
                            "application/x-msdownload"  
                        });

                        // The whole header value must equal an entry, so a value with parameters
                        // such as "; charset=..." does not match.
                        if (downloadForbiddenContentTypes.Contains(ResponseHeaderFields["content-type"]))
                        {
                            var ruleGuid = Guid.Empty;
                            // When the host is allowed, the chunk falls through to the normal
                            // forwarding below. ruleGuid is logged in both outcomes.
                            if (Globals.Rules.IsHostAllowed(RequestingProcessGuid, Host, RequestedPath, out ruleGuid))
                            {
                                // A later response on a keep-alive connection matches again, so
                                // this flag limits the allowed entry to one per connection.
                                if (bFirstLog)
                                {
                                    bFirstLog = false;
                                    LogAction("EXECUTABLE ALLOWED");
                                    StatsDB.Logger.AddLogEntry(stateObject.Guid,
                                        Host,
                                        "",
                                        Port,
                                        IsSSLConnection,
                                        Core.RuleAction.ExecutableAllowed,
                                        "",
                                        HeaderFields.ContainsKey("user-agent") ? HeaderFields["user-agent"] : "",
                                        ruleGuid,
                                        RequestingProcessGuid, null);
                                }
                            }
                            else
                            {
                                LogAction("EXECUTABLE BLOCKED");
                                StatsDB.Logger.AddLogEntry(stateObject.Guid,
                                    Host,
                                    "",
                                    Port,
                                    IsSSLConnection,
                                    Core.RuleAction.BlockDownload,
                                    "",
                                    HeaderFields.ContainsKey("user-agent") ? HeaderFields["user-agent"] : "",
                                    ruleGuid,
                                    RequestingProcessGuid, null);
                                // The 403 reply replaces the destination's data. The chunk that
                                // held the header is never forwarded.
                                string response = "HTTP/1.1 403 Forbidden\r\nConnection: close\r\nContent-Type: text/html\r\n\r\n";
                                response += pages.DownloadBlocked;
                                if (!disposed)
                                {
                                    string Query = "";

                                    // For encrypted connections the text is not recorded; only the
                                    // byte count is.
                                    if (!IsSSLConnection)
                                    {
                                        var checker = new HttpQueryCheck();
                                        if (checker.IsValidQuery(response))
                                            Query = response;
                                    }

                                    stateObject.WriteBytesIn(response.Length, Query);
                                    // OnErrorSent disposes the connection once this send
                                    // completes, whatever its result.
                                    ClientSocket.BeginSend(Encoding.Default.GetBytes(response), 0, response.Length, SocketFlags.None,
                                        OnErrorSent, ClientSocket);
                                }
                                // No new destination receive is started, so the relay ends once
                                // the error page has been sent.
                                return;
                            }
                        }
                    }
                }

                if (!disposed)
                {
                    string Query = "";
                    // Chunk text is kept only for plain HTTP and only when the checker accepts it.
                    // Otherwise an empty string is recorded with the byte count.
                    if (!IsSSLConnection)
                    {
                        HttpQueryCheck checker = new HttpQueryCheck();
                        if (checker.IsValidQuery(
                            Encoding.Default.GetString(RemoteBuffer, 0, bytes)
                            ))
                            Query = Encoding.Default.GetString(RemoteBuffer, 0, bytes);
                    }

                    stateObject.WriteBytesIn(bytes, Query);

                    // If the client has gone, the chunk is dropped and no new destination receive
                    // is started.
                    if (ClientSocket.Connected)
                        ClientSocket.BeginSend(RemoteBuffer, 0, bytes, SocketFlags.None,
                            OnClientSent, ClientSocket);
                }
            }
            catch (Exception ex)
            {
                LogException(Host, ex);
                Dispose();
            }
        }


        /// <summary>
        /// A finished send to the destination frees Buffer, so the next client read can start.
        /// </summary>
        protected void OnRemoteSent(IAsyncResult ar)
        {
            try
            {
                if (disposed) { return; }
                SocketError errorCode;
                var bytes = DestinationSocket.EndSend(ar, out errorCode);

                UpdateLastTrafficTimestamp();

                if (errorCode != SocketError.Success || bytes <= 0)
                {
                    LogSocket(Host, errorCode, bytes);
                    Dispose();
                    return;
                }

                if (ClientSocket.Connected)
                    ClientSocket.BeginReceive(Buffer, 0, Buffer.Length, SocketFlags.None,
                    OnClientReceive, ClientSocket);
            }
            catch (Exception ex)
            {
                LogException(Host, ex);
                Dispose();
            }
        }

        /// <summary>
        /// Completion for the blocked-download page. The finally block always disposes, so the
        /// connection closes even after a successful send. The disposed flag makes the second
        /// Dispose in the error branch return early.
        /// </summary>
        protected void OnErrorSent(IAsyncResult ar)
        {
            try
            {
                SocketError errorCode;
                var bytes = ClientSocket.EndSend(ar, out errorCode);

                UpdateLastTrafficTimestamp();

                if (errorCode != SocketError.Success)
                {
                    LogSocket(Host, errorCode, bytes);
                    Dispose();
                    return;
                }
            }
            finally
            {
                Log.Debug("OnErrorSent: Dispose by finally");
                Dispose();
            }
        }
        /// <summary>
        /// A finished send to the client frees RemoteBuffer, so the next destination read can
        /// start.
        /// </summary>
        protected void OnClientSent(IAsyncResult ar)
        {
            try
            {
                if (disposed) { return; }
                SocketError errorCode;
                var bytes = ClientSocket.EndSend(ar, out errorCode);

                UpdateLastTrafficTimestamp();

                if (errorCode != SocketError.Success || bytes <= 0)
                {
                    LogSocket(Host, errorCode, bytes);
                    Dispose();
                    return;
                }

                // Counts completed sends to the client on this connection, starting from 1. The
                // count goes only into the debug log.
                RestartCounter++;
                LogSocket("RESTART #" + RestartCounter + ": " + Host, SocketError.Success, bytes);

                if (DestinationSocket.Connected)
                    DestinationSocket.BeginReceive(RemoteBuffer, 0, RemoteBuffer.Length, SocketFlags.None,
                        OnRemoteReceive, DestinationSocket);
            }
            catch (Exception ex)
            {
                LogException(Host, ex);
                Dispose();
            }
        }

        #endregion

        /// <summary>
        /// For Port 80, RequestedPath "/a.exe" and PID 1234, this gives "PID:1234|EXECUTABLE
        /// BLOCKED -&gt; host:80/a.exe". For SSL connections the path is left out.
        /// </summary>
        protected void LogAction(string Action)
        {
            // Port + string concatenates, so the port and path appear together as the third
            // placeholder.
            var strLogMessage = string.Format("PID:{3}|{0} -> {1}:{2}",
            Action.SafeString(),
            Host.SafeString(),
            Port + (IsSSLConnection ? "" : RequestedPath.SafeString()),
            RequestingProcessPID);

            ZenleNix.Client.Log.Info(strLogMessage);
        }

        /// <summary>
        /// Returns true only for the chunk that completes a response header, and fills
        /// ResponseHeaderFields at that point. It returns false for every earlier chunk and for
        /// data that is not a response start.
        /// </summary>
        private bool ParseResponseHeader(byte[] Buffer, int Length)
        {
            // Accumulation starts only at a chunk that begins with "HTTP/1.", the first of a
            // response. Otherwise each chunk is rejected and nothing is stored.
            if (ResponseHeader.Length == 0)
            {
                // Der erste Block der Response muss damit beginnen
                if (Length < 7)
                    return false;
                // Reads the first 7 bytes, the length of "HTTP/1.".
                string HttpBegin = Encoding.Default.GetString(Buffer, 0, 7);
                if (HttpBegin != "HTTP/1.")
                    return false;
            }

            // The whole chunk, body bytes included, is appended. For example, "HTTP/1.1 200
            // OK\r\nA: b\r\n" returns false, and a following chunk "\r\nbody" completes the match.
            ResponseHeader += Encoding.Default.GetString(Buffer, 0, Length);

            // Captures the status line, then the header block up to the first blank line, then
            // everything after it as post.
            const string pattern =
            "^(?<httpversion>HTTP/1.[0|1]){1,1}\\s(?<httpresponsecode>[0-9]{1,3})\\s(?<httpresponsestatus>[^\\r\\n]*)\\r\\n(?<content>.+?)\\r\\n\\r\\n(?<post>.*)$";
            // Singleline lets the "." in content and post span line breaks. The lazy content group
            // stops at the first "\r\n\r\n".
            Regex re = new Regex(pattern, RegexOptions.Compiled | RegexOptions.Singleline);
            Match m = re.Match(ResponseHeader);

            if (m.Success)
            {
                // The next response on a keep-alive connection brings its own header.
                ResponseHeader = "";
                // Header Felder separieren
                ResponseHeaderFields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                string HeaderString = "";
                if (m.Groups["content"].Success)
                    HeaderString = m.Groups["content"].Value;
                if (HeaderString.Length > 0)
                {
                    // Multiline makes ^ and $ match per line. One optional space after the colon
                    // is dropped, and a trailing "\r" is excluded from the value.
                    const string patternHeader = "^(?<key>[^:]+):\\s?(?<value>[^\\r]*)\\r?$";
                    foreach (Match mc in Regex.Matches(HeaderString, patternHeader, RegexOptions.Multiline | RegexOptions.Compiled))
                    {
                        try
                        {
                            // A repeated header name makes Add throw. The catch keeps the first
                            // value.
                            ResponseHeaderFields.Add(mc.Groups["key"].Value, mc.Groups["value"].Value);
                        }
                        catch
                        { // ignore
                        }
                    }
                }

                return true;
            }
            return false;
        }

        protected void UpdateLastTrafficTimestamp()
        {
            LastTrafficTimestamp = DateTime.Now;
        }

        /// <summary>
        /// Truncated to whole seconds, so 2.9 seconds reads as 2.
        /// </summary>
        public int SecondsSinceLastTraffic
        {
            get { return (int)DateTime.Now.Subtract(LastTrafficTimestamp).TotalSeconds; }
        }

        int RestartCounter = 0;

        /// <summary>
        /// True only while both sockets exist and both report connected.
        /// </summary>
        public bool Connected
        {
            get
            {
                return ClientSocket != null &&
                    ClientSocket.Connected &&
                    DestinationSocket != null &&
                    DestinationSocket.Connected;
            }
        }
    }
}
