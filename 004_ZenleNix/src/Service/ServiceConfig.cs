using System;
using System.Net;
using System.Net.Sockets;
using ZenleNix.Client;

namespace ZenleNix.Service
{
    /// <summary>
    /// Address and ports of the proxy listener. Init takes them from the settings; until then,
    /// and where the settings name none, the loopback address and the default port apply.
    /// </summary>
    public static class ServiceConfig
    {
        const int DEFAULT_HTTP_PORT = 8080;

        public static string Host = IPAddress.Loopback.ToString();
        public static int HttpPort = DEFAULT_HTTP_PORT;
        /// <summary>
        /// Zero means no FTP listener.
        /// </summary>
        public static int FtpPort = 0;

        /// <summary>
        /// The address is the configured one only with UseCustomIPConfiguration; with findFreePort
        /// a port in use is replaced by the next free one.
        /// </summary>
        public static void Init(bool findFreePort)
        {
            Host = Config.Settings.UseCustomIPConfiguration && Config.IsIPSet() ? Config.GetIP() : IPAddress.Loopback.ToString();
            HttpPort = Config.IsHttpPortSet() ? Config.GetHttpPort() : DEFAULT_HTTP_PORT;
            FtpPort = Config.IsFtpPortSet() ? Config.GetFtpPort() : 0;
            Log.Info("ServiceConfig: {0}:{1}, FTP port {2}", Host, HttpPort, FtpPort);

            if (findFreePort && !IsTcpPortFree(HttpPort))
                FindNextFreeTcpPort();
        }

        /// <summary>
        /// Moves HttpPort to the next port above it that can be bound on Host; it stays as it is
        /// when there is none.
        /// </summary>
        public static void FindNextFreeTcpPort()
        {
            for (int port = HttpPort + 1; port <= IPEndPoint.MaxPort; port++)
            {
                if (port != FtpPort && IsTcpPortFree(port))
                {
                    Log.Info("ServiceConfig: port {0} is in use, taking {1}", HttpPort, port);
                    HttpPort = port;
                    return;
                }
            }
        }

        static bool IsTcpPortFree(int port)
        {
            var listener = new TcpListener(IPAddress.Parse(Host), port);
            try
            {
                listener.Start();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
