/*
 * Pauses a FileWatcher for a scope: the constructor calls Pause and disposal calls Continue, so a
 * using block keeps the watcher paused for its body.
 */
namespace ZenleNix.Client {
    using System;
    
    public class PauseFileWatcher : IDisposable {
        
        private FileWatcher Watcher = null;
        
        private bool disposed = false;
        
        public PauseFileWatcher(FileWatcher watcher) {
            this.Watcher = watcher;
            if ((this.Watcher != null)) {
                this.Watcher.Pause();
            }
        }
        
        ~PauseFileWatcher() {
            this.Dispose(false);
        }
        
        public void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        protected virtual void Dispose(bool disposing) {
            // Stops a second Continue when Dispose is called more than once.
            if (this.disposed) {
                return;
            }
            if ((this.Watcher != null)) {
                this.Watcher.Continue();
            }
            this.disposed = true;
        }
    }
}
