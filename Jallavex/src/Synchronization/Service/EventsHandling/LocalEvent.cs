/*
 * Turns one file-system watcher event into a decision for the events dispatcher: ignore it, upload
 * the file, or put the event back in the queue. Folders are never uploaded here; a created folder
 * is handed to EventsManager to be scanned later. For a file, CanUploadFile fills FileInfo with
 * the path, a unique file id, a folder path mapped through the root locations and a shared folder
 * id, then looks up the file in the sync files list by path and then by id. A known file needs the
 * server to allow new versions, and a new one needs its shared folder, if any, to allow uploads;
 * both are refused under an excluded path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Jallavex.Synchronization.Service.SyncFilesList;
using Jallavex.Synchronizer.Service.SyncFoldersList;

namespace Jallavex.Synchronization.Service.EventsHandling
{
    internal class LocalEvent : IEvent
    {
        FileSystemEventArgs args;

        public LocalEvent(FileSystemEventArgs args)
        {
            this.args = args;
            this.IsInitialization = false;
        }

        public FileSystemEventArgs EventArgs { get { return this.args; } }

        public VerificationResult Verify(List<IEvent> eventsList)
        {
            try
            {
                // Files the agent writes while downloading raise watcher events of their own;
                // ignoring them keeps a download from being sent back as an upload.
                if (EventsManager.IsBeingDownloaded(args.FullPath))
                    return VerificationResult.Ignore;

                // A directory always yields Ignore; only Created has an effect, queuing the folder
                // for a delayed scan of its files.
                if (Directory.Exists(args.FullPath))
                {
                    switch (args.ChangeType)
                    {
                        case WatcherChangeTypes.Changed:
                            break;
                        case WatcherChangeTypes.Created:
                            EventsManager.LocalFolderCreated(args.FullPath);
                            break;
                        case WatcherChangeTypes.Deleted:
                            EventsManager.LocalFolderDeleted(args.FullPath);
                            break;
                        case WatcherChangeTypes.Renamed:
                            EventsManager.LocalFolderRenamed(args.FullPath);
                            break;
                        case WatcherChangeTypes.Created | WatcherChangeTypes.Deleted:
                            break;
                        default:
                            break;
                    }
                    return VerificationResult.Ignore;
                }
                
                //Temporary solution:
                if (args.ChangeType == WatcherChangeTypes.Created)
                    EventsManager.UnsetPendingFoldersByFilePath(args.FullPath);

                if (CanUploadFile())
                    return VerificationResult.UploadDocument;
                else
                    return VerificationResult.Ignore;
            }
            catch
            {
                // Any failure, including one rethrown from CanUploadFile, sends the event back for
                // another try, within the retry limit kept by EventsManager.
                return VerificationResult.ReturnToQueue;
            }
        }

        public bool CanUploadFile()
        {
            jallavex_sync_filesItem item = null;

            try
            {
                #region FileInfo                
                // FileInfo is replaced on every call, so it reflects the latest check.
                FileInfo = new OperationsHandlers.FileInformation()
                {
                    LocalFilePath = args.FullPath,
                    LocalHandle = Utilities.WinAPIFileIdentification.GetUniqueFileId(args.FullPath).ToString(),
                };
                #endregion

                // Sets FolderPath and, when the parent folder is in the folders list,
                // SharedFolderId, which the new-file branch below depends on.
                SetFolderPath();

                var path = args.FullPath;
                item = SyncFilesList.JallavexSyncFilesListManager.Current[SyncFilesList.JallavexSyncFilesListManager.HandlerTypes.Windows, path];

                if (item == null)
                {
                    // Falls back to the unique file id, so a listed file whose current path the
                    // list does not hold is still treated as known.
                    item = SyncFilesList.JallavexSyncFilesListManager.Current[SyncFilesList.JallavexSyncFilesListManager.HandlerTypes.WindowsId, FileInfo.LocalHandle];
                }

                if (item != null)
                {
                    FileInfo.BaseDocumentId = Guid.Parse(item.kid);
                    FileInfo.ExternalToken = item.ext;
                    // An empty fid leaves the SharedFolderId set by SetFolderPath in place.
                    if (!String.IsNullOrEmpty(item.fid))
                        FileInfo.SharedFolderId = Guid.Parse(item.fid);

                    return CanUploadNewVersion();
                }
                else
                {
                    // A new file inside a shared folder is refused unless that folder's
                    // AllowUpload is set.
                    if (FileInfo.SharedFolderId != Guid.Empty)
                    {
                        OperationsHandlers.FileInformation fileInformation = null;
                        var folderInfo = AgentSessionContext.Current.GetFolderInformation(FileInfo.SharedFolderId, Guid.Empty, out fileInformation);
                        if (!folderInfo.AllowUpload)
                            return false;
                    }

                    var localFolder = Settings.SettingsManager.Current["folder"];
                    if (Synchronizer.Service.SyncSelective.SyncPathExcludeManager.isPathExcluded(Path.GetDirectoryName(FileInfo.LocalFilePath), localFolder))
                        return false;
                    else
                        return true;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.EventLog.WriteEntry("Jallavex", "CanUploadFile - " + ex, System.Diagnostics.EventLogEntryType.Error);

                if (ex.Message.StartsWith("APP10186")) //Document doesn't belong in current user's context. Remove from the list and return false
                {
                    if (item != null)
                    {
                        SyncFilesList.JallavexSyncFilesListManager.Remove(item);
                    }
                    else
                    {
                        if (this.FileInfo.SharedFolderId != Guid.Empty)
                            JallavexSyncFoldersListManager.TryToRemoveFoldersListItem(this.FileInfo.SharedFolderId);
                    }

                    return false;
                }
                else //propagate the exception to the Verify method, which returns the event to the queue
                    throw ex;
            }
        }

        public OperationsHandlers.FileInformation FileInfo { get; private set; }

        private bool CanUploadNewVersion()
        {
            try
            {
                // Server values overwrite those taken from the list item, and SetFolderPath runs
                // again with them.
                var docInfo = AgentSessionContext.Current.GetDocumentInformation(FileInfo.BaseDocumentId, FileInfo.ExternalToken, FileInfo.SharedFolderId);
                FileInfo.BaseDocumentId = docInfo.BaseDocumentId;
                FileInfo.AllowDownload = docInfo.AllowDownload;
                FileInfo.AllowUploadVersions = docInfo.AllowUploadVersions;
                FileInfo.ExternalToken = docInfo.ExternalToken;
                FileInfo.LocalFilePath = args.FullPath;
                FileInfo.RemoteModificationDate = docInfo.RemoteModificationDate;                
                SetFolderPath();

                var localFolder = Settings.SettingsManager.Current["folder"];
                if (Synchronizer.Service.SyncSelective.SyncPathExcludeManager.isPathExcluded(Path.GetDirectoryName(FileInfo.LocalFilePath), localFolder))
                    return false;

                // An upload needs both permission for new versions and a document that is not
                // frozen.
                return docInfo.AllowUploadVersions && !docInfo.IsFrozen;
            }
            catch (Exception ex)
            {
                System.Diagnostics.EventLog.WriteEntry("Jallavex", "CanUploadNewVersion - " + ex, System.Diagnostics.EventLogEntryType.Error);
                throw ex;
            }
        }

        private void SetFolderPath()
        {
            CleanRootLocation();

            var localFolderPath = Path.GetDirectoryName(args.FullPath);
            // GetDirectoryName gives null for a root path, which becomes empty here; a leading
            // backslash is removed before the folder-list lookup.
            localFolderPath = String.IsNullOrEmpty(localFolderPath) ? String.Empty : (localFolderPath.StartsWith("\\") ? localFolderPath.Remove(0, 1) : localFolderPath);
            jallavex_sync_foldersItem item = null;
            if (JallavexSyncFoldersListManager.TryGetFoldersListItem(JallavexSyncFoldersListManager.HandlerTypes.Windows, new OperationsHandlers.FileInformation(){FolderPath = localFolderPath}, out item))
                FileInfo.SharedFolderId = Guid.Parse(item.kid);
        }

        /// <summary>
        /// Example: root key C:\Sync with value Root and file C:\Sync\A\f.txt: the parent C:\Sync\A
        /// loses its 7-character prefix, leaving \A, so FolderPath becomes Root\A.
        /// </summary>
        private void CleanRootLocation()
        {
            var rootLocations = AgentSessionContext.GetRootLocations();
            FileInfo.FolderPath = args.FullPath;
            int index;

            foreach (var rootLocation in rootLocations)
            {
                // The match ignores case and must start at position 0; each later root is tested
                // against the path as already rewritten.
                index = FileInfo.FolderPath.ToLower().IndexOf(rootLocation.Key.ToLower());

                if (index == 0)
                    FileInfo.FolderPath = rootLocation.Value + Path.GetDirectoryName(FileInfo.FolderPath).Remove(0, rootLocation.Key.Length);
            }

            // Strips one leading backslash when the result is non-empty and starts with one.
            FileInfo.FolderPath = !(String.IsNullOrEmpty(FileInfo.FolderPath) || !FileInfo.FolderPath.StartsWith("\\")) ? FileInfo.FolderPath.Remove(0, 1) : FileInfo.FolderPath;
        }

        public void HandleDelete()
        {

        }

        public int Retry { get; set; }

        public string RawInfo()
        {
            StringBuilder str = new StringBuilder();
            str.AppendLine(string.Format("Type: {0}", "Local Event"));
            return str.ToString();
        }


        /// <summary>
        /// Raised by EventsManager on each requeue while online; once it passes five the event is
        /// dropped.
        /// </summary>
        public int Iteration { get; set; }

        public bool IsInitialization { get; set; }
    }
}
