/*
 * Handles a server notice about a shared folder. The constructor adds the folder to the Jallavex
 * folder index if it is missing. Verify maps the operation code and subtype to a folder or
 * document action, and GetFileEvents expands the folder into per-document ServerFileEvent objects
 * that pass CanDownloadFile. Each path starts by fetching FolderInformation, and sometimes
 * documents, from AgentSessionContext. It then rewrites the server folder path so it begins with
 * the local path stored in the folder index. VerifyFolderPath creates the local directory, sets
 * its icon and stores the final path back in the index.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Jallavex.Sync.Shared;
using Jallavex.Synchronization.Service.JallavexListener;
using Jallavex.Synchronization.Service.OperationsHandlers;
using Jallavex.Synchronization.Service.SyncFilesList;
using Jallavex.Synchronization.Service.Settings;
using Jallavex.Synchronizer.Service.SyncFoldersList;
using FolderIcons = Jallavex.Synchronization.Service.FolderManipulations.Icons;
using Jallavex.Synchronizer.Service.SyncSelective;

namespace Jallavex.Synchronization.Service.EventsHandling
{
    internal class ServerFolderEvent : List<FileInformation>, IEvent
    {
        private SyncInstantMessage syncInstantMessage;

        /// <summary>
        /// A new folder is indexed under its object id with the display name as pth.
        /// VerifyFolderPath later replaces pth with the full local path, and the path rewrites
        /// below build on whatever pth holds at that time.
        /// </summary>
        public ServerFolderEvent(SyncInstantMessage syncInstantMessage)
        {
            this.syncInstantMessage = syncInstantMessage;
            IsInitialization = syncInstantMessage.EventSubType == "INITIALIZATION";
            jallavex_sync_foldersItem folderListEntry = null;
            if (!JallavexSyncFoldersListManager.TryGetFoldersListItem(JallavexSyncFoldersListManager.HandlerTypes.Jallavex, new FileInformation { BaseDocumentId = syncInstantMessage.SyncedObjectId }, out folderListEntry))
                JallavexSyncFoldersListManager.Add(new jallavex_sync_foldersItem() { kid = syncInstantMessage.SyncedObjectId.ToString(), pth = syncInstantMessage.SyncedObjectDisplayName, ext = false });
        }
        /// <summary>
        /// SET with subtype VERIFY fixes up the local folder and returns Ignore when allowed. When
        /// not allowed it falls through to a second CanDownloadFolder call, which fetches the
        /// folder again. MODIFIED with DELETE_FILE or UNSYNC_FILE deletes the document without
        /// checks. Exceptions from VerifyFolderPath are not caught here.
        /// </summary>
        public VerificationResult Verify(List<IEvent> eventsList)
        {
            switch (syncInstantMessage.EventOperationCode)
            {
                case "SET":
                    if (syncInstantMessage.EventSubType=="VERIFY")
                    {
                        if (CanDownloadFolder())
                        {
                            VerifyFolderPath();
                            return VerificationResult.Ignore;
                        }
                    }
                    if (CanDownloadFolder())
                        return VerificationResult.DownloadFolder;
                    break;
                case "UNSET":
                    return VerificationResult.DeleteFolder;
                case "MODIFIED":
                    {
                        if (syncInstantMessage.EventSubType == "DELETE_FILE" || syncInstantMessage.EventSubType == "UNSYNC_FILE")
                            return VerificationResult.DeleteDocument;
                        if (CanDownloadFolder())
                            return VerificationResult.DownloadDocument;
                    }
                    break;
            }

            return VerificationResult.Ignore;
        }



        /// <summary>
        /// When the event concerns one document, its server path is mapped onto the indexed local
        /// folder. ServerFileEvent then decides with fillFileInfo false, so the rewritten path is
        /// kept. Without a document only the folder's exclusion is checked. Any exception is logged
        /// and read as false.
        /// </summary>
        private bool CanDownloadFolder()
        {
            try
            {
                FillFolderInformation();
               
                if (FileInfo != null)
                {
                    jallavex_sync_foldersItem folderListEntry = null;

                    JallavexSyncFoldersListManager.TryGetFoldersListItem(JallavexSyncFoldersListManager.HandlerTypes.Jallavex,
                        new FileInformation { BaseDocumentId = FolderInfo.FolderId }, out folderListEntry);
                    FileInfo.FolderPath = FileInfo.FolderPath == null ? string.Empty : FileInfo.FolderPath.StartsWith(@"\") ? FileInfo.FolderPath.Remove(0, 1) : FileInfo.FolderPath;
                    // Swaps the leading folder name for the indexed local path. With pth
                    // C:\Sync\Team (owner1), FolderName Team and FolderPath \Team\Sub, the path
                    // becomes Team\Sub, then \Sub, then C:\Sync\Team (owner1)\Sub.
                    FileInfo.FolderPath = folderListEntry.pth + FileInfo.FolderPath.Remove(0, FolderInfo.FolderName.Length);
                    FileInfo.LocalFilePath = Path.Combine(FileInfo.FolderPath, FileInfo.FileName + FileInfo.FileExtension);
                    ServerFileEvent fileEvent = new ServerFileEvent(FileInfo);
                    return fileEvent.CanDownloadFile(false);
                }
                else
                    return !IsPathExcluded();
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry("Jallavex", "CanDownloadFolder - " + ex, EventLogEntryType.Error);
                return false;
            }
        }

        /// <summary>
        /// Checks the folder's path under the sync root only, not under other root locations.
        /// </summary>
        public bool IsPathExcluded()
        {
            string syncRoot = SettingsManager.Current["folder"];
            return SyncPathExcludeManager.isPathExcluded(Path.Combine(syncRoot, FolderInfo.FolderPath), syncRoot);
        }
        /// <summary>
        /// FileInfo is set only when the server returns a real document; otherwise it keeps any
        /// earlier value. The document's folder path is cut to start at the folder's own path, so
        /// \Parent\Team\Sub with folder path Team gives Team\Sub. A match at position 0, or none,
        /// leaves it as is.
        /// </summary>
        private void FillFolderInformation()
        {
            FileInformation fileInformation = null;
            FolderInfo = AgentSessionContext.Current.GetFolderInformation(syncInstantMessage.SyncedObjectId, syncInstantMessage.SyncedEventId, out fileInformation);

            if (fileInformation.BaseDocumentId != Guid.Empty)
            {
                int index = fileInformation.FolderPath.IndexOf(FolderInfo.FolderPath);
                if (index > 0)
                {
                    fileInformation.FolderPath = fileInformation.FolderPath.Substring(index);
                }

                FileInfo = fileInformation;
            }
     
        }

        public FolderInformation FolderInfo
        {
            get;
            set;
        }

        public FileInformation FileInfo
        {
            get;
            set;
        }
        /// <summary>
        /// UNSET drops every file index entry whose fid equals the folder id as an exact string.
        /// MODIFIED drops the entries for the documents the server lists. Other codes do nothing.
        /// </summary>
        public void HandleDelete()
        {
            switch (syncInstantMessage.EventOperationCode)
            {
                case "UNSET":
                    {
                        List<jallavex_sync_filesItem> filesList = JallavexSyncFilesListManager.Current.List.items.Where(item => item.fid == syncInstantMessage.SyncedObjectId.ToString()).ToList();
                        filesList.ForEach(itm => JallavexSyncFilesListManager.Remove(itm));
                    }
                    break;
                case "MODIFIED":
                    RemoveFile();
                    break;
            }

        }

        

        /// <summary>
        /// Removes each index entry for this folder whose kid matches a document id from the
        /// server, ignoring case. Errors are logged and swallowed, so a failed fetch leaves the
        /// index unchanged.
        /// </summary>
        private void RemoveFile()
        {
            try
            {
                FileInformation[] fileInformationList = null;
                FolderInfo = AgentSessionContext.Current.GetFolderInformation(syncInstantMessage.SyncedObjectId, syncInstantMessage.SyncedEventId, out fileInformationList, false);
                var fileEntries = JallavexSyncFilesListManager.GetFileEntriesByFolderId(FolderInfo.FolderId);
                var matchedEntries = fileEntries.Join(fileInformationList,
                    entry => entry.kid.ToLower(),
                    document => document.BaseDocumentId.ToString().ToLower(),
                    (entry, document) => entry);
                foreach (var matchedEntry in matchedEntries)
                    JallavexSyncFilesListManager.Remove(matchedEntry);

            }catch (Exception ex)
            {
                EventLog.WriteEntry("Jallavex", "RemoveFile - " + ex, EventLogEntryType.Error);
            }
            
        }

        /// <summary>
        /// Index entries for this folder with no matching server document are removed first. The
        /// method then returns only the documents that pass CanDownloadFile. An exception that
        /// CanDownloadFile rethrows stops the method and reaches the caller.
        /// </summary>
        internal IEvent[] GetFileEvents()
        {
            FileInformation[] fileInformationList = null;
            FolderInfo = AgentSessionContext.Current.GetFolderInformation(syncInstantMessage.SyncedObjectId, syncInstantMessage.SyncedEventId, out fileInformationList);

            List<IEvent> fileEventsList = new List<IEvent>();

            // The key is FileName + FileExtension + FolderPath, the parts of the local path, so
            // "a.txt" and "a.doc" in one folder do not share a key. Every document in a group
            // except the first returned is marked duplicate.
            Dictionary<string, System.Linq.IGrouping<string, FileInformation>> fileGroupedDictionary = fileInformationList.GroupBy(file => file.FileName + file.FileExtension + file.FolderPath).ToDictionary(group => group.Key);

            jallavex_sync_foldersItem folderListEntry = null;
            JallavexSyncFoldersListManager.TryGetFoldersListItem(JallavexSyncFoldersListManager.HandlerTypes.Jallavex, new FileInformation { BaseDocumentId = FolderInfo.FolderId }, out folderListEntry);

            var fileEntries = JallavexSyncFilesListManager.GetFileEntriesByFolderId(FolderInfo.FolderId);
            var matchedEntries =  fileEntries.Join( fileInformationList,
                entry => entry.kid.ToLower(),
                document => document.BaseDocumentId.ToString().ToLower(),
                (entry, document)=> entry);

            var unsyncFiles=fileEntries.Except(matchedEntries).ToList();
            foreach (var diffItem in unsyncFiles)
                JallavexSyncFilesListManager.Remove(diffItem);

            foreach (FileInformation fileInfo in fileInformationList)
            {
                // This runs before the next line rewrites FolderPath, because the grouping key
                // uses the server path. With two a.txt documents A then B in one folder, A keeps
                // its name and B is marked duplicate, so SetFilePath can give it the id suffix.
                fileInfo.IsDuplicate = fileGroupedDictionary[fileInfo.FileName + fileInfo.FileExtension + fileInfo.FolderPath].Count() > 1 && fileGroupedDictionary[fileInfo.FileName + fileInfo.FileExtension + fileInfo.FolderPath].First().BaseDocumentId != fileInfo.BaseDocumentId;

                fileInfo.FolderPath = fileInfo.FolderPath == null ? string.Empty : fileInfo.FolderPath.StartsWith(@"\") ? fileInfo.FolderPath.Remove(0, 1) : fileInfo.FolderPath;
                // Uses the same rewrite as CanDownloadFolder. Remove throws when the trimmed path
                // is shorter than FolderName, and nothing here catches that.
                fileInfo.FolderPath = folderListEntry.pth + fileInfo.FolderPath.Remove(0, FolderInfo.FolderName.Length);
                fileInfo.LocalFilePath = Path.Combine(fileInfo.FolderPath, fileInfo.FileName + fileInfo.FileExtension);
                var fileEvent = new ServerFileEvent(fileInfo);
                    if (fileEvent.CanDownloadFile(false))
                        fileEventsList.Add(fileEvent);

            }
            return fileEventsList.ToArray();
        }

        public string RawInfo()
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine(string.Format("Type: {0}", "Server Folder Event"));
            sb.AppendLine(string.Format("Operation Code: {0}", syncInstantMessage.EventOperationCode));
            sb.AppendLine(string.Format("Operation Sub type: {0}", syncInstantMessage.EventSubType));
            
            return sb.ToString();
        }
        /// <summary>
        /// Works like ServerFileEvent's version but on FolderInfo.FolderPath, and matches only each
        /// location's value, not its key. The matched prefix and a leading backslash are removed
        /// and the key returned; with no match rootSyncFolder is returned.
        /// </summary>
        private string GetFolderBaseLocation(string rootSyncFolder)
        {
            Dictionary<string, string> rootLocations = AgentSessionContext.GetRootLocations();
            string folderPath = FolderInfo.FolderPath.ToLower();
            string rootSync = rootSyncFolder.ToLower();
            foreach (var location in rootLocations)
            {
                if (location.Key.ToLower().Equals(rootSync))
                    continue;
                if (folderPath.StartsWith(location.Value.ToLower()))
                {
                    FolderInfo.FolderPath = FolderInfo.FolderPath.Remove(0, location.Value.Length);
                    if (FolderInfo.FolderPath.StartsWith(@"\"))
                        FolderInfo.FolderPath = FolderInfo.FolderPath.Remove(0, 1);
                    return location.Key;
                }
            }
            return rootSyncFolder;

        }

        /// <summary>
        /// Resolves the folder's root location, builds the local path and stops if the path escapes
        /// that root. It then sets the vault or plain look, creates the directory if needed and
        /// writes the path into the folder index. GetFolderBaseLocation shortens
        /// FolderInfo.FolderPath, so a second call works on the shortened path.
        /// </summary>
        internal void VerifyFolderPath()
        {
            string rootSyncFolder = SettingsManager.Current["folder"];

            string baseLocation = GetFolderBaseLocation(rootSyncFolder);
            string localFolderPath = Path.Combine(baseLocation, FolderInfo.FolderPath);
            string currentUser = SettingsManager.Current["username"];
            // A folder owned by someone else gets the owner in parentheses, e.g. "Team" owned by
            // "owner1" becomes "Team (owner1)". The names are compared ignoring case.
            if (!currentUser.Equals(FolderInfo.folderOwner, StringComparison.OrdinalIgnoreCase))
                localFolderPath += string.Format(" ({0})", FolderInfo.folderOwner);
            // A FolderPath whose ".." segments leave the base location after GetFullPath ends the
            // method with nothing created.
            if (!IsWithinFolder(localFolderPath, baseLocation))
                return;
            if (FolderInfo.IsVault)
            {
                VerifyVaultDisplay(localFolderPath);
            }
            else
            {
                VerifyRegularDisplay(localFolderPath);
            }

            // Only a newly created directory has its path passed to
            // EventsManager.UnsetPendingFoldersByFilePath.
            if (!Directory.Exists(localFolderPath))
            {
                Directory.CreateDirectory(localFolderPath);
                EventsManager.UnsetPendingFoldersByFilePath(localFolderPath,true);
            }

            jallavex_sync_foldersItem folderListEntry = null;
            // Save runs whenever the folder is indexed, even when pth did not change.
            if (JallavexSyncFoldersListManager.TryGetFoldersListItem(JallavexSyncFoldersListManager.HandlerTypes.Jallavex, new FileInformation { BaseDocumentId = FolderInfo.FolderId }, out folderListEntry))
            {
                if (folderListEntry.pth != localFolderPath)
                    folderListEntry.pth = localFolderPath;
                JallavexSyncFoldersListManager.Save();
            }
            
        }
        /// <summary>
        /// Uses the same normalized, case-insensitive prefix test as
        /// ServerFileEvent.IsWithinSyncLocations, against one base; an empty base means the current
        /// directory.
        /// </summary>
        private static bool IsWithinFolder(string path, string baseFolder)
        {
            char[] separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            string fullPath = Path.GetFullPath(path).TrimEnd(separators) + Path.DirectorySeparatorChar;
            string fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder).TrimEnd(separators) + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Plain folders lose any custom icon; unlike the vault case, errors here are not caught.
        /// </summary>
        private void VerifyRegularDisplay(string localFolderPath)
        {
            Jallavex.Synchronization.Service.FolderManipulations.Icons.FolderIcon fIcon = new FolderIcons.FolderIcon(localFolderPath);
            fIcon.Remove();
        }
        /// <summary>
        /// The icon file is found relative to the process's current directory through
        /// System.IO.FileInfo.FullName. Failures are logged and do not stop VerifyFolderPath.
        /// </summary>
        private static void VerifyVaultDisplay(string localFolderPath)
        {
            try
            {
                Jallavex.Synchronization.Service.FolderManipulations.Icons.FolderIcon folderIcon =
                    new FolderIcons.FolderIcon(localFolderPath);
                folderIcon.CreateFolderIcon(new FileInfo(@"foldericon\vault.ico").FullName, "Jallavex");
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry("Jallavex", "CreateVaultIcon - " + ex, EventLogEntryType.Error);
            }

        }

        public int Iteration { get; set; }

        public bool IsInitialization { get; set; }
    }
}
