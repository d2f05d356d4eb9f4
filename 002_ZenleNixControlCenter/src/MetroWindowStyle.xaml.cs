/*
 * Code-behind for a window style resource dictionary: its title bar and caption button handlers
 * find the templated Window and then drag, close, minimize or toggle it.
 * CompatibilityMaximizedNoneWindow records a window's minimum size in static fields and hooks its
 * message loop with CompatibilityMaximizedNoneWindowProc. That hook keeps a maximized window
 * inside the monitor's work area and keeps resizes from going below the stored minimum. Every
 * hooked window shares one minimum size, taken from the latest call.
 */
using System;
using System.Runtime.InteropServices;

using System.Windows;
using System.Windows.Interop;
using System.Windows.Input;

namespace ZenleNix.ControlCenter
{
    public partial class MetroWindowStyle : ResourceDictionary
    {
        /// <summary>
        /// The window must already have a native handle, because the hook is attached through the
        /// HwndSource for that handle. MinWidth and MinHeight are truncated to whole numbers.
        /// </summary>
        public static void CompatibilityMaximizedNoneWindow(Window window)
        {
            MinWidth = (int)window.MinWidth;
            MinHeight = (int)window.MinHeight;
            WindowInteropHelper helper = new WindowInteropHelper(window);
            IntPtr handle = helper.Handle;
            HwndSource.FromHwnd(handle).AddHook(new HwndSourceHook(CompatibilityMaximizedNoneWindowProc));
            return;
        }
        public static IntPtr CompatibilityMaximizedNoneWindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                //限制窗口最大化尺寸，不要覆盖任务栏
                case 36:
                    // The maximized position is the work area's offset from the monitor origin,
                    // and the maximized size is the work area's size. With a 40-pixel bar on the
                    // left of a 1920-wide monitor, the position x is 40 and the size x is 1880.
                    NativeMethods.MINMAXINFO mmi = (NativeMethods.MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(NativeMethods.MINMAXINFO));
                    IntPtr monitor = NativeMethods.MonitorFromWindow(hwnd, 2);
                    // If no monitor is found, the structure is written back unchanged but the
                    // message is still marked handled.
                    if (monitor != IntPtr.Zero)
                    {
                        NativeMethods.MONITORINFO monitorInfo = new NativeMethods.MONITORINFO();
                        NativeMethods.GetMonitorInfo(monitor, monitorInfo);
                        NativeMethods.RECT rcWorkArea = monitorInfo.rcWork;
                        NativeMethods.RECT rcMonitorArea = monitorInfo.rcMonitor;
                        mmi.ptMaxPosition.x = Math.Abs(rcWorkArea.left - rcMonitorArea.left);
                        mmi.ptMaxPosition.y = Math.Abs(rcWorkArea.top - rcMonitorArea.top);
                        mmi.ptMaxSize.x = Math.Abs(rcWorkArea.right - rcWorkArea.left);
                        mmi.ptMaxSize.y = Math.Abs(rcWorkArea.bottom - rcWorkArea.top);
                    }
                    Marshal.StructureToPtr(mmi, lParam, true);
                    handled = true;
                    break;
                case 70:
                    NativeMethods.WINDOWPOS windowPos = (NativeMethods.WINDOWPOS)Marshal.PtrToStructure(lParam, typeof(NativeMethods.WINDOWPOS));
                    // Position changes that do not change the size are left to default handling.
                    if ((windowPos.flags & (int)NativeMethods.SWP.NOSIZE) != 0)
                    {
                        return IntPtr.Zero;
                    }
                    Window window = (Window)HwndSource.FromHwnd(hwnd).RootVisual;
                    if (window == null)
                    {
                        return IntPtr.Zero;
                    }
                    bool raised = false;
                    // Only a width or height below the stored minimum is raised: for cx 300 with
                    // MinWidth 500, cx becomes 500. The structure is written back and the message
                    // marked handled only when something was raised.
                    if (windowPos.cx < MetroWindowStyle.MinWidth)
                    {
                        windowPos.cx = MetroWindowStyle.MinWidth;
                        raised = true;
                    }
                    if (windowPos.cy < MetroWindowStyle.MinHeight)
                    {
                        windowPos.cy = MetroWindowStyle.MinHeight;
                        raised = true;
                    }
                    if (!raised)
                    {
                        return IntPtr.Zero;
                    }
                    Marshal.StructureToPtr(windowPos, lParam, true);
                    handled = true;
                    break;
            }
            // Returns zero in every case; the handled flag decides whether default processing
            // still runs.
            return (IntPtr)0;
        }
        public MetroWindowStyle()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each handler gets the Window as the TemplatedParent of the template part that raised the
        /// event. A double click toggles the window state, and any other click starts a drag.
        /// </summary>
        private void PART_TITLEBAR_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                Window window = (Window)((FrameworkElement)sender).TemplatedParent;
                ToggleWindowState(window);
            }
            else
            {
                Window window = (Window)((FrameworkElement)sender).TemplatedParent;
                window.DragMove();
            }
        }
        private void PART_CLOSE_Click(object sender, RoutedEventArgs e)
        {
            Window window = (Window)((FrameworkElement)sender).TemplatedParent;
            window.Close();
        }
        /// <summary>
        /// Only Normal goes to Maximized, while Maximized and Minimized both go to Normal, so the
        /// maximize and restore buttons can share this method.
        /// </summary>
        private void ToggleWindowState(Window window)
        {
            if (window.WindowState == WindowState.Normal)
            {
                window.WindowState = WindowState.Maximized;
            }
            else
            {
                window.WindowState = WindowState.Normal;
            }
        }

        private void PART_MAXIMIZE_Click(object sender, RoutedEventArgs e)
        {
            Window window = (Window)((FrameworkElement)sender).TemplatedParent;
            ToggleWindowState(window);
        }

        private void PART_RESTORE_Click(object sender, RoutedEventArgs e)
        {
            Window window = (Window)((FrameworkElement)sender).TemplatedParent;
            ToggleWindowState(window);
        }

        private void PART_MINIMIZE_Click(object sender, RoutedEventArgs e)
        {
            Window window = (Window)((FrameworkElement)sender).TemplatedParent;
            window.WindowState = WindowState.Minimized;
        }

        private static int MinWidth;
        private static int MinHeight;
    }
}
