/*
 * Tests the engine's internal rules directly, mostly without a gateway round trip. These cover
 * lookups in the files and folders lists, folder exclusion, whether and where a server document is
 * downloaded, and how server folder events and local events fill in paths. It also covers how the
 * events queue retries work and takes concurrent input. Entries and files live under the Rules
 * folder of the sync folder, and tests add list entries directly. Two tests reach the private
 * queue of EventsManager by reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Jallavex.Sync.Shared.DataContracts;
using Jallavex.Synchronization.Service;
using Jallavex.Synchronization.Service.EventsHandling;
using Jallavex.Synchronization.Service.JallavexListener;
using Jallavex.Synchronization.Service.OperationsHandlers;
using Jallavex.Synchronization.Service.SyncFilesList;
using Jallavex.Synchronizer.Service.SyncFoldersList;
using Jallavex.Synchronizer.Service.SyncSelective;
using Xunit;
using static Backend.Tests.Synchronization.EngineFixture;
using Files = Jallavex.Synchronization.Service.SyncFilesList.JallavexSyncFilesListManager;
using Folders = Jallavex.Synchronizer.Service.SyncFoldersList.JallavexSyncFoldersListManager;

namespace Backend.Tests.Synchronization
{
    [Collection("Engine")]
    public class SyncRulesTests
    {
        private readonly EngineFixture engine;

        public SyncRulesTests(EngineFixture engine)
        {
            this.engine = engine;
            engine.Syncing();
        }

        private string Local(string relative)
        {
            return Path.Combine(engine.SyncFolder, "Rules", relative);
        }

        [Fact]
        public void TheListsFindEntriesByPathIdAndNearestFolder()
        {
            // The wid value is used as it stands, only as a lookup key.
            var entry = new jallavex_sync_filesItem { kid = Guid.NewGuid().ToString(), pth = Local("l.txt"), wid = "4294967298" };
            Files.AddOrUpdate(entry);
            // Lookups by Windows path and by Jallavex id both ignore case.
            Assert.Same(entry, Files.Current[Files.HandlerTypes.Windows, Local("L.TXT")]);
            Assert.Same(entry, Files.Current[Files.HandlerTypes.WindowsId, "4294967298"]);
            Assert.Same(entry, Files.Current[Files.HandlerTypes.Jallavex, entry.kid.ToUpper()]);
            // A second entry with the same path replaces the first, so the old id no longer
            // resolves.
            Files.AddOrUpdate(new jallavex_sync_filesItem { kid = Guid.NewGuid().ToString(), pth = entry.pth });
            Assert.Null(Files.Current[Files.HandlerTypes.Jallavex, entry.kid]);

            Guid outer = Guid.NewGuid(), inner = Guid.NewGuid();
            Folders.Add(new jallavex_sync_foldersItem { kid = outer.ToString(), pth = Local("A") });
            Folders.Add(new jallavex_sync_foldersItem { kid = inner.ToString(), pth = Local(Path.Combine("A", "B")) });
            jallavex_sync_foldersItem found;
            // Nearest folder wins: A/B/C resolves to B, A resolves to itself, and A2 matches
            // nothing even though it begins with "A".
            Assert.True(Folders.TryGetFoldersListItem(Folders.HandlerTypes.Windows, new FileInformation { FolderPath = Local(Path.Combine("A", "B", "C")) }, out found));
            Assert.Equal(inner.ToString(), found.kid);
            Assert.True(Folders.TryGetFoldersListItem(Folders.HandlerTypes.Windows, new FileInformation { FolderPath = Local("A") }, out found));
            Assert.Equal(outer.ToString(), found.kid);
            Assert.False(Folders.TryGetFoldersListItem(Folders.HandlerTypes.Windows, new FileInformation { FolderPath = Local("A2") }, out found));
            // Removes both folders so later tests do not resolve paths to them.
            Assert.True(Folders.TryToRemoveFoldersListItem(outer) && Folders.TryToRemoveFoldersListItem(inner));
        }

        [Fact]
        public void AnExcludedFolderCoversItsSubfoldersOnly()
        {
            // Written to the current directory, the fixture's root; the excluded folder is
            // relative to the sync folder.
            File.WriteAllText("jallavex_sync_exclude.xml", "<jallavex_sync_exclude><folder>Rules\\Skip</folder></jallavex_sync_exclude>");
            try
            {
                Assert.True(SyncPathExcludeManager.isPathExcluded(Local("Skip"), engine.SyncFolder));
                Assert.True(SyncPathExcludeManager.isPathExcluded(Local(Path.Combine("Skip", "deep")), engine.SyncFolder));
                // "Skipper" starts with "Skip" but is a different folder, so it is not excluded.
                Assert.False(SyncPathExcludeManager.isPathExcluded(Local("Skipper"), engine.SyncFolder));
            }
            finally
            {
                SyncPathExcludeManager.ClearItems();
            }
            // With its rules cleared, the manager no longer reports the folder excluded, even
            // though the file is still there.
            Assert.False(SyncPathExcludeManager.isPathExcluded(Local("Skip"), engine.SyncFolder));
        }

        [Fact]
        public void AnIndexedDocumentIsDownloadedOnlyWhenTheServerCopyIsMoreThan100000TicksNewer()
        {
            var document = new FileInformation { BaseDocumentId = Guid.NewGuid(), FileName = "ts", FileExtension = ".txt", FolderPath = Local(""), AllowDownload = true };
            Write(Local("ts.txt"), "synced");
            // Indexed with ts 1000 ticks.
            Files.AddOrUpdate(new jallavex_sync_filesItem { kid = document.BaseDocumentId.ToString(), pth = Local("ts.txt"), ts = "1000", fid = Guid.Empty.ToString() });

            // 101000 is exactly 100000 ticks newer, which is not enough; 101001 is 100001 newer,
            // so the download is allowed.
            document.RemoteModificationDate = new DateTime(101000);
            Assert.False(new ServerFileEvent(document).CanDownloadFile(false));
            document.RemoteModificationDate = new DateTime(101001);
            Assert.True(new ServerFileEvent(document).CanDownloadFile(false));
        }

        [Fact]
        public void AnIndexedDocumentThatMovedIsDownloadedToItsNewPlace()
        {
            // Indexed under another root, then in another shared folder and directory; no local
            // file takes the new name.
            foreach (var old in new[] { Path.Combine(engine.Root, "old-root", "moved.txt"), Local(Path.Combine("Old", "moved.txt")) })
            {
                Write(old, "synced");
                var document = new FileInformation { BaseDocumentId = Guid.NewGuid(), FileName = "moved", FileExtension = ".txt", FolderPath = Local(""), SharedFolderId = Guid.NewGuid(), AllowDownload = true };
                // A random fid differs from the document's shared folder id, so the index entry
                // looks like another folder.
                Files.AddOrUpdate(new jallavex_sync_filesItem { kid = document.BaseDocumentId.ToString(), pth = old, ts = "1000", fid = Guid.NewGuid().ToString() });

                Assert.True(new ServerFileEvent(document).CanDownloadFile(false));

                // The download targets the new place, and the old entry is dropped from the index.
                Assert.Equal(Local("moved.txt"), document.LocalFilePath);
                Assert.Null(Files.Current[Files.HandlerTypes.Jallavex, document.BaseDocumentId.ToString()]);
                File.Delete(old); // not to be uploaded, now that it is no longer indexed
            }
        }

        [Fact]
        public void AFolderOfTheUserKeepsItsNameWhateverTheCaseOfTheOwner()
        {
            string name = "Mine" + Guid.NewGuid().ToString("N");
            var message = new SyncInstantMessage { SyncedObjectFamilyCode = "FOLDER", SyncedObjectId = Guid.NewGuid(), SyncedObjectDisplayName = name, EventOperationCode = "SET" };
            // The owner is "USER1" while the logged-in user is "user1". The folder must still be
            // created under its plain name, with no owner suffix.
            var ev = new ServerFolderEvent(message) { FolderInfo = new FolderInformation { FolderId = message.SyncedObjectId, FolderName = name, FolderPath = name, folderOwner = "USER1" } };

            ev.VerifyFolderPath();

            Assert.True(Directory.Exists(Path.Combine(engine.SyncFolder, name)));
            // Removed from the folders list so later tests do not see it.
            Folders.TryToRemoveFoldersListItem(message.SyncedObjectId);
        }

        [Fact]
        public void ADocumentWhoseNameIsTakenGetsTheDuplicateForm()
        {
            Guid id = Guid.NewGuid();
            // Another document already holds this path in the index.
            Files.AddOrUpdate(new jallavex_sync_filesItem { kid = Guid.NewGuid().ToString(), pth = Local("report.docx") });
            var document = new FileInformation { BaseDocumentId = id, FileName = "report", FileExtension = ".docx", FolderPath = Local(""), AllowDownload = true };

            Assert.True(new ServerFileEvent(document).CanDownloadFile(false));

            // The new document becomes name_id_.ext: for id X, report_X_.docx.
            Assert.Equal(Local("report_" + id + "_.docx"), document.LocalFilePath);
            Assert.True(document.IsDuplicate);
        }

        [Fact]
        public void ALocalFileTakesItsFolderRelativeToTheSyncRoot()
        {
            Write(Local(Path.Combine("Sub", "c.txt")), "local");
            // A Created event for Rules/Sub/c.txt, as a watcher would raise it.
            var ev = new LocalEvent(new FileSystemEventArgs(WatcherChangeTypes.Created, Local("Sub"), "c.txt"));

            Assert.True(ev.CanUploadFile());

            // The folder path is relative to the sync root and starts with a separator: \Rules\Sub
            // on Windows.
            Assert.Equal(Path.DirectorySeparatorChar + Path.Combine("Rules", "Sub"), ev.FileInfo.FolderPath);
            // The file exists, so the engine reads a real handle instead of "0".
            Assert.NotEqual("0", ev.FileInfo.LocalHandle);
        }

        /// <summary>
        /// Each verification counts itself and always asks to be queued again.
        /// </summary>
        private class FailingEvent : IEvent
        {
            public int Verifications;
            public VerificationResult Verify(List<IEvent> eventsList) { Verifications++; return VerificationResult.ReturnToQueue; }
            public FileInformation FileInfo { get; set; }
            public void HandleDelete() { }
            public string RawInfo() { return string.Empty; }
            public int Iteration { get; set; }
            public bool IsInitialization { get; set; }
        }

        private static Queue<IEvent> EventsQueue()
        {
            // Gets the private singleton, then its private queue field.
            var manager = typeof(EventsManager).GetProperty("Current", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            return (Queue<IEvent>)typeof(EventsManager).GetField("eventsQueue", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
        }

        [Fact]
        public void AnEventReturnedToTheQueueIsRetriedFiveTimesWhileOnline()
        {
            WaitFor(() => AgentSessionContext.Current.Status == ServiceStatus.Online);
            var ev = new FailingEvent();
            var queue = EventsQueue();

            // Enqueued under a lock on the queue itself, because EventsManager.Enqueue accepts
            // only file-system event args.
            lock (queue)
                queue.Enqueue(ev);

            // Six verifications are the first attempt plus five retries.
            WaitFor(() => EventsManager.IsIdle && ev.Verifications == 6);
            // Three more seconds without a seventh verification shows the retries have stopped.
            System.Threading.Thread.Sleep(3000);
            Assert.Equal(6, ev.Verifications);
        }

        [Fact]
        public void EventsEnqueuedOnSeveralThreadsAtOnceAreAllKept()
        {
            // Changes of a folder outside the sync folder: each is verified and ignored.
            string folder = Path.Combine(engine.Root, "burst");
            Directory.CreateDirectory(folder);
            WaitFor(() => EventsManager.IsIdle);
            var queue = EventsQueue();

            // Four threads each enqueue 10000 events, 40000 in all.
            System.Threading.Tasks.Parallel.For(0, 4, thread =>
            {
                for (int i = 0; i < 10000; i++)
                    EventsManager.Enqueue(new FileSystemEventArgs(WatcherChangeTypes.Changed, engine.Root, "burst"));
            });

            lock (queue)
                Assert.Equal(40000, queue.Count(ev => (ev as LocalEvent)?.EventArgs.FullPath == folder));
            // Draining before the test ends leaves the queue empty for the next test.
            WaitFor(() => EventsManager.IsIdle);
        }
    }
}
