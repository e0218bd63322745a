/*
 * Exercises the engine's file transfers against whichever storage type the gateway host's settings
 * name. Use points JALLAVEX_S3_ROOT at the fixture's temp root and sets the storage type, so "AWS"
 * goes through S3 with the bucket at Root/repository on disk. The shared fixture brings each test
 * to a logged-in, idle, syncing engine first. Dispose waits for idle and then switches back to
 * "LOCAL", so later tests in the collection find local storage.
 */
extern alias gateway;
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using Backend.Tests.Synchronization;
using Jallavex.Synchronization.Service;
using Jallavex.Synchronization.Service.Utilities.BrimeRia.UI.Client.Common;
using Jallavex.Synchronization.Service.WCF.Services;
using Xunit;
using static Backend.Tests.Synchronization.EngineFixture;
using StorageInfo = gateway::Jallavex.Synchronization.Service.Utilities.StorageAccessInfo;

namespace Backend.Tests.Storage
{
    /// <summary>The engine's transfers with the gateway stand-in serving S3 (its repository is the bucket).</summary>
    [Collection("Engine")]
    public class StorageTests : IDisposable
    {
        /// <summary>
        /// Shared by every class in the "Engine" collection, so settings changed here persist until
        /// something resets them.
        /// </summary>
        private readonly EngineFixture engine;

        public StorageTests(EngineFixture engine)
        {
            this.engine = engine;
            // Logs in, binds the sync folder if needed and waits for idle, so a test never starts
            // during a running sync.
            engine.Syncing();
        }

        public void Dispose()
        {
            // Waits before restoring local storage so that work started under S3 settings finishes
            // under them.
            InternalCommunicationService.WaitForIdleState();
            Use("LOCAL");
        }

        private void Use(string type)
        {
            // Replaces the whole storage object, not one field. With the bucket named "repository"
            // under Root, the object key "1/x.txt" is the same file the fixture writes at
            // Root/repository/1/x.txt.
            Environment.SetEnvironmentVariable("JALLAVEX_S3_ROOT", engine.Root);
            engine.Host.Settings.Storage = new StorageInfo { StorageType = type, AWSAppBucket = "repository", AWSTempFolder = "upload-temp", AWSMainStorageFolderKey = "" };
        }

        private string Bucket(string key)
        {
            // For example, Bucket("upload-temp") gives Root/repository/upload-temp, the temp
            // folder Use configures.
            return Path.Combine(engine.Root, "repository", key);
        }

        [Fact]
        public void SyncNowDownloadsThroughS3()
        {
            Use("AWS");
            Write(engine.RepositoryPath("s3-down.txt"), "from the bucket");
            string local = Path.Combine(engine.SyncFolder, "s3-down.txt");
            // The local copy is removed so only a fresh download through S3 can bring it back.
            File.Delete(local);

            InternalCommunicationService.SyncNow();

            WaitFor(() => File.Exists(local) && Entry("s3-down.txt") != null);
            Assert.Equal("from the bucket", File.ReadAllText(local));
            // The storage path is the tenant id, then the relative path: Tenant 1 gives
            // "1/s3-down.txt".
            Assert.Equal("1/s3-down.txt", AgentSessionContext.Current.GetDocumentInformation(IdOf("s3-down.txt"), "").StoragePath);

            // A stream closed before its end releases its S3 client and response all the same.
            Assert.True(InternalCommunicationService.WaitForIdleState());
            // Reads one byte and disposes the stream long before the end of the object.
            using (var stream = JallavexFile.FileStream(null, "1/s3-down.txt", null, "s3-down.txt"))
                Assert.Equal('f', stream.ReadByte());
            // Reads the private static ReadInstances map by reflection; a count of zero means the
            // early-closed stream dropped its entry.
            var reads = (IDictionary)typeof(JallavexFile).GetField("ReadInstances", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.Equal(0, reads.Count);
        }

        [Fact]
        public void ANewLocalFileGoesUpThroughTheTempFolder()
        {
            Use("AWS");

            Write(Path.Combine(engine.SyncFolder, "Projects", "s3-up.txt"), "to the bucket");

            WaitFor(() => Entry("Projects/s3-up.txt") != null);
            Assert.Equal("to the bucket", File.ReadAllText(engine.RepositoryPath("Projects/s3-up.txt")));
            // After the upload, nothing may be left behind in the temp folder.
            Assert.Empty(Directory.GetFiles(Bucket("upload-temp")));
            // A key that S3 refuses (an object's key as its folder) fails the save.
            Assert.Throws<IOException>(() => new JallavexFile("refused", null).SaveAs("1/own1.txt/refused.txt"));
        }

        [Fact]
        public void LocalStorageUsesFilesAndAnUnknownTypeIsRefused()
        {
            string source = Path.Combine(engine.Root, "local", "a.txt"), copy = Path.Combine(engine.Root, "local", "new", "b.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(source));

            new JallavexFile("text", null).SaveAs(source);
            using (var reader = new StreamReader(JallavexFile.FileStream(null, source, null, "a.txt")))
                Assert.Equal("text", reader.ReadToEnd());
            // With the local storage type, these are plain files under Root/local, and Copy
            // creates the missing "new" folder.
            Assert.True(JallavexFile.Copy(null, source, copy));
            Assert.Equal("text", File.ReadAllText(copy));
            // The copy now exists, so the first free name appends "_1".
            Assert.Equal(copy + "_1", JallavexFile.getAvailablePath(copy));

            Use("OTHER");
            // "OTHER" is neither local nor AWS, so even asking for the temp folder throws; Dispose
            // sets "LOCAL" again.
            Assert.Throws<InvalidOperationException>(() => JallavexFile.GetTempFolder(null));
        }
    }
}
