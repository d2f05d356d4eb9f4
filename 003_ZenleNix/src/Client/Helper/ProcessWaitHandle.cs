/*
 * Wraps a raw process handle as a WaitHandle. Passing false means disposing it leaves the handle
 * open for its owner.
 */
using System;
using System.IO.Compression;
using System.Security.Principal;
using System.Threading;

namespace ZenleNix.Client.Helper
{
    class ProcessWaitHandle : WaitHandle
    {
        public ProcessWaitHandle(IntPtr processHandle)
        {
            this.SafeWaitHandle = new Microsoft.Win32.SafeHandles.SafeWaitHandle(processHandle, false);
        }
    }
}
