/*
 * Drives the engine's main jobs end to end through InternalCommunicationService against the shared
 * fixture. These cover login and organization choice, binding the sync folder, full sync, local
 * uploads, server changes arriving through the listener, name clashes, index cleanup and the
 * online/offline ping. Tests poll the sync folder, the repository on disk and the files index.
 * Before asserting that something did not happen, they wait for idle. The constructor does not
 * call Syncing, so the first two tests drive login and folder binding themselves, while the rest
 * call it on entry.
 */
using System;
using System.IO;
using System.Linq;
using Jallavex.Sync.Shared.DataContracts;
using Jallavex.Synchronization.Service;
using Jallavex.Synchronization.Service.Settings;
using Jallavex.Synchronization.Service.SyncFilesList;
using Jallavex.Synchronization.Service.WCF.Services;
using Microsoft.Win32;
using Xunit;
using static Backend.Tests.Synchronization.EngineFixture;
using Files = Jallavex.Synchronization.Service.SyncFilesList.JallavexSyncFilesListManager;

namespace Backend.Tests.Synchronization
{
    /// <summary>
    /// Shares the fixture with the other engine classes; tests in one collection do not run in
    /// parallel.
    /// </summary>
    [Collection("Engine")]
    public class SyncJobsTests
    {
        private readonly EngineFixture engine;

        public SyncJobsTests(EngineFixture engine)
        {
            this.engine = engine;
        }

        [Fact]
        public void LogInReturnsTheOrganizationsAndSetOrganizationStoresTheSession()
        {
            // A wrong password yields null rather than an empty list; the right one returns both
            // configured organizations.
            Assert.Null(InternalCommunicationService.SetUserCredentials("user1", "wrong"));
            Assert.Equal(2, InternalCommunicationService.SetUserCredentials("user1", "pass1").Count);

            InternalCommunicationService.SetOrganization(Tenant, "Organization One");

            var settings = InternalCommunicationService.GetCurrentSettings();
            // Compared as one array so a single assertion reports all three values.
            Assert.Equal(new object[] { "user1", "Organization One", true }, new object[] { settings.Username, settings.Organization, settings.hasPassword });
        }

        [Fact]
        public void SetSyncFolderSavesTheFolderClearsTheListsAndStartsTheSync()
        {
            engine.LogIn();
            // A stale Windows-path entry that must vanish once the folder is set.
            Files.AddOrUpdate(new jallavex_sync_filesItem { kid = Guid.NewGuid().ToString(), pth = "/stale", ts = "1" });

            InternalCommunicationService.SetSyncFolder(engine.SyncFolder);

            // The 5 s ping may already have turned the started session Online.
            Assert.Contains(AgentSessionContext.Current.Status, new[] { ServiceStatus.InitalizationEnabled, ServiceStatus.Online });
            // The folder is saved to the registry value the engine reads its folder from.
            Assert.Equal(engine.SyncFolder, Registry.GetValue(SettingsRegKeys.RegKeySyncFolder, SettingsRegKeys.RegSyncFolder, null));
            // Setting the folder also writes a desktop.ini with a [.ShellClassInfo] section.
            Assert.Contains("[.ShellClassInfo]", File.ReadAllText(Path.Combine(engine.SyncFolder, "desktop.ini")));
            Assert.Null(Files.Current[Files.HandlerTypes.Windows, "/stale"]);
            WaitFor(() => AgentSessionContext.Current.Status == ServiceStatus.Online);
        }

        [Fact]
        public void SyncNowBringsEveryDocumentToItsPlaceAndIndexesIt()
        {
            engine.Syncing();

            // Runs a full sync on top of the one started by binding; idle means it has finished.
            InternalCommunicationService.SyncNow();

            Assert.True(InternalCommunicationService.WaitForIdleState());
            foreach (var file in new[] { "Projects/a.txt", "Projects/Sub/b.txt", "own1.txt", "own2.md" })
            {
                string local = Path.Combine(engine.SyncFolder, file);
                Assert.Equal(File.ReadAllText(engine.RepositoryPath(file)), File.ReadAllText(local));
                var entry = Entry(file);
                Assert.Equal(local, entry.pth);
                // Documents under Projects, at any depth, carry the Projects folder's id, so
                // "Projects/Sub/b.txt" gets IdOf("Projects"); root documents carry Guid.Empty.
                Assert.Equal((file.StartsWith("Projects") ? IdOf("Projects") : Guid.Empty).ToString(), entry.fid);
                // The index timestamp is the repository file's UTC write time in ticks.
                Assert.Equal(File.GetLastWriteTimeUtc(engine.RepositoryPath(file)).Ticks.ToString(), entry.ts);
            }
            var service = new InternalCommunicationService();
            // GetSyncedFiles(n) returns the n entries with the largest ts, newest first; 0 returns
            // them all.
            var newest = Files.Current.List.items.OrderByDescending(item => long.Parse(item.ts)).Take(2).Select(item => item.kid);
            Assert.Equal(newest, service.GetSyncedFiles(2).items.Select(item => item.kid));
            Assert.Equal(Files.Current.List.items.Length, service.GetSyncedFiles(0).items.Length);
        }

        [Fact]
        public void LocalFilesAreUploadedOnceAndNothingComesBack()
        {
            engine.Syncing();
            // Repository time of a.txt, checked at the end to show nothing was uploaded over it.
            DateTime downloaded = File.GetLastWriteTimeUtc(engine.RepositoryPath("Projects/a.txt"));
            // A fresh name per run, so earlier runs' files cannot satisfy the waits.
            string name = Guid.NewGuid().ToString("N") + ".txt";
            string shared = Path.Combine(engine.SyncFolder, "Projects", "Sub", name), root = Path.Combine(engine.SyncFolder, name);

            Write(shared, "new in a shared folder");
            Write(root, "new at the root");
            WaitFor(() => Entry("Projects/Sub/" + name) != null && Entry(name) != null);
            // A second write to an indexed local file must reach the repository as a new version.
            Write(root, "changed at the root");
            WaitFor(() => File.ReadAllText(engine.RepositoryPath(name)) == "changed at the root");
            DateTime uploaded = File.GetLastWriteTimeUtc(shared);
            Assert.True(InternalCommunicationService.WaitForIdleState());

            Assert.Equal("new in a shared folder", File.ReadAllText(engine.RepositoryPath("Projects/Sub/" + name)));
            Assert.Equal(shared, Entry("Projects/Sub/" + name).pth);
            // A file created locally under Projects/Sub still takes the Projects folder id.
            Assert.Equal(IdOf("Projects").ToString(), Entry("Projects/Sub/" + name).fid);
            Assert.Equal(uploaded, File.GetLastWriteTimeUtc(shared));
            Assert.Equal(downloaded, File.GetLastWriteTimeUtc(engine.RepositoryPath("Projects/a.txt")));
        }

        [Fact]
        public void ServerChangesReachTheFolderThroughTheListener()
        {
            engine.Syncing();
            string local = Path.Combine(engine.SyncFolder, "Projects", "server.txt");

            // Written straight into the repository; only the listener can carry it to the sync
            // folder.
            Write(engine.RepositoryPath("Projects/server.txt"), "added on the server");
            WaitFor(() => File.Exists(local) && File.ReadAllText(local) == "added on the server");
            Write(engine.RepositoryPath("Projects/server.txt"), "changed on the server");
            WaitFor(() => File.ReadAllText(local) == "changed on the server");
            Assert.True(InternalCommunicationService.WaitForIdleState());
            // Deleting on the server drops the index entry but leaves the local copy in place.
            File.Delete(engine.RepositoryPath("Projects/server.txt"));
            WaitFor(() => Entry("Projects/server.txt") == null);
            Assert.True(File.Exists(local));

            Write(engine.RepositoryPath("own2.md"), "own document changed");
            WaitFor(() => File.ReadAllText(Path.Combine(engine.SyncFolder, "own2.md")) == "own document changed");

            // A new top-level folder becomes a second shared folder. Deleting it as a whole must
            // drop its documents from the index.
            Write(engine.RepositoryPath("Team/t.txt"), "in a second shared folder");
            WaitFor(() => Entry("Team/t.txt") != null);
            Assert.True(InternalCommunicationService.WaitForIdleState());
            Directory.Delete(engine.RepositoryPath("Team"), true);
            WaitFor(() => Entry("Team/t.txt") == null);
        }

        [Fact]
        public void DocumentsThatDifferOnlyInTheirExtensionKeepTheirNames()
        {
            engine.Syncing();
            // Staged outside and moved in at once, so both documents reach the engine together.
            string staging = Path.Combine(engine.Root, "Pair");
            Write(Path.Combine(staging, "same.txt"), "text");
            Write(Path.Combine(staging, "same.md"), "markdown");

            Directory.Move(staging, engine.RepositoryPath("Pair"));

            WaitFor(() => Entry("Pair/same.txt") != null && Entry("Pair/same.md") != null);
            foreach (var name in new[] { "same.txt", "same.md" })
                Assert.Equal(Path.Combine(engine.SyncFolder, "Pair", name), Entry("Pair/" + name).pth);
        }

        [Fact]
        public void ADocumentTheGatewayNoLongerKnowsLeavesTheIndex()
        {
            engine.Syncing();
            string local = Path.Combine(engine.SyncFolder, "gone.txt"), unknown = Guid.NewGuid().ToString();
            Write(local, "known once");
            Assert.True(InternalCommunicationService.WaitForIdleState());
            // Indexes the local file under an id the gateway never issued.
            Files.AddOrUpdate(new jallavex_sync_filesItem { kid = unknown, pth = local, ts = "0", fid = Guid.Empty.ToString() });

            // The change starts an upload for that id; the gateway does not know it, so the engine
            // drops the entry.
            File.AppendAllText(local, ", changed");

            WaitFor(() => Files.Current[Files.HandlerTypes.Jallavex, unknown] == null);
        }

        [Fact]
        public void PingMovesTheStatusOfflineAndBack()
        {
            engine.Syncing();
            WaitFor(() => AgentSessionContext.Current.Status == ServiceStatus.Online);

            // With the host down, the ping turns the status Offline. The finally block restarts
            // the host, so later tests have it even if the wait fails.
            engine.Host.Stop();
            try
            {
                WaitFor(() => AgentSessionContext.Current.Status == ServiceStatus.Offline);
            }
            finally
            {
                engine.Host.Start();
            }
            WaitFor(() => AgentSessionContext.Current.Status == ServiceStatus.Online);
        }
    }
}
