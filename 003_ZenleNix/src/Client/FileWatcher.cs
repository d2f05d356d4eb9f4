/*
 * Watches a file pattern in one folder and runs a parameterless callback when a matching file
 * changes, is created or is deleted. Init stores the settings and calls Start, which builds a
 * FileSystemWatcher whose events all reach OnFileChanged. The mode then decides when to call back:
 * at once, after the file unlocks, once per muted time window, or only after events stop for a
 * quiet time. The timed modes run on background threads that share the watcher and stopwatch
 * fields.
 */
using System;
using System.IO.Compression;
using System.Security.Principal;
using System.IO;
using System.Diagnostics;
using System.Threading;

namespace ZenleNix.Client
{
    public class FileWatcher
    {
        private FileSystemWatcher watcher = null;
        private Action FileHasChanged_Callback = null;
        private string Path = "";
        private string File = "";
        private int TimeInMilliseconds = 0;
        private int DelayInMilliseconds = 0;
        /// <summary>
        /// Bounds the unlock wait to 10 retries at 500 ms each, so a file that stays locked is
        /// given up on after about 5 seconds.
        /// </summary>
        private const int MAXRETRYCOUNT = 10;

        /// <summary>
        /// Stats, Rule and WhiteGreyBlackListsDB hold the same values as the modes they are set to,
        /// so the mode checks treat them the same way. Stats, for example, behaves as
        /// WaitTimeForNextChangeWithDelay.
        /// </summary>
        public enum FileWatcherType { Simple, WaitForFileToBecomeUnlocked, WaitTimeForNextChange, WaitTimeForNextChangeWithDelay, WaitTimeForNoChangesAnymore, Stats = WaitTimeForNextChangeWithDelay, Rule = WaitTimeForNoChangesAnymore, WhiteGreyBlackListsDB = WaitTimeForNoChangesAnymore }
        private FileWatcherType FWType = FileWatcherType.Simple;

        /// <summary>
        /// TimeInMilliseconds is the mute window in the next-change modes and the quiet time in
        /// WaitTimeForNoChangesAnymore. The delay is read only on the next-change path. Events can
        /// arrive before Init returns.
        /// </summary>
        public void Init(string path, string file, Action callback, FileWatcherType type = FileWatcherType.Simple, int timeInMilliseconds = 0, int delayInMilliseconds = 0)
        {
            Path = path;
            File = file;
            FWType = type;
            TimeInMilliseconds = timeInMilliseconds;
            DelayInMilliseconds = delayInMilliseconds;
            SetCallback(callback);
            Start();
        }

        public void SetCallback(Action callback)
        {
            FileHasChanged_Callback = callback;
        }

        public void Start()
        {
            // Each call builds a new watcher from the stored Path and File, so these must be set
            // first.
            CreateFileWatcher(Path, File);
            if (watcher!=null)
                watcher.EnableRaisingEvents = true;
        }

        public void Pause()
        {
            if (watcher != null)
                watcher.EnableRaisingEvents = false;
        }

        public void Continue()
        {
            if (watcher != null)
                watcher.EnableRaisingEvents = true;
        }

        public void Stop()
        {
            if (watcher != null)
            {
                watcher.EnableRaisingEvents = false;
                watcher.Dispose();
            }
            watcher = null;
        }

        private void CreateFileWatcher(string path, string file)
        {
            watcher = new FileSystemWatcher();
            // Config's folders are written with backslashes, which Mono's watcher does not take.
            watcher.Path = path.Replace('\\', System.IO.Path.DirectorySeparatorChar);
            watcher.Filter = file;
            watcher.NotifyFilter = NotifyFilters.LastWrite;
            watcher.Changed += new FileSystemEventHandler(OnFileChanged);
            watcher.Created += new FileSystemEventHandler(OnFileChanged);
            watcher.Deleted += new FileSystemEventHandler(OnFileChanged);
        }
        private bool IsFileLocked(FileInfo file)
        {
            FileStream stream = null;
            try
            {
                // FileShare.None fails while another handle is open. A missing file throws
                // FileNotFoundException, which is an IOException, so it also counts as locked.
                stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None);
            }
            catch (IOException)
            {
                return true;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }

            return false;
        }
        private bool _WaitForFileToBecomeUnlocked(string fullPath)
        {
            int numTries = 0;
            var fi = new FileInfo(fullPath);
            // The loop stops after ten 500 ms sleeps. A last check after the loop decides the
            // result, so a file freed during the final sleep still counts as available.
            while (IsFileLocked(fi) && (numTries < MAXRETRYCOUNT))
            {
                numTries += 1;
                Log.Debug("File: {0} is locked...retry {1} of {2}", fullPath, numTries, MAXRETRYCOUNT);
                System.Threading.Thread.Sleep(500);
            }

            if (IsFileLocked(fi))
            {
                Log.Debug("File: {0} is locked...max retries reached...giving up.", fullPath);
                return false;
            } else
            {
                if (numTries > 0)
                {
                    Log.Debug("File: {0} was locked and became available after {1} retries", fullPath, numTries);
                }
                return true;
            }
        }

        Stopwatch stopwatch = new Stopwatch();
        private void OnFileChanged(object source, FileSystemEventArgs e)
        {
            Log.Debug("File: {0} {1}", e.FullPath, e.ChangeType);
            
            // Simple and WaitForFileToBecomeUnlocked both go straight to DoCallback on the event's
            // thread.
            if (FWType == FileWatcherType.WaitTimeForNoChangesAnymore)
                WaitForNoChanges_Callback(e.FullPath);
            else if (FWType == FileWatcherType.WaitTimeForNextChange || FWType == FileWatcherType.WaitTimeForNextChangeWithDelay)
                WaitForNextChange_Callback(e.FullPath);
            else
                DoCallback(e.FullPath);
        }
        private void WaitForNoChanges_Callback(string fullPath)
        {
            // Events arrive on several worker threads; the lock lets only one of them start a wait
            // thread.
            lock (stopwatch)
            {
                // A further event during a wait only restarts the quiet timer, and the running
                // thread then sees the new elapsed time.
                if (stopwatch.IsRunning)
                    stopwatch.Restart();
                else
                {
                    stopwatch.Start();
                    (new Thread(() =>
                    {
                        Thread.CurrentThread.IsBackground = true;
                        while (true) {
                            lock (stopwatch)
                            {
                                // With TimeInMilliseconds 2000 and events at 0, 500 and 1200 ms,
                                // the timer restarts at 1200, so the callback runs at about 3200
                                // ms, up to 100 ms later because of the poll. Reset stops the
                                // stopwatch, so the next event starts a new wait thread.
                                if (stopwatch.ElapsedMilliseconds >= TimeInMilliseconds)
                                {
                                    stopwatch.Reset();
                                    break;
                                }
                                Log.Debug("WaitForNoChanges_Callback: {0} ms", stopwatch.ElapsedMilliseconds);
                            }
                            Thread.Sleep(100);
                        } 

                        Log.Debug("WaitForNoChanges_Callback: DoCallback()");
                        // The callback runs outside the lock, so new events can start another
                        // cycle while it runs. fullPath is the path of the event that started this
                        // wait.
                        DoCallback(fullPath);
                    })).Start();
                }
            }
        }
        private void WaitForNextChange_Callback(string fullPath)
        {
            // Events stay muted through the delay, the callback and the window, so changes in that
            // span raise no callback.
            watcher.EnableRaisingEvents = false;
            (new Thread(() =>
            {
                Thread.CurrentThread.IsBackground = true;
                if (DelayInMilliseconds > 0)
                    Thread.Sleep(DelayInMilliseconds);

                DoCallback(fullPath);

                if (TimeInMilliseconds > 0)
                    Thread.Sleep(TimeInMilliseconds);
                // Stop sets the field to null, so a stopped watcher is not re-enabled. The local
                // copy avoids reading the field twice.
                var currentWatcher = watcher;
                if (currentWatcher != null)
                    currentWatcher.EnableRaisingEvents = true;
            })).Start();
        }
        private void DoCallback(string fullPath)
        {
            // In the unlock mode a file still locked after the retries gives no callback.
            if (FWType == FileWatcherType.WaitForFileToBecomeUnlocked && !_WaitForFileToBecomeUnlocked(fullPath))
                return;
            // When no callback is set, the event is only logged.
            if (FileHasChanged_Callback != null)
            {
                FileHasChanged_Callback();
            }
        }

    }
}
