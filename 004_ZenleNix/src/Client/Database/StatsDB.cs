namespace ZenleNix.Client.Database
{
    using ZenleNix.Client.SQL;
    using ZenleNix.Core;
    using System;
    using System.Threading;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Process-wide logger used by proxy connections to queue statistics.
    /// </summary>
    public static class StatsDB
    {
        public static volatile StatsDB_Logger Logger = new StatsDB_Logger();
    }

    /// <summary>
    /// One access record waiting to be written. guid ties it to the traffic entries for the same
    /// connection.
    /// </summary>
    public class BufferedLogEntry
    {
        public Guid guid;
        public string host;
        public string path;
        public int port;
        public int accesstype;
        public Guid rule_guid_applied;
        public string referrer;
        public string useragent;
        public Guid process;
        public DateTime? date_created;
    }

    /// <summary>
    /// Traffic for one connection waiting to be added to its log row. Empty request or response
    /// strings mean nothing should be stored for that field.
    /// </summary>
    public class BufferedTrafficEntry
    {
        public Guid guid;
        public Int64 bytesin;
        public Int64 bytesout;
        public string request = "";
        public string response = "";
        public DateTime date_created;


    }

    public class StatsDB_Logger
    {
        // lock objects
        private static readonly object logEntryQueueLock = new object();
        private static readonly object trafficEntryQueueLock = new object();

        private Thread LoggerThread;


        private volatile List<BufferedLogEntry> _LogEntryQueue = new List<BufferedLogEntry>();
        private volatile List<BufferedTrafficEntry> _TrafficEntryQueue = new List<BufferedTrafficEntry>();
        /// <summary>
        /// Guids whose log rows have been flushed. Traffic is only written for these guids, so the
        /// row exists before the UPDATE runs. This list is never pruned.
        /// </summary>
        private volatile List<Guid> LoggedGuids = new List<Guid>();
        private volatile bool _shouldStop;

        /// <summary>
        /// Set when the worker thread exits, so DeInit can wait for the last flush to finish.
        /// </summary>
        private volatile ManualResetEvent _LoggerResetEvent = new ManualResetEvent(false);

        public void Init()
        {
            LoggerThread = new Thread(LoggerThread_DoWork);
            LoggerThread.IsBackground = true;
            LoggerThread.Start();
        }

        /// <summary>
        /// Blocks until the worker thread finishes its current flush, which can take up to one wait
        /// interval plus the flush time. Calling this before Init would block forever, because only
        /// the worker thread sets the event.
        /// </summary>
        public void DeInit()
        {
            Log.Debug("_shouldStop = true");
            _shouldStop = true;
            Log.Debug("_LoggerResetEvent.WaitOne");
            _LoggerResetEvent.WaitOne();
        }

        private void LoggerThread_DoWork()
        {
            try
            {
                try
                {
                    while (!_shouldStop)
                    {
                        FlushEntries();
                        // Sleeps in 100 ms steps so a stop request is noticed within about 0.1 s.
                        // For example, a setting of 5 gives 50 steps, which is about 5 s between
                        // flushes.
                        for (int i = 0; i < Config.Settings.StatsWaitUntilNextFlush * 10; i++)
                        {
                            if (_shouldStop)
                                break;
                            Thread.Sleep(100);
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Debug("LoggerThread: {0}", e);
                }
            }
            finally
            {
                // Always signalled, even after an exception, so DeInit never waits on a dead
                // thread.
                _LoggerResetEvent.Set();
            }

        }

        private void FlushEntries_Host()
        {
            // for faster access we clone the whole queue locally and immediately release the bloody lock

            List<BufferedLogEntry> localList = new List<BufferedLogEntry>();

            // if there is something in the queue to process
            if (_LogEntryQueue.Count > 0)
            {
                // lock it and fly safe
                lock (logEntryQueueLock)
                {
                    // clone queue to independent local list
                    foreach (BufferedLogEntry e in _LogEntryQueue)
                    {
                        localList.Add(e);
                    }

                    // clear original list to it can be filled again
                    _LogEntryQueue.Clear();
                }
            }

            if (localList.Count > 0)
            {
                // write the local list to the database
                using (StatsDB_Writer sdbw = new StatsDB_Writer())
                {
                    // The guids are added only after this call returns. Because the writer catches
                    // its own errors, a batch that was dropped after its retries still adds its
                    // guids here.
                    sdbw.FlushEntries_BufferedLog(localList);
                }

                // now the processing for that is done and we can add those guids to LoggedGuids for quick access on FlushEntries_Traffic
                foreach (BufferedLogEntry e in localList)
                {
                    LoggedGuids.Add(e.guid);
                }
            }
        }

        private void FlushEntries_Traffic()
        {
            // for faster access we clone the whole queue locally and immediately release the bloody lock

            List<BufferedTrafficEntry> localList = new List<BufferedTrafficEntry>();

            // if there is something in the queue to process
            if (_TrafficEntryQueue.Count > 0)
            {
                // lock it and fly safe
                lock (trafficEntryQueueLock)
                {
                    // clone queue to independent local list
                    foreach (BufferedTrafficEntry e in _TrafficEntryQueue)
                    {
                        localList.Add(e);
                    }

                    // clear original list to it can be filled again
                    _TrafficEntryQueue.Clear();
                }
            }

            if (localList.Count > 0)
            {
                //perform the logging queue processsing with the local list
                // IMPORTANT: only perform the entries if there is a loggedguids entry found
                // compress the entries by GUID to keep the number of queries small: sum the bytes in/out, take the max request/response

                List<BufferedTrafficEntry> PendingTrafficEntries = new List<BufferedTrafficEntry>();
                // Merges entries per connection. For example, two entries with 100 and 50 bytes
                // out become one entry with 150 bytes out. Max on strings is an ordinal-culture
                // comparison, and an empty string sorts before any header text, so a real header
                // wins over "".
                var MergedTrafficEntries = localList.GroupBy(p => p.guid)
                    .Select(g => new BufferedTrafficEntry()
                    {
                        guid = g.Key,
                        bytesin = g.Sum(x => x.bytesin),
                        bytesout = g.Sum(x => x.bytesout),
                        request = g.Max(a => a.request),
                        response = g.Max(b => b.response)
                    }
                );

                // now compare the stuff to what is writen yet
                List<BufferedTrafficEntry> EntriesToUpdate = new List<BufferedTrafficEntry>();
                foreach (var e in MergedTrafficEntries)
                {
                    // if the guid entry in the logged list, we are good to go to update that
                    if (LoggedGuids.Contains(e.guid))
                    {
                        EntriesToUpdate.Add(e);
                    }
                    else
                    {
                        // if it is not logged, proably we are not finished with the logentry update parallel to this task, but the following update will occur later
                        // so we just reenter the entry into the pending list queue so it eventually could be updating for later entries
                        PendingTrafficEntries.Add(e);
                    }

                }

                if (EntriesToUpdate.Count > 0)
                {
                    using (StatsDB_Writer sdbw = new StatsDB_Writer())
                    {
                        sdbw.FlushEntries_BufferedTraffic(EntriesToUpdate, 5);
                    }
                }

                // finally insert previously unhandled list to the original entries queue to process again later
                if (PendingTrafficEntries.Count > 0)
                {
                    lock (trafficEntryQueueLock)
                    {
                        _TrafficEntryQueue.AddRange(PendingTrafficEntries);
                    }
                }
            }
        }

        /// <summary>
        /// Host entries are flushed before traffic, so log rows flushed in this pass can take their
        /// traffic figures in the same pass.
        /// </summary>
        private void FlushEntries()
        {
            try
            {
                FlushEntries_Host();
                FlushEntries_Traffic();
            }
            catch
            {
                // errors are ignored so the logger thread keeps running
            }

        }


        public void AddLogEntry(Guid guid, string host, string path, int port, bool isSSLConnection, RuleAction type, string referrer, string useragent, Guid RuleGuidApplied, Guid requestingProcessGuid, DateTime? date_created = null)
        {
            if (!Config.IsLoggingEnabled(type, isSSLConnection))
            {
                // no logging at all
                return;
            }

            if (date_created == null)
            {
                // Local time is stored here, and the writer converts it to UTC.
                date_created = DateTime.Now;
            }

            BufferedLogEntry localEntry = new BufferedLogEntry();
            localEntry.host = host;
            localEntry.path = path;
            localEntry.port = port;
            localEntry.accesstype = (int)type;
            localEntry.rule_guid_applied = RuleGuidApplied;
            localEntry.useragent = useragent;
            localEntry.process = requestingProcessGuid;
            localEntry.date_created = date_created;
            localEntry.referrer = referrer;
            localEntry.guid = guid;

            // Only the list contents are locked. The worker swaps the contents under the same
            // lock.
            lock (logEntryQueueLock)
            {
                _LogEntryQueue.Add(localEntry);
            }
        }

        public void LogOutgoingTraffic(Guid guid, Int64 BytesOut, string request)
        {
            AddTrafficToLogEntry(guid, 0, BytesOut, request, response : "");
        }

        public void LogIncomingTraffic(Guid guid, Int64 BytesIn, string response)
        {
            AddTrafficToLogEntry(guid, BytesIn, 0, request: "", response: response);
        }



        private void AddTrafficToLogEntry(Guid guid, Int64 BytesIn, Int64 BytesOut, string request, string response)
        {

            BufferedTrafficEntry localEntry = new BufferedTrafficEntry();
            localEntry.bytesin = BytesIn;
            localEntry.bytesout = BytesOut;
            localEntry.guid = guid;
            localEntry.date_created = DateTime.Now;

            if (request != "")
                localEntry.request = request;

            if (response != "")
                localEntry.response = response;


            lock (trafficEntryQueueLock)
            {
                _TrafficEntryQueue.Add(localEntry);
            }
        }
    }
}
