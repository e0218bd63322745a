/*
 * Uploads local files on a single background worker. Each queued event is looked up in the files
 * index and skipped when the file is gone or has not been written since the indexed version.
 * Otherwise the file is copied through JallavexFile into a temporary file and sent to the gateway,
 * either as a new document or as a new version of the indexed one. The gateway's answer becomes
 * the new index entry for the path. The events manager is told when the upload starts and when it
 * ends, with the error message if there is one.
 */
using System;
using System.IO;
using Jallavex.Synchronization.Service.EventsHandling;
using Jallavex.Synchronization.Service.Settings;
using Jallavex.Synchronization.Service.SyncFilesList;
using Jallavex.Synchronization.Service.Utilities.BrimeRia.UI.Client.Common;

namespace Jallavex.Synchronization.Service.OperationsHandlers
{
    /// <summary>
    /// Sends local files to the gateway, as new documents or as new versions of indexed ones.
    /// </summary>
    internal static class UploadManager
    {
        private static readonly TransferWorker worker = new TransferWorker("Upload", Upload);

        public static bool IsIdle
        {
            get { return worker.IsIdle; }
        }

        public static void Add(IEvent ev)
        {
            worker.Add(ev);
        }

        /// <summary>
        /// A file not written since the version its index entry records is not sent, so what the
        /// agent downloads or uploads itself never goes out again.
        /// </summary>
        private static void Upload(IEvent ev)
        {
            var fileInfo = ev.FileInfo;
            string path = fileInfo.LocalFilePath;
            jallavex_sync_filesItem entry;
            // The lookup by local path comes first. The lookup by document id runs only when the
            // event carries a non-empty id, so a file new to the index keeps entry null and is
            // uploaded as a new document.
            if (!JallavexSyncFilesListManager.TryGetFileList(JallavexSyncFilesListManager.HandlerTypes.Windows, fileInfo, out entry) && fileInfo.BaseDocumentId != Guid.Empty)
                JallavexSyncFilesListManager.TryGetFileList(JallavexSyncFilesListManager.HandlerTypes.Jallavex, fileInfo, out entry);
            // ts holds the ticks of the recorded remote modification time, which the downloader
            // also stamps on the file as its last write time. For example, with ts 100 a file last
            // written at 100 ticks is skipped and one written at 101 is sent.
            if (!File.Exists(path) || (entry != null && !string.IsNullOrEmpty(entry.ts) && File.GetLastWriteTimeUtc(path).Ticks <= long.Parse(entry.ts)))
                return;

            string token = SettingsManager.Current[SettingKeys.token];
            string error = null;
            EventsManager.Uploading(path);
            try
            {
                // The temporary name is a new Guid plus the source file's extension, placed in the
                // folder JallavexFile gives for this token.
                string tempPath = Path.Combine(JallavexFile.GetTempFolder(token), Guid.NewGuid() + Path.GetExtension(path));
                // FileShare.ReadWrite lets the file be read while another program still has it
                // open for writing.
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    new JallavexFile(stream, token).SaveAs(tempPath);

                // A new document needs the shared folder and folder path, while a new version
                // names the indexed document by its kid and external token.
                var values = entry == null
                    ? AgentSessionContext.Current.FillValues(GatewayKeys.UploadDocument, tempPath, Path.GetFileName(path), fileInfo.SharedFolderId.ToString(), fileInfo.FolderPath)
                    : AgentSessionContext.Current.FillValues(GatewayKeys.UploadVersion, tempPath, entry.kid, entry.ext);
                var document = AgentSessionContext.ToFileInformation(values);

                // Recording under the local path replaces the old entry of the same document or
                // path. The new ts then makes the next event for this unchanged file return early.
                JallavexSyncFilesListManager.Record(document, path);
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            finally
            {
                EventsManager.UploadCompleted(path, error);
            }
        }
    }
}
