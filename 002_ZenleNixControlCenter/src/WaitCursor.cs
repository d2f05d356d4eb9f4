/*
 * Sets the wait cursor as the application-wide mouse override for the life of a using block, then
 * puts back whatever override was set before.
 */
using System;
using System.Windows.Input;

namespace ZenleNix.ControlCenter
{
    /// <summary>Simple way to show a wait cursor like this: using (new WaitCursor()) { //work ... } </summary>
    public class WaitCursor : IDisposable
    {
        private Cursor _previousCursor;
        private bool disposed = false;

        public WaitCursor()
        {
            try
            {
                _previousCursor = Mouse.OverrideCursor;
                Mouse.OverrideCursor = Cursors.Wait;
            }
            catch
            {
            }
        }

        ~WaitCursor()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The previous cursor is restored only on an explicit Dispose; the finalizer path changes
        /// nothing. Nested instances restore correctly when disposed in reverse order.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }
            if (disposing)
            {
                try
                {
                    Mouse.OverrideCursor = _previousCursor;
                }
                catch
                {
                }
            }
            disposed = true;
        }
    }
}
