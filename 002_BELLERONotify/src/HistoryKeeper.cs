/*
 * Runs a background queue that fetches, for each queued view, the history versions the local copy
 * lacks. Callers enqueue views through the public DownloadMissingVersion(List<View>), which
 * appends them to the shared messageQueue and wakes the three worker threads started in the static
 * constructor. Each worker takes one view at a time under MessageQueueLocker and calls the private
 * DownloadMissingVersion(View). That method asks the history server for the view's version list,
 * downloads and saves each version not found in the view's info file, and puts the view back at
 * the queue's tail whenever a step fails. Shutdown sets the interrupt flag and wakes all workers
 * so they leave their loops.
 */
using log4net;
using Newtonsoft.Json;
using BELLERO.Client.Common;
using System;
using System.Collections.Generic;

namespace BELLERO.Notify
{
    public class HistoryKeeper
    {
        private static ILog log = Logger.getLogger();

        /// <summary>
        /// Sized by numThread in the static constructor; slot i - 1 holds the thread named
        /// DownloadHistory plus i.
        /// </summary>
        private static System.Threading.Thread[] downloadHistoryPool = null;
        private static int numThread = 3;

        /// <summary>
        /// FIFO of views awaiting a history check: within this class producers append with AddLast
        /// and workers take First, in each case while holding MessageQueueLocker.
        /// </summary>
        public static LinkedList<View> messageQueue = new LinkedList<View>();

        /// <summary>
        /// Serves both as the lock guarding messageQueue and as the Monitor object that idle
        /// workers Wait on and producers PulseAll.
        /// </summary>
        public static object MessageQueueLocker = new object();

        /// <summary>
        /// Volatile so every worker sees the write from Shutdown at its next loop check without
        /// holding the lock.
        /// </summary>
        private static volatile bool interrupt = false;

        /// <summary>
        /// Runs once, on the first use of HistoryKeeper, so the workers start as soon as any member
        /// is touched; an exception while starting is logged and leaves any threads already started
        /// running.
        /// </summary>
        static HistoryKeeper()
        {
            try
            {
                downloadHistoryPool = new System.Threading.Thread[numThread];
                // The loop runs i = 1 to 3, naming the threads DownloadHistory1 to
                // DownloadHistory3 and storing each at index i - 1.
                for (int i = 1; i <= numThread; i++)
                {
                    System.Threading.Thread t = new System.Threading.Thread(DownloadHistoryMain);
                    // A freshly constructed Thread has no name, so this branch always assigns one.
                    if (t.Name == null)
                    {
                        t.Name = "DownloadHistory" + i;
                    }
                    // Threads are foreground by default, so they keep running until interrupt is
                    // set.
                    t.Start();
                    downloadHistoryPool[i - 1] = t;
                }

                log.Info("Downalod views history service started with " + numThread + " threads.");
            }
            catch (Exception ex) { log.Error(ex.Message, ex); }
        }


        /// <summary>
        /// The outer loop restarts the inner one after an exception is logged, so a worker ends
        /// only once interrupt is set.
        /// </summary>
        private static void DownloadHistoryMain()
        {
            while (!interrupt)
            {
                try
                {
                    while (!interrupt)
                    {
                        
                        View v = null;
                        lock (MessageQueueLocker)
                        {
                            if (messageQueue.Count == 0)
                            {
                                // Wait releases the lock while blocked and reacquires it before
                                // returning.
                                System.Threading.Monitor.Wait(MessageQueueLocker);
                                // A Shutdown pulse wakes the waiter; without this check the woken
                                // worker would go on to the queue instead of leaving.
                                if (interrupt)
                                {
                                    break;
                                }
                            }
                            // Checked again because PulseAll wakes all three workers for one
                            // append and another worker may already have taken the only item; a
                            // worker that finds the queue empty loops back to wait.
                            if (messageQueue.Count > 0)
                            {
                                v = messageQueue.First.Value;
                                messageQueue.RemoveFirst();
                            }
                        }
                        // The download runs outside the lock so other workers can dequeue
                        // meanwhile; when versioning is off or no history server is set, the
                        // dequeued view is dropped without being put back.
                        if (v != null)
                        {
                            if (BELLERO.Client.Common.Configurator.config.versioningEnabled)
                            {
                                if (BELLERO.Notify.Net.historyServer != null)
                                {
                                    DownloadMissingVersion(v);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex) { log.Error("", ex); }
            }
        }

        /// <summary>
        /// Enqueues every view in order and wakes all workers with a single PulseAll; when
        /// versioning is disabled nothing is queued. Always returns an empty string, and a null
        /// list throws inside the try and is only logged.
        /// </summary>
        public static string DownloadMissingVersion(List<View> views)
        {
            try
            {
                if (BELLERO.Client.Common.Configurator.config.versioningEnabled)
                {
                    lock (MessageQueueLocker)
                    {
                        foreach (View view in views)
                        {
                            LinkedListNode<View> node = messageQueue.AddLast(view);
                        }
                        System.Threading.Monitor.PulseAll(MessageQueueLocker);
                    }
                }
            }
            catch (Exception ex) { log.Error("create download View History wait queue", ex); }
            return "";
        }

        /// <summary>
        /// Handles one view; on failure the view is appended at the tail, so other queued views are
        /// processed before it is retried.
        /// </summary>
        private static void DownloadMissingVersion(View view)
        {
            try
            {
                if (BELLERO.Client.Common.Configurator.config.versioningEnabled)
                {
                    String versionsFileinfo = null;
                    
                    if (BELLERO.Notify.Net.historyServer == null)
                    {
                        return;
                    }
                    
                    List<HistoryVersion> missing = null;
                    String metadata = null;
                    if (view != null && view.metadata != null)
                    {
                        // Metadata is sent as its string form, or as null when the view has none.
                        metadata = view.metadata.ToString();
                    }
                    ViewObj viewObj = new ViewObj(view.id, view.view_server, metadata);
                    try
                    {
                        String json = JsonConvert.SerializeObject(viewObj);
                        long connectionTime = 0l;
                        // takeHistory returns the list of versions the server holds for this view;
                        // a transport or parse error requeues the view and stops here.
                        missing = JsonConvert.DeserializeObject<List<HistoryVersion>>(BELLERO.Notify.Net.doPostUTF8(BELLERO.Notify.Net.historyServer, "history/object/takeHistory", true, json, ref connectionTime, false));
                    }
                    catch (Exception e)
                    {
                        log.Error("", e);
                        lock (MessageQueueLocker)
                        {
                            LinkedListNode<View> node = messageQueue.AddLast(view);
                            System.Threading.Monitor.PulseAll(MessageQueueLocker);
                        }
                        return;
                    }
                    if (missing != null)
                    {
                        bool toWait = false;
                        foreach (HistoryVersion historyVersion in missing)
                        {
                            // The info file is read again for every version and is keyed by
                            // version number.
                            Dictionary<long, VersionInfo> fileInfo = FileUtil.readInfoFileView(view);
                            try
                            {
                                // A version absent from the info file, or any version when there
                                // is no info file, is fetched from takVersion with requiredVersion
                                // set to its number and fromVersion to 0; for version 7 that is
                                // HistoryVersionRequest(viewObj, 7, 0).
                                if (fileInfo == null || !fileInfo.ContainsKey(historyVersion.version_number))
                                {
                                    long lowerVersion = historyVersion.version_number;
                                    long upperVersion = 0;
                                    String req = JsonConvert.SerializeObject(new HistoryVersionRequest(viewObj, lowerVersion, upperVersion));
                                    long connectionTime = 0l;
                                    HistoryVersionResponse historyVersionResponse = JsonConvert.DeserializeObject<HistoryVersionResponse>(BELLERO.Notify.Net.doPostUTF8(BELLERO.Notify.Net.historyServer, "history/object/takVersion", true, req, ref connectionTime, false));

                                    // When the view file is already on disk with a sequence number
                                    // above 0, the fetched versions are saved with logMissing
                                    // false.
                                    bool logMissing = true;
                                    if (FileUtil.HaveView(view, ObjType.VIEW_FILE)) {
                                        if(FileUtil.getSequenceNumber(view) > 0)
                                        {
                                            logMissing = false;
                                        }
                                    }
                                    foreach (PullResponse pullResponse in historyVersionResponse.pullResponses)
                                    {
                                        // Each returned pull response is saved with the creation
                                        // time and sender taken from the history list entry.
                                        FileUtil.SaveView(pullResponse, view, logMissing, pullResponse.seqNum, historyVersion.creation_time, false, true, historyVersion.sender);
                                    }
                                }
                                else
                                {
                                    VersionInfo versionInfo;
                                    // For a version already on disk, only a missing or empty
                                    // sender is filled in from the server entry.
                                    if (fileInfo.TryGetValue(historyVersion.version_number, out versionInfo))
                                    {
                                        if (versionInfo.sender == null || versionInfo.sender == "")
                                            versionInfo.sender = historyVersion.sender;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // An error on one version marks the view for retry, but the loop
                                // goes on with the remaining versions.
                                log.Error("Base64 conversion", ex);
                                toWait = true;
                            }
                            finally
                            {
                                if (versionsFileinfo != null)
                                {
                                    if (System.IO.File.Exists(versionsFileinfo))
                                    {
                                        System.IO.File.Delete(versionsFileinfo);
                                    }
                                }
                                // Forces a full collection and waits for finalizers after every
                                // version, so the cost grows with the number of versions.
                                GC.Collect();
                                GC.WaitForPendingFinalizers();
                            }
                        }
                        // A view with any failed version goes back to the queue before
                        // removeUntaggedFile runs, so that cleanup happens only when no version
                        // failed.
                        if (toWait)
                        {
                            lock (MessageQueueLocker)
                            {
                                LinkedListNode<View> node = messageQueue.AddLast(view);
                                System.Threading.Monitor.PulseAll(MessageQueueLocker);
                            }
                            return;
                        }
                    }
                    // Also reached when takeHistory answered null, in which case missing is passed
                    // as null.
                    FileUtil.removeUntaggedFile(view, missing);
                }
            }
            catch (Exception ex)
            {
                // Any other failure, including one in removeUntaggedFile, requeues the view the
                // same way.
                log.Error("Base64 conversion", ex);
                lock (MessageQueueLocker)
                {
                    LinkedListNode<View> node = messageQueue.AddLast(view);
                    System.Threading.Monitor.PulseAll(MessageQueueLocker);
                }
            }
        }

        /// <summary>
        /// Does not wait for the workers: a worker in the middle of a download finishes that view
        /// before it sees the flag, and views still queued stay there.
        /// </summary>
        public static void Shutdown()
        {
            log.Info("Start shutdown download missing version service.");
            interrupt = true;
            lock (MessageQueueLocker)
            {
                // Pulsing under the lock wakes every worker blocked in Wait so each can see
                // interrupt and return.
                System.Threading.Monitor.PulseAll(MessageQueueLocker);
            }
            log.Info("Shutdown download missing version service.");
        }
    }
}
