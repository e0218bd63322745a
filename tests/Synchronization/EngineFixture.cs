/*
 * Builds one running engine and gateway host, shared by every test class in the "Engine"
 * collection, plus helpers for paths, ids, index lookups and polling. The constructor creates a
 * fresh temp root and makes it the current directory. It blanks the saved token and folder,
 * configures the gateway from app settings with one user and two organizations, and seeds four
 * repository documents. Only then does it start the host, and after it the engine service. Tests
 * call Syncing to log in and bind the sync folder only when needed. Dispose stops the engine
 * before the host it talks to.
 */
extern alias gateway;
using System;
using System.Configuration;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using gateway::Jallavex.Gateway.Stub;
using Jallavex.Synchronization.Service;
using Jallavex.Synchronization.Service.Settings;
using Jallavex.Synchronization.Service.SyncFilesList;
using Jallavex.Synchronization.Service.WCF.Services;
using Xunit;

namespace Backend.Tests.Synchronization
{
    /// <summary>
    /// One engine for all engine tests, as the program runs it, against the gateway stand-in on
    /// loopback; the working folder (the engine's lists) is a fresh temp folder.
    /// </summary>
    public sealed class EngineFixture : IDisposable
    {
        /// <summary>
        /// Tenant id; repository documents live under Root/repository/1 and storage paths start
        /// with "1/".
        /// </summary>
        public const long Tenant = 1;
        /// <summary>
        /// A new GUID per run keeps runs from sharing lists or repository files.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "jallavex-engine-" + Guid.NewGuid().ToString("N"));
        public readonly GatewayHost Host;

        public EngineFixture()
        {
            Directory.CreateDirectory(Root);
            // The engine's list files and the exclude file that SyncRulesTests writes resolve
            // against this directory.
            Directory.SetCurrentDirectory(Root);
            // Clearing token and folder makes LogIn and Syncing start from no session and no bound
            // folder.
            SettingsManager.Current[SettingKeys.token] = SettingsManager.Current[SettingKeys.folder] = "";
            SettingsManager.Save();
            var settings = new GatewaySettings
            {
                ServiceAddress = ConfigurationManager.AppSettings["JallavexSyncService"],
                ListenerAddress = ConfigurationManager.AppSettings["JallavexListener"],
                RepositoryFolder = Path.Combine(Root, "repository")
            };
            settings.Users.Add("user1:pass1");
            settings.Organizations.Add(1, "Organization One");
            settings.Organizations.Add(2, "Organization Two");
            Host = new GatewayHost(settings);
            // The four documents exist before the host and engine start, so the first sync finds
            // them.
            foreach (var file in new[] { "Projects/a.txt", "Projects/Sub/b.txt", "own1.txt", "own2.md" })
                Write(RepositoryPath(file), "content of " + file);
            Host.Start();
            JallavexSynchronizationService.Instance.OnStart(null);
        }

        public string SyncFolder
        {
            get { return Path.Combine(Root, "sync"); }
        }

        public string RepositoryPath(string relative)
        {
            // For example, RepositoryPath("Projects/a.txt") gives
            // Root/repository/1/Projects/a.txt.
            return Path.Combine(Root, "repository", Tenant.ToString(), relative);
        }

        public static Guid IdOf(string relative)
        {
            // The engine's document id comes from tenant and relative path, so tests can predict
            // ids without asking the gateway.
            return Repository.IdOf(Tenant, relative);
        }

        /// <summary>The files-index entry of the repository document at relative, or null.</summary>
        public static jallavex_sync_filesItem Entry(string relative)
        {
            // Looks the id up with the Jallavex handler, so the result is null until the engine
            // has indexed the document.
            return JallavexSyncFilesListManager.Current[JallavexSyncFilesListManager.HandlerTypes.Jallavex, IdOf(relative).ToString()];
        }

        public static void Write(string path, string content)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
        }

        public void LogIn()
        {
            // Skips login once a password is stored, so repeated calls keep the existing session.
            if (InternalCommunicationService.GetCurrentSettings().hasPassword)
                return;
            InternalCommunicationService.SetUserCredentials("user1", "pass1");
            InternalCommunicationService.SetOrganization(Tenant, "Organization One");
        }

        public void Syncing()
        {
            LogIn();
            // Rebinds only when the folder differs, because SetSyncFolder clears the lists and
            // restarts the sync.
            if (SettingsManager.Current[SettingKeys.folder] != SyncFolder)
                InternalCommunicationService.SetSyncFolder(SyncFolder);
            Assert.True(InternalCommunicationService.WaitForIdleState());
        }

        public static void WaitFor(Func<bool> condition, [CallerLineNumber] int line = 0)
        {
            // Polls up to 120 times at 250 ms, about 30 seconds. The final check runs again so the
            // assertion sees the latest state, and the caller's line number goes into the failure
            // message.
            for (int i = 0; i < 120 && !condition(); i++)
                Thread.Sleep(250);
            Assert.True(condition(), "waited in vain at line " + line);
        }

        public void Dispose()
        {
            // The engine stops first so it does not keep pinging a host that is already gone.
            JallavexSynchronizationService.Instance.OnStop();
            Host.Stop();
        }
    }

    /// <summary>
    /// Binds the "Engine" collection to the fixture so xUnit creates it once for all its classes.
    /// </summary>
    [CollectionDefinition("Engine")]
    public class EngineCollection : ICollectionFixture<EngineFixture>
    {
    }
}
