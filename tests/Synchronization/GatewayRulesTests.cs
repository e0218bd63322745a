/*
 * Checks how the engine follows per-folder and per-document rules set live on the gateway host's
 * settings. The rules cover folders owned by another user, vault folders, and folders or documents
 * that block upload, change or download. Each test edits the host settings, writes into the
 * repository or the sync folder, and then polls both sides and the files index. The constructor
 * first brings the engine to an idle syncing state.
 */
using System.IO;
using Jallavex.Synchronization.Service.WCF.Services;
using Xunit;
using static Backend.Tests.Synchronization.EngineFixture;

namespace Backend.Tests.Synchronization
{
    /// <summary>
    /// The engine's rules for what the gateway answers per folder and per document, each set in the
    /// stand-in's settings.
    /// </summary>
    [Collection("Engine")]
    public class GatewayRulesTests
    {
        private readonly EngineFixture engine;

        public GatewayRulesTests(EngineFixture engine)
        {
            this.engine = engine;
            engine.Syncing();
        }

        private string Local(string relative)
        {
            return Path.Combine(engine.SyncFolder, relative);
        }

        [Fact]
        public void AFolderOfAnotherOwnerIsSyncedUnderTheOwnersNameBothWays()
        {
            // The owner is given as "Owner1", yet the local folder is expected as "Theirs
            // (owner1)", in lower case.
            engine.Host.Settings.FolderOwners["Theirs"] = "Owner1";
            string local = Local(Path.Combine("Theirs (owner1)", "Sub", "t.txt"));

            Write(engine.RepositoryPath("Theirs/Sub/t.txt"), "owned by owner1");
            // Waiting on the index path as well ensures the document was indexed at the
            // owner-named local folder, not merely copied there.
            WaitFor(() => File.Exists(local) && Entry("Theirs/Sub/t.txt")?.pth == local);
            // Idle before writing locally, so the new local file is not handled in the middle of
            // the download.
            Assert.True(InternalCommunicationService.WaitForIdleState());
            Write(Local(Path.Combine("Theirs (owner1)", "mine.txt")), "added by user1");
            // A file added under the owner-named folder goes back up to the plain "Theirs"
            // repository folder.
            WaitFor(() => File.Exists(engine.RepositoryPath("Theirs/mine.txt")));

            Assert.Equal("owned by owner1", File.ReadAllText(local));
            // No folder under the plain repository name may appear locally.
            Assert.False(Directory.Exists(Local("Theirs")));
        }

        [Fact]
        public void AVaultFolderShowsTheVaultIconUntilItBecomesRegular()
        {
            engine.Host.Settings.VaultFolders.Add("Vault");
            string ini = Local(Path.Combine("Vault", "desktop.ini"));

            Write(engine.RepositoryPath("Vault/v.txt"), "in the vault");
            // The repository file's write time is recorded now and compared after idle, proving
            // the download was not uploaded back.
            var written = File.GetLastWriteTimeUtc(engine.RepositoryPath("Vault/v.txt"));
            WaitFor(() => File.Exists(Local(Path.Combine("Vault", "v.txt"))));
            Assert.True(InternalCommunicationService.WaitForIdleState());
            Assert.Equal(written, File.GetLastWriteTimeUtc(engine.RepositoryPath("Vault/v.txt")));
            // The engine writes a desktop.ini with the vault icon locally, and it is never
            // uploaded.
            Assert.Contains("vault.ico", File.ReadAllText(ini));
            Assert.False(File.Exists(engine.RepositoryPath("Vault/desktop.ini")));

            engine.Host.Settings.VaultFolders.Remove("Vault");
            // Once the rule is gone, SyncNow lets the engine see the folder as regular and remove
            // the icon file.
            InternalCommunicationService.SyncNow();
            WaitFor(() => !File.Exists(ini));
        }

        [Fact]
        public void UploadsVersionsAndDownloadsFollowTheGatewaysPermissions()
        {
            var settings = engine.Host.Settings;
            settings.NoUploadFolders.Add("Locked");
            settings.FrozenDocuments.Add("Projects/frozen.txt");
            settings.NoDownloadDocuments.Add("Projects/hidden.txt");
            Write(engine.RepositoryPath("Locked/l.txt"), "locked");
            Write(engine.RepositoryPath("Projects/frozen.txt"), "frozen");
            Write(engine.RepositoryPath("Projects/hidden.txt"), "hidden");
            // Waits only for the permitted downloads; hidden.txt must never arrive, so waiting on
            // it would only time out.
            WaitFor(() => File.Exists(Local(Path.Combine("Locked", "l.txt"))) && File.Exists(Local(Path.Combine("Projects", "frozen.txt"))));
            Assert.True(InternalCommunicationService.WaitForIdleState());

            Write(Local(Path.Combine("Locked", "new.txt")), "not for a locked folder");
            Write(Local(Path.Combine("Projects", "frozen.txt")), "changed while frozen");
            // Idle after the local writes means any upload attempts have been processed before the
            // repository is checked.
            Assert.True(InternalCommunicationService.WaitForIdleState());

            Assert.False(File.Exists(engine.RepositoryPath("Locked/new.txt")));
            Assert.Equal("frozen", File.ReadAllText(engine.RepositoryPath("Projects/frozen.txt")));
            // The document without download permission is neither fetched nor indexed.
            Assert.False(File.Exists(Local(Path.Combine("Projects", "hidden.txt"))));
            Assert.Null(Entry("Projects/hidden.txt"));
        }
    }
}
