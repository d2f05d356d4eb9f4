/*
 * Declares the Windows IP Helper call GetExtendedTcpTable, with the address-family values, table
 * classes and return codes a caller needs to read the TCP connection table.
 */
using System;
using System.Runtime.InteropServices;

namespace ZenleNix.Service
{
    internal class NativeMethods
    {
        internal const int AF_INET = 2;
        internal const int AF_INET6 = 23;

        [DllImport("iphlpapi.dll", SetLastError = true)]
        internal static extern uint GetExtendedTcpTable(IntPtr pTcpTable, ref uint dwTcpTableLength, [MarshalAs(UnmanagedType.Bool)] bool sort, uint ipVersion, TcpTableType tcpTableType, uint reserved);

        /// <summary>
        /// Members take the implicit values 0 through 8 in declaration order, so the order must
        /// match the native table-class order because the value is passed as-is.
        /// </summary>
        internal enum TcpTableType
        {
            BasicListener,
            BasicConnections,
            BasicAll,
            OwnerPidListener,
            OwnerPidConnections,
            OwnerPidAll,
            OwnerModuleListener,
            OwnerModuleConnections,
            OwnerModuleAll,
        }

        /// <summary>
        /// Returned when the buffer is too small; the native call then writes the required size
        /// into dwTcpTableLength, so a caller can allocate that much and call again.
        /// </summary>
        internal const int ERROR_INSUFFICIENT_BUFFER = 122;
        internal const int NO_ERROR = 0;
    }
}
