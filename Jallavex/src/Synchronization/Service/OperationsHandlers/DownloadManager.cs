using System;
using System.IO;
using Jallavex.Synchronization.Service.EventsHandling;
using Jallavex.Synchronization.Service.Settings;
using Jallavex.Synchronization.Service.SyncFilesList;
using Jallavex.Synchronization.Service.Utilities.BrimeRia.UI.Client.Common;

namespace Jallavex.Synchronization.Service.OperationsHandlers
{
    /// <summary>
    /// Brings server documents to their local place and records them in the files index.
    /// </summary>
    internal static class DownloadManager
    {
        private static readonly TransferWorker worker = new TransferWorker("Download", Download);

        public static bool IsIdle
        {
            get { return worker.IsIdle; }
        }

        public static void Add(IEvent ev)
        {
            worker.Add(ev);
        }

        /// <summary>
        /// A document already in the index goes to its indexed place unless the event worked out
        /// another. The file takes the remote modification time, so the upload rule sees it
        /// unchanged.
        /// </summary>
        private static void Download(IEvent ev)
        {
            var fileInfo = ev.FileInfo;
            jallavex_sync_filesItem entry;
            if (fileInfo.LocalFilePath == null && JallavexSyncFilesListManager.TryGetFileList(JallavexSyncFilesListManager.HandlerTypes.Jallavex, fileInfo, out entry))
                fileInfo.LocalFilePath = entry.pth;
            string path = fileInfo.LocalFilePath;
            string error = null;
            EventsManager.Downloading(path);
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (var source = JallavexFile.FileStream(SettingsManager.Current[SettingKeys.token], fileInfo.StoragePath, null, fileInfo.FileName))
                using (var target = File.Create(path))
                    source.CopyTo(target);
                File.SetLastWriteTimeUtc(path, fileInfo.RemoteModificationDate);

                JallavexSyncFilesListManager.Record(fileInfo, path);
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            finally
            {
                EventsManager.DownloadCompleted(path, error);
            }
        }
    }
}
