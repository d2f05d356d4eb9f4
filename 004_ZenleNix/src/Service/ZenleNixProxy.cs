using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ZenleNix.Client;

namespace ZenleNix.Service
{
    /// <summary>
    /// The listeners of the proxy. Each accepted connection becomes an HttpClient, which is
    /// forgotten again when it is disposed.
    /// </summary>
    public class ZenleNixProxy
    {
        readonly List<Socket> listeners = new List<Socket>();
        readonly List<Client> clients = new List<Client>();

        /// <summary>
        /// Raised for every accepted connection, with its description.
        /// </summary>
        public event OnAddClient ClientAdded;

        /// <summary>
        /// Binds at once, so a port in use throws SocketException (AddressAlreadyInUse) to the
        /// caller. With Config.bEnableIPv6 the IPv6 loopback or any-address is listened on as
        /// well, as far as the system has it. ftpPort 0 means no FTP listener; FTP URLs sent there
        /// are requests like any other.
        /// </summary>
        public void StartListener(string host, int httpPort, int ftpPort)
        {
            IPAddress address = IPAddress.Parse(host);
            Listen(address, httpPort);
            if (ftpPort != 0)
                Listen(address, ftpPort);

            IPAddress address6 = IPAddress.IsLoopback(address) ? IPAddress.IPv6Loopback : address.Equals(IPAddress.Any) ? IPAddress.IPv6Any : null;
            if (Config.bEnableIPv6 && Socket.OSSupportsIPv6 && address6 != null)
            {
                try
                {
                    Listen(address6, httpPort);
                }
                catch (SocketException ex)
                {
                    Log.Warning("IPv6 listener on port {0} not started: {1}", httpPort, ex.Message);
                }
            }
        }

        public void StopListeners()
        {
            lock (listeners)
            {
                foreach (Socket listener in listeners)
                    listener.Close();
                listeners.Clear();
            }
            foreach (Client client in ClientsCopy())
                client.Dispose();
        }

        void Listen(IPAddress address, int port)
        {
            var listener = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                listener.Bind(new IPEndPoint(address, port));
                listener.Listen(100);
            }
            catch
            {
                listener.Close();
                throw;
            }
            lock (listeners)
                listeners.Add(listener);
            Log.Info("Listening on {0}", listener.LocalEndPoint);
            new Thread(() => AcceptLoop(listener)) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Ends when the listener is closed.
        /// </summary>
        void AcceptLoop(Socket listener)
        {
            while (true)
            {
                Socket socket;
                try
                {
                    socket = listener.Accept();
                }
                catch (Exception ex)
                {
                    Log.Debug("Listener closed: {0}", ex.Message);
                    return;
                }
                try
                {
                    AddClient(socket);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Accepting connection failed");
                    socket.Close();
                }
            }
        }

        void AddClient(Socket socket)
        {
            CloseIdleClients();
            if (ClientsCopy().Count >= Config.Settings.MaxHttpConnections)
            {
                Log.Warning("Connection refused: {0} connections open", Config.Settings.MaxHttpConnections);
                socket.Close();
                return;
            }

            var client = new HttpClient(socket, RemoveClient);
            lock (clients)
                clients.Add(client);
            if (ClientAdded != null)
                ClientAdded(this, new StringEventArgs(client.ToString()));
            client.StartHandshake();
        }

        /// <summary>
        /// A keep-alive connection, or one no longer connected at both ends, is closed after
        /// TimeoutForKeepAliveConnections seconds without traffic.
        /// </summary>
        void CloseIdleClients()
        {
            foreach (Client client in ClientsCopy())
            {
                if ((client.KeepAlive || !client.Connected) && client.SecondsSinceLastTraffic > Config.Settings.TimeoutForKeepAliveConnections)
                    client.Dispose();
            }
        }

        /// <summary>
        /// The DestroyDelegate: Client.Dispose only shuts the sockets down, so they are closed
        /// here.
        /// </summary>
        void RemoveClient(Client client)
        {
            lock (clients)
                clients.Remove(client);
            if (client.ClientSocket != null)
                client.ClientSocket.Close();
            if (client.DestinationSocket != null)
                client.DestinationSocket.Close();
        }

        List<Client> ClientsCopy()
        {
            lock (clients)
                return new List<Client>(clients);
        }
    }
}
