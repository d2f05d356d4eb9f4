using System;
using System.Net;
using System.Runtime.InteropServices;
using ZenleNix.Client;

namespace ZenleNix.Service
{
    /// <summary>
    /// Finds the process that owns a TCP connection, from the IPv4 TCP table of iphlpapi.
    /// </summary>
    public static class MapIPtoPID
    {
        /// <summary>
        /// One row of MIB_TCPTABLE_OWNER_PID; ports are in network byte order in the low 16 bits.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct MIB_TCPROW_OWNER_PID
        {
            public uint state;
            public uint localAddr;
            public uint localPort;
            public uint remoteAddr;
            public uint remotePort;
            public uint owningPid;
        }

        /// <summary>
        /// Returns 0 when no connection has this local port or the table cannot be read.
        /// </summary>
        public static int MapLocalPortToProcessId(int localPort)
        {
            try
            {
                // The first call only asks for the size of the table.
                uint size = 0;
                if (NativeMethods.GetExtendedTcpTable(IntPtr.Zero, ref size, false, NativeMethods.AF_INET, NativeMethods.TcpTableType.OwnerPidConnections, 0) != NativeMethods.ERROR_INSUFFICIENT_BUFFER)
                    return 0;

                IntPtr table = Marshal.AllocHGlobal((int)size);
                try
                {
                    // A table grown between the two calls fails here, and no process is found.
                    if (NativeMethods.GetExtendedTcpTable(table, ref size, false, NativeMethods.AF_INET, NativeMethods.TcpTableType.OwnerPidConnections, 0) != NativeMethods.NO_ERROR)
                        return 0;

                    int rows = Marshal.ReadInt32(table);
                    int rowSize = Marshal.SizeOf(typeof(MIB_TCPROW_OWNER_PID));
                    for (int i = 0; i < rows; i++)
                    {
                        var row = (MIB_TCPROW_OWNER_PID)Marshal.PtrToStructure(table + 4 + i * rowSize, typeof(MIB_TCPROW_OWNER_PID));
                        if ((ushort)IPAddress.NetworkToHostOrder((short)row.localPort) == localPort)
                            return (int)row.owningPid;
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(table);
                }
            }
            catch (Exception ex)
            {
                Log.Debug("MapLocalPortToProcessId: TCP table not available: {0}", ex.Message);
            }
            return 0;
        }
    }
}
