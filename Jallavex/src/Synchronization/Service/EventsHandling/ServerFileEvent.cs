/*
 * Decides what a server notice about one document means for the local sync folder. Verify maps the
 * operation code to download, delete, ignore or requeue, and CanDownloadFile does the real work.
 * CanDownloadFile loads the document's details, reconciles them with the Jallavex file index,
 * builds the local path through SetFilePath and GetFolderBaseLocation, and checks it against the
 * sync roots and the exclusion list. These helpers share the FileInfo property and change its
 * FolderPath, LocalFilePath, RelativeBaseLocation and IsDuplicate as they go, so the order of
 * calls matters.
 */
using Jallavex.Sync.Shared;
using Jallavex.Synchronization.Service.JallavexListener;
using Jallavex.Synchronization.Service.OperationsHandlers;
using Jallavex.Synchronization.Service.SyncFilesList;
using Jallavex.Synchronization.Service.Settings;
using Jallavex.Synchronizer.Service.SyncSelective;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
namespace Jallavex.Synchronization.Service.EventsHandling
{
    internal class ServerFileEvent : IEvent
    {
        private SyncInstantMessage syncInstantMessage;
        public ServerFileEvent(SyncInstantMessage syncInstantMessage)
        {
            this.syncInstantMessage =syncInstantMessage;
            IsInitialization = syncInstantMessage.EventSubType == "INITIALIZATION";
        }
        /// <summary>
        /// Takes ready-made document details and no server message, so callers use
        /// CanDownloadFile(false), which skips reloading them.
        /// </summary>
        public ServerFileEvent(FileInformation fileInfo)
        {
            FileInfo = fileInfo;
        }
        /// <summary>
        /// SET and MODIFIED download only when CanDownloadFile agrees and otherwise fall through to
        /// Ignore; UNSET deletes with no check. Any exception, including one rethrown by
        /// CanDownloadFile, becomes ReturnToQueue.
        /// </summary>
        public VerificationResult Verify(List<IEvent> eventsList)
        {
            try
            {
                switch (syncInstantMessage.EventOperationCode)
                {
                    case "SET":
                        if (CanDownloadFile())
                            return VerificationResult.DownloadDocument;
                        break;
                    case "UNSET":
                        return VerificationResult.DeleteDocument;
                   case "MODIFIED":
                        if (CanDownloadFile())
                            return VerificationResult.DownloadDocument;
                        break;
                }
                return VerificationResult.Ignore;
            }
            catch
            {
                return VerificationResult.ReturnToQueue;
            }
        }
        /// <summary>
        /// A path outside every sync root gives false. Otherwise the answer is AllowDownload
        /// combined with the exclusion check, plus a timestamp test when the indexed copy is
        /// already in place. Along the way it may remove stale index entries and rewrite FileInfo's
        /// paths.
        /// </summary>
        internal bool CanDownloadFile(bool fillFileInfo=true)
        {

            jallavex_sync_filesItem fileListEntry=null;
            try
            {
                if (fillFileInfo)
                    FillFileInformation();
                string currentSyncFolder = SettingsManager.Current["folder"];
                FileInfo.RelativeBaseLocation = currentSyncFolder;
                // When LocalFilePath is still null this check waits until SetFilePath has built
                // the path.
                if (FileInfo.LocalFilePath != null && !IsWithinSyncLocations(FileInfo.LocalFilePath, currentSyncFolder))
                    return false;
                if (JallavexSyncFilesListManager.TryGetFileList(JallavexSyncFilesListManager.HandlerTypes.Jallavex, FileInfo,out fileListEntry))
                {
                    // GetFolderBaseLocation also cuts the matched root prefix from
                    // FileInfo.FolderPath, so absoluteFolderPath is built from the shortened path.
                    if (!string.IsNullOrEmpty(FileInfo.FolderPath))
                        currentSyncFolder = GetFolderBaseLocation(currentSyncFolder);
                    FileInfo.RelativeBaseLocation = currentSyncFolder;
                    string absoluteFolderPath = string.IsNullOrEmpty(FileInfo.FolderPath) ? currentSyncFolder : Path.Combine(currentSyncFolder, FileInfo.FolderPath);

                    // The indexed path lies outside the root this document now maps to, so the old
                    // entry is dropped and the local path is worked out again. The separator keeps a
                    // sibling such as C:\Sync2 from counting as inside C:\Sync.
                    if (!fileListEntry.pth.ToLower().StartsWith(currentSyncFolder.ToLower().TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar))
                    {
                        JallavexSyncFilesListManager.Remove(fileListEntry);
                        fileListEntry = SetFilePath(currentSyncFolder);
                        if (!IsWithinSyncLocations(FileInfo.LocalFilePath, currentSyncFolder))
                            return false;
                        return !IsExcludedPath(fileListEntry?.pth) && FileInfo.AllowDownload;
                    }
                    else if (fileListEntry.pth.ToLower().StartsWith(absoluteFolderPath.ToLower()) && File.Exists(fileListEntry.pth))
                    {
                        // The document is now reported under a different shared folder than the
                        // indexed fid. If the expected directory differs from the indexed file's
                        // directory, compared exactly and case-sensitively, the entry is dropped
                        // and a new local path is built.
                        if (!FileInfo.SharedFolderId.ToString().Equals(fileListEntry.fid))
                        {
                            string folderPath = string.IsNullOrEmpty(FileInfo.FolderPath) ? FileInfo.RelativeBaseLocation : Path.Combine(FileInfo.RelativeBaseLocation,FileInfo.FolderPath);
                            if (!folderPath.Equals(Path.GetDirectoryName(fileListEntry.pth)))
                            {
                                JallavexSyncFilesListManager.Remove(fileListEntry);
                                fileListEntry = SetFilePath(currentSyncFolder);
                                if (!IsWithinSyncLocations(FileInfo.LocalFilePath, currentSyncFolder))
                                    return false;
                            }
                            return !IsExcludedPath(fileListEntry?.pth) && FileInfo.AllowDownload;
                        }
                        else
                        {
                            // Same shared folder: download only if the server copy is more than
                            // 100000 ticks (10 ms) newer than the stored ts. Remote Ticks
                            // 5000200000 against ts 5000000000 is a gap of 200000, so it
                            // downloads; a gap of exactly 100000 does not. A ts that is not a long
                            // makes long.Parse throw.
                            return !IsExcludedPath(fileListEntry.pth) && FileInfo.AllowDownload && (FileInfo.RemoteModificationDate.Ticks - long.Parse(fileListEntry.ts)) > 100000;
                        }
                    }
                    else
                    {
                        // The indexed file is missing or lies elsewhere under the root: the entry
                        // is kept and only the download rules apply.
                        return !IsExcludedPath(fileListEntry.pth) && FileInfo.AllowDownload;
                    }
                }
                else
                {
                    // Not yet indexed: the path is built now. The returned entry is a
                    // Windows-handler match, and its path is used for the exclusion check when
                    // present.
                    fileListEntry = SetFilePath(currentSyncFolder);
                    if (!IsWithinSyncLocations(FileInfo.LocalFilePath, currentSyncFolder))
                        return false;
                    if (fileListEntry != null)
                        return !IsExcludedPath(fileListEntry.pth) && FileInfo.AllowDownload;
                    return !IsExcludedPath(FileInfo.LocalFilePath) && FileInfo.AllowDownload;
                }
                
            }catch(Exception ex)
            {
                // The error goes to the Windows event log under the source "Jallavex". For a
                // message with the prefix tested next, the document's Jallavex index entry is
                // removed and false is returned; any other exception reaches the caller.
                EventLog.WriteEntry("Jallavex", "CanDownloadFile - " + ex, EventLogEntryType.Error);
                if (ex.Message.StartsWith("APP10186"))
                {
                    if (JallavexSyncFilesListManager.TryGetFileList(JallavexSyncFilesListManager.HandlerTypes.Jallavex, FileInfo, out fileListEntry))
                    {
                        JallavexSyncFilesListManager.Remove(fileListEntry);
                    }
                    return false;
                }
                else
                    throw ex;
            }
        
        }

         /// <summary>
         /// Returns the first root location key that filePath starts with, ignoring case, or
         /// defaultLocation when none matches.
         /// </summary>
         private string GetRelativePathLocation(string filePath , string defaultLocation)
        {
            string lowerFilePath = filePath.ToLower();
            Dictionary<string, string> rootLocations = AgentSessionContext.GetRootLocations();
            foreach (var location in rootLocations)
            {
                if (lowerFilePath.StartsWith(location.Key.ToLower()))
                    return location.Key;
            }
            return defaultLocation;

        }
        /// <summary>
        /// Both sides pass through Path.GetFullPath, which resolves ".." segments, and end in one
        /// separator. So C:\Sync\..\Other\x.txt is tested as C:\Other\x.txt\ and fails against
        /// C:\Sync\. Null bases are skipped and an empty one means the current directory.
        /// </summary>
        private static bool IsWithinSyncLocations(string path, string syncFolder)
        {
            List<string> baseFolders = new List<string>(AgentSessionContext.GetRootLocations().Keys);
            baseFolders.Add(syncFolder);
            char[] separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            string fullPath = Path.GetFullPath(path).TrimEnd(separators) + Path.DirectorySeparatorChar;
            foreach (string baseFolder in baseFolders)
            {
                if (baseFolder == null)
                    continue;
                string fullBase = Path.GetFullPath(baseFolder.Length == 0 ? "." : baseFolder).TrimEnd(separators) + Path.DirectorySeparatorChar;
                if (fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Tests the file's directory, taken from FileInfo.LocalFilePath when path is null.
        /// </summary>
        private bool IsExcludedPath(string path)
        {
            string syncRoot = SettingsManager.Current["folder"];
            return SyncPathExcludeManager.isPathExcluded(Path.GetDirectoryName(path!=null?path: FileInfo.LocalFilePath), syncRoot);
        }

        /// <summary>
        /// Sets FileInfo.LocalFilePath and returns the Windows-handler index entry, not the Jallavex
        /// one. It returns null on no match or when IsDuplicate was already set, and once
        /// IsDuplicate is true it stays true.
        /// </summary>
        private jallavex_sync_filesItem SetFilePath(string currentSyncFolder)
        {
            if (!string.IsNullOrEmpty(FileInfo.FolderPath))
                currentSyncFolder = GetFolderBaseLocation(currentSyncFolder);
            jallavex_sync_filesItem fileListEntry=null;
            FileInfo.LocalFilePath = string.IsNullOrEmpty(FileInfo.FolderPath) ? Path.Combine(currentSyncFolder, FileInfo.FileName + FileInfo.FileExtension)
                              : Path.Combine(currentSyncFolder, FileInfo.FolderPath, FileInfo.FileName + FileInfo.FileExtension);

            // A Windows-handler index hit or an earlier duplicate mark puts the document id
            // between underscores before the extension: "report" with ".pdf" and id X becomes
            // report_X_.pdf.
            if (FileInfo.IsDuplicate || JallavexSyncFilesListManager.TryGetFileList(JallavexSyncFilesListManager.HandlerTypes.Windows, FileInfo, out fileListEntry))
            {
                FileInfo.IsDuplicate = true;
                FileInfo.LocalFilePath = string.IsNullOrEmpty(FileInfo.FolderPath) ? Path.Combine(currentSyncFolder, FileInfo.FileName + "_" + FileInfo.BaseDocumentId + "_" + FileInfo.FileExtension)
                                  : Path.Combine(currentSyncFolder, FileInfo.FolderPath, FileInfo.FileName + "_" + FileInfo.BaseDocumentId + "_" + FileInfo.FileExtension);
            }
            return fileListEntry;

            
        }
        /// <summary>
        /// Skips the location whose key equals the sync root, then matches FolderPath against each
        /// location's value and then its key, ignoring case. The first match has its prefix and one
        /// leading backslash cut from FileInfo.FolderPath, and its key is returned. With key
        /// D:\Shared and value Shared, FolderPath Shared\Docs becomes Docs and D:\Shared is
        /// returned. With no match the root comes back and FolderPath is unchanged; a later call
        /// sees any shortened path.
        /// </summary>
        private string GetFolderBaseLocation(string rootSyncFolder)
        {
            Dictionary<string, string> rootLocations = AgentSessionContext.GetRootLocations();
            string folderPath = FileInfo.FolderPath.ToLower();
            string rootSync = rootSyncFolder.ToLower();
            foreach (var location in rootLocations)
            {
                if (location.Key.ToLower().Equals(rootSync))
                    continue;
                if (folderPath.StartsWith(location.Value.ToLower()))
                {
                    FileInfo.FolderPath = FileInfo.FolderPath.Remove(0, location.Value.Length);
                    if (FileInfo.FolderPath.StartsWith(@"\"))
                        FileInfo.FolderPath = FileInfo.FolderPath.Remove(0, 1);
                    return location.Key;
                }
                else if (folderPath.StartsWith(location.Key.ToLower()))
                {
                    FileInfo.FolderPath = FileInfo.FolderPath.Remove(0, location.Key.Length);
                    if (FileInfo.FolderPath.StartsWith(@"\"))
                        FileInfo.FolderPath = FileInfo.FolderPath.Remove(0, 1);
                    return location.Key;
                }
            }
            return rootSyncFolder;
        
        }
        /// <summary>
        /// Replaces FileInfo entirely, so values set on it earlier are lost.
        /// </summary>
        private void FillFileInformation()
        {
            FileInfo = AgentSessionContext.Current.GetDocumentInformation(syncInstantMessage.SyncedObjectId, syncInstantMessage.ExternalToken);
        }

        
        public FileInformation FileInfo
        {
            get;
            private set;
        }

        /// <summary>
        /// The lookup uses the document id alone. Excluded paths are left alone, and an entry whose
        /// fid names a real shared folder is kept; only entries with no fid or an empty Guid are
        /// removed.
        /// </summary>
        public void HandleDelete()
        {
            FileInfo = new FileInformation { BaseDocumentId = syncInstantMessage.SyncedObjectId };
            jallavex_sync_filesItem fileListEntry = null;
            
            if (JallavexSyncFilesListManager.TryGetFileList(JallavexSyncFilesListManager.HandlerTypes.Jallavex, FileInfo, out fileListEntry))
            {
                if (IsExcludedPath(fileListEntry.pth))
                    return;

                if (string.IsNullOrEmpty(fileListEntry.fid) || fileListEntry.fid.Equals(Guid.Empty.ToString()))
                    JallavexSyncFilesListManager.Remove(fileListEntry);
            }
        }

        public string RawInfo()
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine(string.Format("Type: {0}", "Server Event"));
            sb.AppendLine(string.Format("Event Operation Code: {0}", syncInstantMessage.EventOperationCode));
            sb.AppendLine(string.Format("Event Operation Subtype: {0}", syncInstantMessage.EventSubType));
            
            return sb.ToString();
        }


        public int Iteration { get; set; }

        public bool IsInitialization { get; set; }
    }
}
