/*
 * Queues file-system and server sync events and runs them through one background dispatcher loop
 * that verifies each event and then hands it to the download or upload manager, deletes it, drops
 * it or requeues it. A second background loop holds newly created local folders for at least two
 * seconds, then walks each one and enqueues a Created event for every file inside, unless a file
 * Created event from that folder has already been seen. Both loops are started by the first access
 * to the singleton, and they share the queues under locks taken on the queue objects. Path sets
 * for downloads, deletes, renames and uploads let other code ask whether the agent itself is
 * touching a path, and they drive the status reported for that path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jallavex.Sync.Shared.DataContracts;
using System.IO;
using Jallavex.Synchronization.Service.SyncFilesList;
using System.Threading.Tasks;
using System.Threading;
using Jallavex.Synchronizer.Service.SyncFoldersList;
using Jallavex.Synchronization.Service.OperationsHandlers;

namespace Jallavex.Synchronization.Service.EventsHandling
{
    internal sealed class EventsManager
    {
        /// <summary>
        /// Both dispatcher loops pause this long, in milliseconds, after every pass, whether the
        /// pass did work, returned early or threw.
        /// </summary>
        private const int dispatcherSleepInterval = 1000;
        /// <summary>
        /// Wait between checks of the queue length while a burst of events may still be arriving;
        /// see AllEventsEntered.
        /// </summary>
        private const int waitforAllEventsInterval= 1000;
        /// <summary>
        /// A requeued event is dropped once its Iteration exceeds this, so while online it can be
        /// put back at most five times.
        /// </summary>
        private const int eventRetryLimit = 5;

        private static EventsManager _instance;
        private static readonly object instanceLock = new object();

        /// <summary>
        /// Main queue: local file-system events and server messages, filled from any thread and
        /// drained by EventsDispatcher; every requeued event also lands here.
        /// </summary>
        private Queue<IEvent> eventsQueue;
        /// <summary>
        /// Drained before eventsQueue whenever it holds anything; see EnqueuePending.
        /// </summary>
        private Queue<IEvent> pendingEventsQueue;
        /// <summary>
        /// Created local folders waiting to have their contents scanned, in arrival order, so the
        /// head is the oldest.
        /// </summary>
        private Queue<PendingFolder> pendingFolders;

        /// <summary>
        /// Paths the agent is currently writing, deleting, renaming or uploading; each set is
        /// locked on itself and holds a path at most once.
        /// </summary>
        private HashSet<string> downloading;
        private HashSet<string> deleting;
        private HashSet<string> renaming;
        private HashSet<string> uploading;

        /// <summary>
        /// A created folder plus the time it was reported, used to hold it back for two seconds
        /// before scanning.
        /// </summary>
        private struct PendingFolder
        {
            public string FolderPath { get; set; }
            public DateTime PendingStartTime { get; set; }
        }

        Task eventsDispatcherTask = null;
        Task pendingFoldersDispatcherTask = null;
        /// <summary>
        /// Folder paths for which a file Created event was seen since the last pending-folder pass;
        /// it may hold duplicates and is cleared at the end of each pass.
        /// </summary>
        Queue<string> pendingFoldersToIgnore;

        /// <summary>
        /// Runs once, from Current; both loops start here, so nothing is dispatched until the
        /// singleton is first touched.
        /// </summary>
        private EventsManager()
        {
            this.eventsQueue = new Queue<IEvent>();
            this.pendingEventsQueue = new Queue<IEvent>();
            this.downloading = new HashSet<string>();
            this.deleting = new HashSet<string>();
            this.renaming = new HashSet<string>();
            this.uploading = new HashSet<string>();
            this.pendingFolders = new Queue<PendingFolder>();
            this.pendingFoldersToIgnore = new Queue<string>();

            eventsDispatcherTask = new Task( EventsDispatcher);
            eventsDispatcherTask.Start();

            pendingFoldersDispatcherTask = new Task(PendingFoldersDispatcher);
            pendingFoldersDispatcherTask.Start();
        }

        private void PendingFoldersDispatcher()
        {
            while (true)
            {
                // The loop returns only when one of the tasks has ended; this loop also stops once
                // the events dispatcher is no longer running.
                if (pendingFoldersDispatcherTask.IsCanceled
                        || pendingFoldersDispatcherTask.IsCompleted
                        || pendingFoldersDispatcherTask.IsFaulted)
                    return;

                if (eventsDispatcherTask.IsCanceled
                    || eventsDispatcherTask.IsCompleted
                    || eventsDispatcherTask.IsFaulted)
                    return;
                
                // Any exception is written to the Windows event log and the loop carries on after
                // the usual pause.
                try
                {
                    // The lock covers the whole pass, so LocalFolderCreated blocks until the pass
                    // ends and cannot change the batch being counted.
                    lock (this.pendingFolders)
                        if (this.pendingFolders.Count > 0)                        
                            DispatchPendingFolders(this.pendingFolders.Count, pendingFolders);
                }
                catch (Exception ex)
                { System.Diagnostics.EventLog.WriteEntry("Jallavex", "PendingFoldersDispatcher - " + ex, System.Diagnostics.EventLogEntryType.Error); }
                finally
                {
                    Thread.Sleep(EventsManager.dispatcherSleepInterval);
                }
            }
        }

        private void DispatchPendingFolders(int currentCounter, Queue<PendingFolder> pendingFolders)
        {
            // Only the head's age is checked. If the oldest folder is under two seconds old, the
            // whole pass is skipped; otherwise every folder counted at entry is handled. Example:
            // folders queued at 0 s and 1.5 s, pass at 2.2 s: both are scanned.
            var pendingFolder = pendingFolders.Peek();

            if (System.DateTime.Now.Subtract(pendingFolder.PendingStartTime).TotalSeconds < 2)
                return;

            Dictionary<string,string> pendingFoldersToIgnoreDictionary = null;
            lock (pendingFoldersToIgnore)
            {
                // Distinct is needed because ToDictionary throws on a duplicate key, and the same
                // folder is added once per file Created event in it.
                pendingFoldersToIgnoreDictionary = pendingFoldersToIgnore.Distinct().ToDictionary(item => item);

                // currentCounter is the count taken at entry; the caller's lock keeps it equal to
                // the queue length here.
                for (int i = 0; i < currentCounter; i++)
                {
                    // A folder is skipped when a file Created event from it has been seen
                    // (LocalEvent.Verify), so its files are not enqueued a second time. A folder
                    // whose scan throws is dequeued all the same, so it does not block the others.
                    try
                    {
                        if (!pendingFoldersToIgnoreDictionary.ContainsKey(pendingFolder.FolderPath))
                            HandlePendingFolder(pendingFolder);
                    }
                    finally
                    {
                        pendingFolders.Dequeue();
                    }
                    // Peek on an empty queue throws, so the next head is read only when one
                    // remains.
                    if(pendingFolders.Count > 0)
                        pendingFolder = pendingFolders.Peek();                
                }

                // Clearing here means an ignore entry affects only the pass that follows it;
                // entries added after this point wait for the next pass.
                pendingFoldersToIgnore.Clear();
            }
        }

        /// <summary>
        /// Called with a PendingFolder for the top folder and with null plus a DirectoryInfo when
        /// recursing, so pendingFolder is read only when subDirInfo is null.
        /// </summary>
        private void HandlePendingFolder(PendingFolder? pendingFolder, DirectoryInfo subDirInfo = null)
        {
            var dirInfo = subDirInfo ?? new DirectoryInfo(pendingFolder.Value.FolderPath);

            // The folder may be gone by the time its delay has passed; it is then skipped without
            // any event.
            if (!dirInfo.Exists)
                return;

            var files = dirInfo.GetFiles();
            var dirs = dirInfo.GetDirectories();

            // Each file becomes a synthetic Created event in eventsQueue, so it passes through the
            // same LocalEvent checks as a file the watcher reported.
            foreach (var file in files)
                EventsManager.Enqueue(new FileSystemEventArgs(WatcherChangeTypes.Created, dirInfo.FullName, file.Name));

            // Recursion walks the whole tree depth-first; files at every level are enqueued, but
            // the folders themselves are not.
            foreach (var dir in dirs)
                HandlePendingFolder(null, dir);            
        }

        /// <summary>
        /// Created on first use, and that first access starts both dispatcher tasks. The lock
        /// keeps a first use on two threads at once from making two managers.
        /// </summary>
        static EventsManager Current
        {
            get
            {
                lock (instanceLock)
                    if (_instance == null)
                        _instance = new EventsManager();
                return _instance;
            }
        }

        /// <summary>
        /// Wraps a watcher event in a LocalEvent; the first call to any Enqueue also starts both
        /// dispatchers through Current.
        /// </summary>
        public static void Enqueue(FileSystemEventArgs eventArgs)
        {
            lock (EventsManager.Current.eventsQueue)
                EventsManager.Current.eventsQueue.Enqueue(new LocalEvent(eventArgs));
        }

        internal static void Enqueue(JallavexListener.SyncInstantMessage syncInstantMessage)
        {
            // The family code chooses the event type: "FOLDER" gives a folder event, and any other
            // value, null included, gives a file event.
            if (syncInstantMessage.SyncedObjectFamilyCode == "FOLDER")
            {
                lock (EventsManager.Current.eventsQueue)
                    EventsManager.Current.eventsQueue.Enqueue(new ServerFolderEvent(syncInstantMessage));
            }
            else
            {
                lock (EventsManager.Current.eventsQueue)
                    EventsManager.Current.eventsQueue.Enqueue(new ServerFileEvent(syncInstantMessage));
            }
        }

        /// <summary>
        /// Each pass drains at most one queue, and pendingEventsQueue has priority; eventsQueue is
        /// looked at only when nothing is pending.
        /// </summary>
        public void EventsDispatcher()
        {
            while (true)
            {
                if (eventsDispatcherTask.IsCanceled
                    || eventsDispatcherTask.IsCompleted
                    || eventsDispatcherTask.IsFaulted)
                    return;

                try
                {
                    if (this.pendingEventsQueue.Count > 0)
                    {
                        DispatchEvents(this.pendingEventsQueue.Count, this.pendingEventsQueue);
                    }
                    else
                    {
                        if (this.eventsQueue.Count > 0)
                            DispatchEvents(this.eventsQueue.Count, this.eventsQueue);   
                    }
                }
                catch (Exception ex)
                { System.Diagnostics.EventLog.WriteEntry("Jallavex", "EventsDispatcher - " + ex, System.Diagnostics.EventLogEntryType.Error); }
                finally
                {                    
                    Thread.Sleep(EventsManager.dispatcherSleepInterval);
                }
            }
        }

        private void DispatchEvents(int numberOfEvents, Queue<IEvent> queue)
        {
            // The first wait plus the loop below let a burst finish arriving before the batch is
            // fixed. Example: 3 events at entry, 5 after one second, 5 again a second later: the
            // loop sees 3≠5, stores 5, sleeps, then sees 5=5 and takes a batch of 5.
            Thread.Sleep(EventsManager.waitforAllEventsInterval);

            while (!AllEventsEntered(ref numberOfEvents, queue))
                Thread.Sleep(EventsManager.waitforAllEventsInterval);
            
            // This snapshot is passed to every Verify call, so each event can see the other events
            // in its batch. The queue is locked for each access, as other threads enqueue into it.
            List<IEvent> eventsToProcess;
            lock (queue)
                eventsToProcess = queue.Take(numberOfEvents).ToList();

            // Exactly numberOfEvents items are dequeued; events added after the count was fixed
            // stay for a later pass.
            for (int i = 0; i < numberOfEvents; i++)
            {
                IEvent ev;
                lock (queue)
                    ev = queue.Dequeue();

                if (ev == null)
                    continue;

                // Verify may itself do work, such as registering a pending folder, before it
                // returns the action to take.
                switch (ev.Verify(eventsToProcess))
                {
                    case VerificationResult.DownloadFolder:
                        (ev as ServerFolderEvent).VerifyFolderPath();
                        var events = (ev as ServerFolderEvent).GetFileEvents();

                        foreach (var eventItem in events)
                        {
                            OperationsHandlers.DownloadManager.Add(eventItem);
                        }

                        break;

                    case VerificationResult.DeleteFolder:
                        ev.HandleDelete();
                        break;

                    case VerificationResult.UploadDocument:
                        OperationsHandlers.UploadManager.Add(ev);
                        break;

                    case VerificationResult.DownloadDocument:
                        OperationsHandlers.DownloadManager.Add(ev);
                        break;

                    case VerificationResult.DeleteDocument:
                        ev.HandleDelete();
                        break;
                    case VerificationResult.Ignore:
                        break;

                    case VerificationResult.ReturnToQueue:

                        // Iteration grows only while the service is online, so time spent offline
                        // requeues events without using up retries. Example: online, Iteration
                        // goes from 5 to 6, which exceeds the limit, and the event is dropped.
                        if (AgentSessionContext.Current.Status == ServiceStatus.Online)
                            ev.Iteration += 1;
                        
                        if (ev.Iteration > EventsManager.eventRetryLimit)
                            break;
                        
                        // Requeued events always go to eventsQueue, even when taken from
                        // pendingEventsQueue, so they wait behind anything pending.
                        lock (this.eventsQueue)
                            this.eventsQueue.Enqueue(ev);
                        
                        break;
                    
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Returns true when the count is unchanged since the last check; otherwise it stores the
        /// new count through ref so that the caller compares against it next time.
        /// </summary>
        private bool AllEventsEntered(ref int numberOfEvents, Queue<IEvent> queue)
        {
            if (numberOfEvents != queue.Count)
            {
                numberOfEvents = queue.Count;
                return false;
            }
            return true;
        }

        internal static void Downloading(string targetPath)
        {
            EventsManager.Current.DownloadingFile(targetPath);
        }

        /// <summary>
        /// InProgress is set only on the first report for a path; repeated reports while the path
        /// is listed do nothing.
        /// </summary>
        private void DownloadingFile(string targetPath)
        {
            lock (downloading)
            {
                if (!downloading.Contains(targetPath))
                {
                    AgentSessionContext.SetStatus(SyncStatus.InProgress, targetPath);
                    downloading.Add(targetPath);
                }
            }
        }

        internal static bool IsBeingDownloaded(string filePath)
        {
            return Current.DownloadCheck(filePath);
        }

        private bool DownloadCheck(string filePath)
        {
            lock (downloading)
            {
                return downloading.Contains(filePath);
            }
        }

        internal static void DownloadCompleted(string targetPath, string error = null)
        {
            Current.DownloadComplete(targetPath, error);
        }

        /// <summary>
        /// A completion for a path that isn't listed changes neither the set nor the status; any
        /// error is passed along with the Synchronized status.
        /// </summary>
        private void DownloadComplete(string filePath, string error)
        {
            lock (downloading)
            {
                if (downloading.Contains(filePath))
                {                    
                    AgentSessionContext.SetStatus(SyncStatus.Synchronized, filePath, error);
                    downloading.Remove(filePath);
                }
            }
        }

        internal static bool IsBeingDeleted(string filePath)
        {
            return Current.DeleteCheck(filePath);
        }

        private bool DeleteCheck(string filePath)
        {
            lock (deleting)
            {
                return deleting.Contains(filePath);
            }
        }

        internal static void Deleting(string filePath)
        {
            Current.DeletingFile(filePath);
        }

        /// <summary>
        /// Same pattern as downloads: DeleteInProgress on the first report, then Deleted with any
        /// error when a listed path completes.
        /// </summary>
        private void DeletingFile(string filePath)
        {
            lock (deleting)
            {
                if (!deleting.Contains(filePath))
                {
                    AgentSessionContext.SetStatus(SyncStatus.DeleteInProgress, filePath);
                    deleting.Add(filePath);
                }
            }
        }

        internal static void DeleteCompleted(string filePath, string error = null)
        {
            Current.DeleteComplete(filePath, error);
        }

        private void DeleteComplete(string filePath, string error)
        {
            lock (deleting)
            {
                if (deleting.Contains(filePath))
                {
                    AgentSessionContext.SetStatus(SyncStatus.Deleted, filePath, error);
                    deleting.Remove(filePath);
                }
            }
        }

        internal static void Renaming(string targetPath)
        {
            Current.RenamingFile(targetPath);
        }

        /// <summary>
        /// Renames are only tracked; no status is set when they start or complete.
        /// </summary>
        private void RenamingFile(string targetPath)
        {
            lock (renaming)
            {
                if (!renaming.Contains(targetPath))
                    renaming.Add(targetPath);
            }
        }

        internal static bool IsBeingRenamed(string filePath)
        {
            return Current.RenameCheck(filePath);
        }

        private bool RenameCheck(string filePath)
        {
            lock (renaming)
            {
                return renaming.Contains(filePath);
            }
        }

        internal static void RenameCompleted(string targetPath)
        {
            Current.RenameComplete(targetPath);
        }

        private void RenameComplete(string filePath)
        {
            lock (renaming)
            {
                if (renaming.Contains(filePath))
                    renaming.Remove(filePath);
            }
        }

        internal static void Uploading(string targetPath)
        {
            Current.UploadingFile(targetPath);
        }

        /// <summary>
        /// Same pattern: LocalUploadInProgress on the first report, then Uploaded with any error
        /// when a listed path completes.
        /// </summary>
        private void UploadingFile(string targetPath)
        {
            lock (uploading)
            {
                if (!uploading.Contains(targetPath))
                {
                    AgentSessionContext.SetStatus(SyncStatus.LocalUploadInProgress, targetPath);
                    uploading.Add(targetPath);
                }
            }
        }

        internal static bool IsBeingUploaded(string filePath)
        {
            return Current.UploadCheck(filePath);
        }

        private bool UploadCheck(string filePath)
        {
            lock (uploading)
            {
                return uploading.Contains(filePath);
            }
        }

        internal static void UploadCompleted(string targetPath, string error = null)
        {
            Current.UploadComplete(targetPath, error);
        }

        private void UploadComplete(string filePath, string error)
        {
            lock (uploading)
            {
                if (uploading.Contains(filePath))
                {
                    AgentSessionContext.SetStatus(SyncStatus.Uploaded, filePath, error);
                    uploading.Remove(filePath);
                }
            }
        }

        internal static void RaiseSyncEvent(Guid guid, Gatway.WS.Sync.Contracts.DataContracts.SyncedDocument syncedDocument)
        {            
            // Builds an initialization message from a synced document and sends it down the normal
            // server-message path; folders get operation SET and documents get MODIFIED.
            EventsManager.Enqueue
                (    
                    new JallavexListener.SyncInstantMessage()
                    {
                        SyncedObjectFamilyCode = syncedDocument.FamilyCode,
                        SyncedObjectId = syncedDocument.DocumentId,
                        SyncedObjectDisplayName = syncedDocument.DocumentName,
                        ExternalToken = syncedDocument.ExternalToken,
                        EventOperationCode = syncedDocument.FamilyCode == "FOLDER" ? "SET" : "MODIFIED",
                        EventSubType = "INITIALIZATION"
                    }                    
                );
        }

        internal static void EnqueuePending(FileSystemEventArgs fileSystemEventArgs)
        {
            // Pending events go ahead of the rest: EventsDispatcher drains this queue before
            // eventsQueue.
            lock (EventsManager.Current.pendingEventsQueue)
                EventsManager.Current.pendingEventsQueue.Enqueue(new LocalEvent(fileSystemEventArgs));
        }

        internal static void LocalFolderCreated(string folderPath)
        {
            // The timestamp starts the two-second hold checked in DispatchPendingFolders; this
            // enqueue waits while a pass holds the lock.
            lock (EventsManager.Current.pendingFolders)
                EventsManager.Current.pendingFolders.Enqueue(new PendingFolder() { FolderPath = folderPath, PendingStartTime = System.DateTime.Now });
        }

        internal static void LocalFolderDeleted(string folderPath)
        {
        }

        internal static void LocalFolderRenamed(string folderPath)
        {
        }

        /// <summary>
        /// True while no event waits in a queue and no path is being downloaded or uploaded.
        /// </summary>
        internal static bool IsIdle
        {
            get { return Current.eventsQueue.Count == 0 && Current.pendingEventsQueue.Count == 0 && Current.pendingFolders.Count == 0 && Current.downloading.Count == 0 && Current.uploading.Count == 0; }
        }

        /// <summary>
        /// With isFolderPath true the argument is the folder itself; otherwise its parent directory
        /// is used. The lock keeps this from interleaving with a dispatch pass.
        /// </summary>
        internal static void UnsetPendingFoldersByFilePath(string filePath, bool isFolderPath = false)
        {
            lock (EventsManager.Current.pendingFoldersToIgnore)
                EventsManager.Current.pendingFoldersToIgnore.Enqueue(isFolderPath ? filePath : System.IO.Path.GetDirectoryName(filePath));
        }
    }
}
