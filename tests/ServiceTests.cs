using System;
using System.Data.SQLite;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using Xunit;
using ZenleNix.Client;
using ZenleNix.Client.Database;
using ZenleNix.Client.SQL;
using ZenleNix.Core;
using ZenleNix.Service;

namespace ZenleNix.Tests
{
    /// <summary>
    /// The service's jobs in-process: OnStart and OnStop are called as Program.RunInteractive
    /// calls them, in a temporary working folder, on a port the system picks, in front of a small
    /// HTTP server on 127.0.0.1.
    /// </summary>
    public class ServiceTests : IDisposable
    {
        const string Answer = "HTTP/1.1 200 OK\r\nContent-Length: 5\r\nConnection: close\r\n\r\nhello";
        readonly string folder = TestFolder.Use();
        readonly TcpListener server = new TcpListener(IPAddress.Loopback, 0);
        readonly WebProService service = new WebProService();
        bool running;

        public ServiceTests()
        {
            server.Start();
            new Thread(Serve) { IsBackground = true }.Start();
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Config.Settings.HttpPort = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Config.Settings.SetProxySystemWide = false;
            Config.Settings.StatsWaitUntilNextFlush = 1;
            // A logger once stopped does not start again, and each test starts the service anew.
            StatsDB.Logger = new StatsDB_Logger();
        }

        public void Dispose()
        {
            Stop();
            server.Stop();
        }

        void Start()
        {
            typeof(ServiceBase).GetMethod("OnStart", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, new object[] { new string[0] });
            running = true;
        }

        void Stop()
        {
            if (running)
                typeof(ServiceBase).GetMethod("OnStop", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, null);
            running = false;
        }

        int ServerPort
        {
            get { return ((IPEndPoint)server.LocalEndpoint).Port; }
        }

        /// <summary>
        /// Answers every request head with Answer; ends when the listener stops.
        /// </summary>
        void Serve()
        {
            var buffer = new byte[4096];
            while (true)
            {
                Socket socket;
                try { socket = server.AcceptSocket(); }
                catch { return; }
                try
                {
                    socket.ReceiveTimeout = 5000;
                    string head = "";
                    int bytes = 1;
                    while (!head.Contains("\r\n\r\n") && bytes > 0)
                    {
                        bytes = socket.Receive(buffer);
                        head += Encoding.ASCII.GetString(buffer, 0, bytes);
                    }
                    socket.Send(Encoding.ASCII.GetBytes(Answer));
                }
                catch { }
                finally { socket.Close(); }
            }
        }

        static string GetRequest(string host, string path)
        {
            return "GET http://" + host + path + " HTTP/1.1\r\nHost: " + host + "\r\nUser-Agent: ZenleNix.Tests\r\n\r\n";
        }

        string Get(string host, string path = "/")
        {
            return Send(GetRequest(host + ":" + ServerPort, path));
        }

        /// <summary>
        /// A tunnel to the server; once it is established a request goes through it.
        /// </summary>
        string Connect()
        {
            return Send("CONNECT 127.0.0.1:" + ServerPort + " HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n");
        }

        string Send(string request)
        {
            using (var client = new TcpClient("127.0.0.1", ServiceConfig.HttpPort))
            {
                NetworkStream stream = client.GetStream();
                stream.ReadTimeout = 10000;
                var reader = new StreamReader(stream, Encoding.ASCII);
                stream.Write(Encoding.ASCII.GetBytes(request), 0, request.Length);
                if (!request.StartsWith("CONNECT"))
                    return reader.ReadToEnd();

                string status = reader.ReadLine();
                if (status.Contains(" 200 ") && reader.ReadLine() == "")
                {
                    string tunnelled = GetRequest("127.0.0.1", "/");
                    stream.Write(Encoding.ASCII.GetBytes(tunnelled), 0, tunnelled.Length);
                }
                return status + "\r\n" + reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Waits at most 10 s, for the logger's flush or the watcher's reload.
        /// </summary>
        static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(100);
            return condition();
        }

        /// <summary>
        /// The last statistics row of a host: accesstype, bytes in and out, the rule applied.
        /// </summary>
        Tuple<RuleAction, long, long, string> LogRow(string host)
        {
            using (var connection = new SQLiteConnection("Data Source=" + folder + Config.STATSDB_FILENAME))
            using (var command = new SQLiteCommand("SELECT accesstype, bytesin, bytesout, rule_guid_applied FROM log WHERE host = @host ORDER BY rowid DESC LIMIT 1", connection))
            {
                connection.Open();
                command.Parameters.Add(new SQLiteParameter("@host", host));
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    if (!reader.Read())
                        return null;
                    return Tuple.Create((RuleAction)reader.GetInt64(0), reader.GetInt64(1), reader.GetInt64(2), reader.GetString(3));
                }
            }
        }

        [Fact]
        public void HostNoRuleNamesPassesAndIsLoggedWithItsBytes()
        {
            Start();
            string answer = Get("127.0.0.1", "/index.html");

            Assert.Equal(Answer, answer);
            int bytesOut = GetRequest("127.0.0.1:" + ServerPort, "/index.html").Length;
            Assert.True(WaitFor(() => LogRow("127.0.0.1") != null && LogRow("127.0.0.1").Item2 == Answer.Length && LogRow("127.0.0.1").Item3 == bytesOut));
            Assert.Equal(RuleAction.None, LogRow("127.0.0.1").Item1);
        }

        [Fact]
        public void BlockAndFilterRulesAnswerWithTheirPagesAndAreLogged()
        {
            Start();
            var blockRule = new Rule("blocked.test/@", Globals.DefaultCategory, Globals.DefaultSource, RuleAction.Rule_Blocked);
            var filterRule = new Rule("filtered.test/@", Globals.DefaultCategory, Globals.DefaultSource, RuleAction.Rule_FilterList);
            Globals.Rules.InsertUserRule(blockRule);
            Globals.Rules.InsertUserRule(filterRule);

            string blocked = Get("blocked.test");
            string filtered = Get("filtered.test");

            Assert.StartsWith("HTTP/1.1 403 Forbidden", blocked);
            Assert.Contains("Page blocked", blocked);
            Assert.StartsWith("HTTP/1.1 403 Forbidden", filtered);
            Assert.Contains("Page filtered", filtered);
            Assert.True(WaitFor(() => LogRow("blocked.test") != null && LogRow("filtered.test") != null));
            Assert.Equal(Tuple.Create(RuleAction.Rule_Blocked, blockRule.Guid.ToString()), Tuple.Create(LogRow("blocked.test").Item1, LogRow("blocked.test").Item4));
            Assert.Equal(Tuple.Create(RuleAction.Rule_FilterList, filterRule.Guid.ToString()), Tuple.Create(LogRow("filtered.test").Item1, LogRow("filtered.test").Item4));
        }

        [Fact]
        public void SettingsDecideTunnelsUnknownHostsAndExecutables()
        {
            Start();
            Assert.Equal("HTTP/1.1 200 Connection established\r\n" + Answer, Connect());

            Config.Settings.BlockSSLTraffic = true;
            Assert.Contains("Secure connection blocked", Connect());
            Config.Settings.BlockSSLTraffic = false;

            Config.Settings.BlockUnknownHosts = true;
            Assert.Contains("Unknown host blocked", Get("127.0.0.1"));
            Config.Settings.BlockUnknownHosts = false;

            Config.Settings.BlockDownloadOfExecutableFiles = true;
            Assert.Contains("Download blocked", Get("127.0.0.1", "/setup.exe"));
            Assert.Equal(Answer, Get("127.0.0.1", "/setup.txt"));
        }

        /// <summary>
        /// Two requests on one connection to a server that answers a page and then a program.
        /// </summary>
        [Fact]
        public void ExecutableAnsweredLaterOnAKeptAliveConnectionIsBlocked()
        {
            var keptAlive = new TcpListener(IPAddress.Loopback, 0);
            keptAlive.Start();
            new Thread(() =>
            {
                using (Socket socket = keptAlive.AcceptSocket())
                    foreach (string type in new[] { "text/html", "application/octet-stream" })
                    {
                        socket.Receive(new byte[4096]);
                        socket.Send(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: " + type + "\r\nContent-Length: 5\r\n\r\nhello"));
                    }
            }) { IsBackground = true }.Start();
            Config.Settings.BlockDownloadOfExecutableFiles = true;
            Start();

            using (var client = new TcpClient("127.0.0.1", ServiceConfig.HttpPort))
            {
                NetworkStream stream = client.GetStream();
                stream.ReadTimeout = 10000;
                var reader = new StreamReader(stream, Encoding.ASCII);
                byte[] request = Encoding.ASCII.GetBytes(GetRequest("127.0.0.1:" + ((IPEndPoint)keptAlive.LocalEndpoint).Port, "/"));
                stream.Write(request, 0, request.Length);
                while (reader.ReadLine().Length > 0) { }
                reader.Read(new char[5], 0, 5);
                stream.Write(request, 0, request.Length);
                Assert.Contains("Download blocked", reader.ReadToEnd());
            }
            keptAlive.Stop();
        }

        [Fact]
        public void ProcessesDecideBeforeRules()
        {
            Start();
            var allowedProcess = new Core.Process("/opt/allowed", "", "", new Version(1, 0)) { Enabled = true };
            var blockedProcess = new Core.Process("/opt/blocked", "", "", new Version(1, 0)) { Enabled = false };
            Core.Process added;
            Globals.Processes.TryAddProcess(allowedProcess, out added, false);
            Globals.Processes.TryAddProcess(blockedProcess, out added, false);
            Globals.Rules.InsertUserRule(new Rule("blocked.test/@", Globals.DefaultCategory, Globals.DefaultSource, RuleAction.Rule_Blocked));
            Globals.Rules.InsertUserRule(new Rule("allowed.test/@", Globals.DefaultCategory, Globals.DefaultSource, RuleAction.Rule_Allowed));

            Assert.Equal(RuleAction.Process_Allowed, new InterceptRequest(allowedProcess.Guid, 1).Check("blocked.test", 80, false, "/", ""));
            Assert.Equal(RuleAction.Process_Blocked, new InterceptRequest(blockedProcess.Guid, 2).Check("allowed.test", 80, false, "/", ""));
            Assert.Equal(RuleAction.Rule_Blocked, new InterceptRequest(Guid.Empty, 0).Check("blocked.test", 80, false, "/", ""));
        }

        [Fact]
        public void AutoAllowLearnsTheHostAndLetsTheRequestThrough()
        {
            Config.Settings.UserTrainingMode = true;
            Config.Settings.UserTrainingModeLevel_Server = UserTrainingModeLevel.AutoAllow;
            Start();

            Assert.Equal(Answer, Get("127.0.0.1"));

            using (var reader = new RuleDB_Reader())
            {
                Rule learned = reader.GetRulesFromDB().Find(p => p.Pattern == "127.0.0.1/@");
                Assert.Equal(RuleAction.Rule_Allowed, learned.Action);
                Assert.Equal(Source.AutomaticLearningSourceGUID, learned.Source.Guid);
            }
            Assert.True(WaitFor(() => LogRow("127.0.0.1") != null));
            Assert.Equal(RuleAction.Rule_Allowed, LogRow("127.0.0.1").Item1);
        }

        [Fact]
        public void RuleWrittenByAnotherWriterIsInForceAfterTheReload()
        {
            Start();
            Assert.Equal(Answer, Get("127.0.0.1"));

            using (var connection = new SQLiteConnection("Data Source=" + folder + Config.RULEDB_FILENAME))
            using (var command = new SQLiteCommand("INSERT INTO rule (guid, pattern, isregex, action, comment, enabled, category_guid, source_guid, date_created, date_lastmodified) VALUES (@guid, @pattern, 0, @action, '', 1, @category, @source, @date, @date)", connection))
            {
                connection.Open();
                command.Parameters.Add(new SQLiteParameter("@guid", Guid.NewGuid().ToString()));
                command.Parameters.Add(new SQLiteParameter("@pattern", "127.0.0.1/@"));
                command.Parameters.Add(new SQLiteParameter("@action", (int)RuleAction.Rule_Blocked));
                command.Parameters.Add(new SQLiteParameter("@category", Category.DefaultCategoryGUID.ToString()));
                command.Parameters.Add(new SQLiteParameter("@source", Source.DefaultSourceGUID.ToString()));
                command.Parameters.Add(new SQLiteParameter("@date", DateTime.UtcNow));
                command.ExecuteNonQuery();
            }

            Assert.True(WaitFor(() => Globals.Rules.FindByPattern("127.0.0.1/@") != null));
            Assert.Contains("Page blocked", Get("127.0.0.1"));
        }

        static object ProxySetting(string name)
        {
            using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings"))
                return key.GetValue(name);
        }

        [Fact]
        public void SystemProxyNamesThePortTakenInPlaceOfOneInUse()
        {
            var taken = new TcpListener(IPAddress.Loopback, Config.Settings.HttpPort);
            taken.Start();
            try { Start(); } finally { taken.Stop(); }

            Assert.NotEqual(Config.Settings.HttpPort, ServiceConfig.HttpPort);
            Assert.Equal("127.0.0.1:" + ServiceConfig.HttpPort, ProxySetting("ProxyServer"));
            Assert.Equal(1, ProxySetting("ProxyEnable"));
        }

        [Fact]
        public void SystemProxyIsOffWhenTheListenerCannotStart()
        {
            Config.Settings.UseCustomIPConfiguration = true;
            Config.Settings.IP = new[] { 192, 0, 2, 1 };
            Start();

            Assert.Equal(0, ProxySetting("ProxyEnable"));
        }

        [Fact]
        public void StopClosesTheListenerAndLogsStartAndStop()
        {
            Start();
            int port = ServiceConfig.HttpPort;
            Stop();

            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", port));
            using (var reader = new SystemDB_Reader())
            {
                DateTime? started = reader.GetLastStartTime();
                DateTime? stopped = reader.GetLastStopTime();
                Assert.NotNull(started);
                Assert.True(stopped >= started);
            }
        }
    }
}
