using System;
using System.Runtime.InteropServices;

namespace ZenleNix.ControlCenter
{
    /// <summary>
    /// The Windows calls of the control center: the monitor work area for MetroWindowStyle and
    /// MainWindow, and DeleteObject for IconUtilities (linked into TORRIRIO as well).
    /// </summary>
    internal class NativeMethods
    {
        [DllImport("gdi32.dll", SetLastError = true)]
        internal static extern bool DeleteObject(IntPtr hObject);
        [DllImport("user32", EntryPoint = "GetMonitorInfo")]
        internal static extern bool GetMonitorInfo(IntPtr hMonitor, NativeMethods.MONITORINFO lpmi);
        [DllImport("user32", EntryPoint = "MonitorFromWindow")]
        internal static extern IntPtr MonitorFromWindow(IntPtr handle, int flags);

        /// <summary>
        /// Field order matches the native struct. cbSize must hold the marshalled size before
        /// GetMonitorInfo is called, and the constructor sets it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Auto)]
        public class MONITORINFO
        {
            public int cbSize;
            public NativeMethods.RECT rcMonitor = default(NativeMethods.RECT);
            public NativeMethods.RECT rcWork = default(NativeMethods.RECT);
            public int dwFlags;

            public MONITORINFO()
            {
                this.cbSize = Marshal.SizeOf(typeof(NativeMethods.MONITORINFO));
            }
        }
        public struct POINT
        {
            public int x;
            public int y;
            public POINT(int x, int y)
            {
                this.x = x;
                this.y = y;
            }
        }
        /// <summary>
        /// The sequential layout mirrors the native struct read from lParam, so reordering the
        /// fields breaks the marshalling.
        /// </summary>
        public struct MINMAXINFO
        {
            public NativeMethods.POINT ptReserved;
            public NativeMethods.POINT ptMaxSize;
            public NativeMethods.POINT ptMaxPosition;
            public NativeMethods.POINT ptMinTrackSize;
            public NativeMethods.POINT ptMaxTrackSize;
        }
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }
        public enum SWP : uint
        {
            NOSIZE = 1u,
            NOMOVE = 2u,
            NOZORDER = 4u,
            NOREDRAW = 8u,
            NOACTIVATE = 16u,
            FRAMECHANGED = 32u,
            SHOWWINDOW = 64u,
            HIDEWINDOW = 128u,
            NOCOPYBITS = 256u,
            NOOWNERZORDER = 512u,
            NOSENDCHANGING = 1024u
        }
        /// <summary>
        /// Field order must match the native structure read from lParam; cx and cy are the
        /// values the hook clamps.
        /// </summary>
        internal struct WINDOWPOS
        {
            public IntPtr hwnd;
            public IntPtr hwndInsertAfter;
            public int x;
            public int y;
            public int cx;
            public int cy;
            public int flags;
        }
    }
}
