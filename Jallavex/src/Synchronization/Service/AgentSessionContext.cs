/*
 * Holds one process-wide session. AuthenticateUser keeps the global token and user name in memory,
 * and SetOrganization trades that token for a tenant token saved in settings; the Token property
 * then supplies it to the folder, document, storage and sync queries. Each query opens a
 * short-lived JallavexSyncClient and turns the gateway's string dictionaries into typed objects
 * through Value and the To* parsers, which turn missing or unparsable values into null,
 * Guid.Empty, false or 0. SyncJallavexDocuments and CheckUpgrade log failures to the event log
 * instead of throwing, while the other queries let failures reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Jallavex.Gatway.WS.Sync.Contracts.DataContracts;
using Jallavex.Sync.Shared.DataContracts;
using Jallavex.Synchronization.Service.Constants;
using Jallavex.Synchronization.Service.EventsHandling;
using Jallavex.Synchronization.Service.OperationsHandlers;
using Jallavex.Synchronization.Service.Settings;
using Jallavex.Synchronization.Service.SyncFilesList;
using Jallavex.Synchronization.Service.Utilities;
using Jallavex.Synchronization.Service.WCF.Clients;

namespace Jallavex.Synchronization.Service
{
    /// <summary>
    /// The agent's session with the gateway: its login, its state and the gateway calls the events
    /// and transfers make.
    /// </summary>
    public class AgentSessionContext
    {
        /// <summary>
        /// The one instance that Current returns; it is built when the type is first initialized.
        /// </summary>
        private static readonly AgentSessionContext current = new AgentSessionContext();
        /// <summary>
        /// Set only by a successful AuthenticateUser and read only by SetOrganization; unlike the
        /// tenant token it is never saved.
        /// </summary>
        private string globalToken;
        private string username;

        public static AgentSessionContext Current
        {
            get { return current; }
        }

        /// <summary>
        /// Starts Offline; SetOrganization, and the service's StartSync and Ping, change it.
        /// </summary>
        public ServiceStatus Status { get; set; } = ServiceStatus.Offline;

        public SyncStatus SynchronizationStatus { get; set; }

        /// <summary>
        /// Written only by CheckUpgrade, so it keeps its last value whenever a check fails.
        /// </summary>
        public UpgradeCheckOperations UpgradeCheckStatus { get; set; }

        public int SyncFiles
        {
            // Counts the sync files list's items again on every read.
            get { return JallavexSyncFilesListManager.Current.List.items.Length; }
        }

        private static string Token
        {
            // Read from settings on every access, so a token that SetOrganization saves is used by
            // the very next call.
            get { return SettingsManager.Current[SettingKeys.token]; }
        }

        /// <summary>
        /// Returns the user's organizations keyed by tenant id, or null when the login is refused.
        /// </summary>
        public IDictionary<long, string> AuthenticateUser(string user, string password)
        {
            using (var client = new JallavexSyncClient())
            {
                var result = client.UserAuthenticationGlobal(user, password);
                // A null result returns before the fields are touched, so an earlier login's token
                // and user name stay in place.
                if (result == null)
                    return null;
                // Both are kept for SetOrganization, which saves the user name next to the tenant
                // token.
                globalToken = result.Token;
                username = user;
                return result.Organizations;
            }
        }

        public void SetOrganization(long tenantId, string name)
        {
            using (var client = new JallavexSyncClient())
            {
                string token = client.UserAuthenticationLocalPublic(tenantId, globalToken);
                // This sentinel marks the session Offline and saves nothing; a null token further
                // down returns with status and settings left as they were.
                if (token == WCFErrors.CommunicationError)
                {
                    Status = ServiceStatus.Offline;
                    return;
                }
                if (token == null)
                    return;
                // The three settings are written and then stored by a single Save.
                SettingsManager.Current[SettingKeys.token] = token;
                SettingsManager.Current[SettingKeys.Username] = username;
                SettingsManager.Current[SettingKeys.Organization] = name;
                SettingsManager.Save();
            }
        }

        public static void SetStatus(SyncStatus status, string path, string error = null)
        {
            Current.SynchronizationStatus = status;
            // The status is always recorded; only a call that passes an error also writes a
            // warning to the event log.
            if (error != null)
                EventLog.WriteEntry("Jallavex", string.Format("{0} - {1}: {2}", status, path, error), EventLogEntryType.Warning);
        }

        /// <summary>
        /// The local roots of the sync, each mapped to its server path: the sync folder is the
        /// server's root.
        /// </summary>
        public static Dictionary<string, string> GetRootLocations()
        {
            // The empty server path makes the sync folder the server's root; with no folder
            // setting the dictionary comes back empty.
            var locations = new Dictionary<string, string>();
            string folder = SettingsManager.Current[SettingKeys.folder];
            if (!string.IsNullOrEmpty(folder))
                locations.Add(folder, string.Empty);
            return locations;
        }

        /// <summary>
        /// The folder and the first of its documents that the event names (an empty one when none).
        /// </summary>
        public FolderInformation GetFolderInformation(Guid folderId, Guid eventId, out FileInformation fileInformation)
        {
            FileInformation[] files;
            // Passes false for withAllFiles and keeps only the first entry of whatever list comes
            // back.
            var folder = GetFolderInformation(folderId, eventId, out files, false);
            // FirstOrDefault yields null for an empty list, and the ?? swaps in an empty
            // FileInformation, so callers never receive null.
            fileInformation = files.FirstOrDefault() ?? new FileInformation();
            return folder;
        }

        public FolderInformation GetFolderInformation(Guid folderId, Guid eventId, out FileInformation[] files, bool withAllFiles = true)
        {
            using (var client = new JallavexSyncClient())
            {
                var info = client.GetSyncFolderInfo(Token, folderId, eventId, withAllFiles);
                // Only an Error key is checked; it becomes a plain Exception carrying the
                // gateway's text.
                if (info.Result.ContainsKey(GatewayKeys.Error))
                    throw new Exception(info.Result[GatewayKeys.Error]);
                // A missing file list becomes an empty array rather than null.
                files = (info.Files ?? new List<IDictionary<string, string>>()).Select(ToFileInformation).ToArray();
                return new FolderInformation
                {
                    FolderId = ToGuid(Value(info.Result, Folders.Base.ObjectId)),
                    FolderName = Value(info.Result, Folders.Base.FolderName),
                    FolderPath = Value(info.Result, Assets.Base.DirectoryPath),
                    folderOwner = Value(info.Result, Folders.Base.Owner),
                    IsVault = ToBool(Value(info.Result, Folders.Base.IsVault)),
                    AllowUpload = ToBool(Value(info.Result, AssetAccessLink.AllowUpload))
                };
            }
        }

        public FileInformation GetDocumentInformation(Guid documentId, string token, Guid folderId = default(Guid))
        {
            // The given token goes in as a parameter of the request, in addition to the session
            // Token that FillValues sends.
            return ToFileInformation(FillValues(GatewayKeys.DocumentInfo, documentId.ToString(), token, folderId.ToString()));
        }

        public StorageAccessInfo GetStorageInfo()
        {
            var values = FillValues(GatewayKeys.StorageInfo);
            var info = new StorageAccessInfo();
            // Each public property is filled from the value stored under its own name, null when
            // absent; SetValue passes a string, so a property of any type that cannot take a
            // string makes it throw ArgumentException.
            foreach (var property in typeof(StorageAccessInfo).GetProperties())
                property.SetValue(info, Value(values, property.Name));
            return info;
        }

        internal IDictionary<string, string> FillValues(string key, params string[] parameters)
        {
            // Only the reply's Result dictionary is returned; the client is disposed before the
            // caller sees it.
            using (var client = new JallavexSyncClient())
                return client.FillValues(Token, key, parameters).Result;
        }

        /// <summary>
        /// Asks the gateway for the root listing and raises a sync event for each shared folder and
        /// document in it.
        /// </summary>
        public static void SyncJallavexDocuments()
        {
            try
            {
                using (var client = new JallavexSyncClient())
                {
                    // Empty folder and event ids with withAllFiles set request the root listing.
                    var info = client.GetSyncFolderInfo(Token, Guid.Empty, Guid.Empty, true);
                    foreach (var entry in info.Files ?? new List<IDictionary<string, string>>())
                    {
                        var document = new SyncedDocument
                        {
                            DocumentId = ToGuid(Value(entry, Folders.Base.ObjectId)),
                            DocumentName = Value(entry, Folders.Base.FolderName) ?? Value(entry, Assets.Base.AssetName),
                            CurrentVersionId = ToGuid(Value(entry, VersionColumns.CurrentVersionId)),
                            CurrentVersionExtension = Value(entry, VersionColumns.CurrentVersionExtension),
                            ModificationTicks = ToTicks(Value(entry, Assets.Base.ModificationDate)),
                            FolderPath = Value(entry, Assets.Base.DirectoryPath),
                            ExternalToken = Value(entry, GatewayKeys.ExternalToken),
                            FamilyCode = Value(entry, GatewayKeys.FamilyCode)
                        };
                        // Each entry raises one event keyed by its id; an entry without a parsable
                        // id uses Guid.Empty.
                        EventsManager.RaiseSyncEvent(document.DocumentId, document);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure on any entry ends the loop; events already raised stay raised and
                // nothing reaches the caller.
                EventLog.WriteEntry("Jallavex", "SyncJallavexDocuments - " + ex, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Waits until the event queues and the transfers have stayed idle for three checks in a
        /// row; false when that does not happen within the timeout.
        /// </summary>
        public static bool WaitForIdle(int timeoutSeconds = 600)
        {
            int idleChecks = 0;
            // One check per pass followed by a one-second sleep, so the timeout is counted in
            // passes, not in elapsed time.
            for (int second = 0; second < timeoutSeconds; second++)
            {
                // Any busy check resets the count. Example: idle, idle, busy, idle, idle, idle
                // returns true on the sixth check after five sleeps; a timeout below 3 can never
                // succeed.
                idleChecks = EventsManager.IsIdle && DownloadManager.IsIdle && UploadManager.IsIdle ? idleChecks + 1 : 0;
                if (idleChecks == 3)
                    return true;
                Thread.Sleep(1000);
            }
            return false;
        }

        /// <summary>
        /// Linger while this version is current, Immediate when the gateway offers a newer desktop
        /// version.
        /// </summary>
        internal void CheckUpgrade()
        {
            try
            {
                using (var client = new JallavexSyncClient())
                {
                    // A missing or malformed version string throws here; the catch logs it and
                    // UpgradeCheckStatus keeps its last value.
                    var latest = new Version(client.GetLatestVersionDetails().SynchronizationDesktopVersion);
                    UpgradeCheckStatus = latest > typeof(AgentSessionContext).Assembly.GetName().Version ? UpgradeCheckOperations.Immediate : UpgradeCheckOperations.Linger;
                }
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry("Jallavex", "CheckUpgrade - " + ex, EventLogEntryType.Error);
            }
        }

        internal static FileInformation ToFileInformation(IDictionary<string, string> values)
        {
            // Ticks are taken as UTC; a missing value gives DateTime's minimum, and ticks outside
            // DateTime's range throw ArgumentOutOfRangeException.
            return new FileInformation
            {
                BaseDocumentId = ToGuid(Value(values, Folders.Base.ObjectId)),
                FileName = Value(values, Assets.Base.AssetName),
                FileExtension = Value(values, VersionColumns.CurrentVersionExtension),
                FolderPath = Value(values, Assets.Base.DirectoryPath),
                StoragePath = Value(values, Assets.Base.FilePath),
                RemoteModificationDate = new DateTime(ToTicks(Value(values, Assets.Base.ModificationDate)), DateTimeKind.Utc),
                IsFrozen = ToBool(Value(values, Assets.Base.IsAssetFrozen)),
                AllowDownload = ToBool(Value(values, AssetAccessLink.AllowDownload)),
                AllowUploadVersions = ToBool(Value(values, AssetAccessLink.AllowUpdateVersions)),
                SharedFolderId = ToGuid(Value(values, Assets.Base.AttachedFolderID)),
                ExternalToken = Value(values, GatewayKeys.ExternalToken)
            };
        }

        private static string Value(IDictionary<string, string> values, string key)
        {
            string value;
            // A null dictionary and a missing key both give null; a value stored as empty stays
            // empty.
            return values != null && values.TryGetValue(key, out value) ? value : null;
        }

        private static Guid ToGuid(string value)
        {
            Guid id;
            return Guid.TryParse(value, out id) ? id : Guid.Empty;
        }

        private static bool ToBool(string value)
        {
            bool parsed;
            // Only "true" in any letter case gives true; any other text, and null, give false.
            return bool.TryParse(value, out parsed) && parsed;
        }

        private static long ToTicks(string value)
        {
            long ticks;
            return long.TryParse(value, out ticks) ? ticks : 0;
        }
    }
}
