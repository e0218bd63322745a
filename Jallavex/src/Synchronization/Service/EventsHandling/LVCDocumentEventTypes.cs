/*
 * String codes for document event kinds (rename, version sync, unsync, delete and verify), grouped
 * as constants so callers compare against one spelling.
 */
namespace Jallavex.Synchronization.Service.EventsHandling
{
    internal struct LVCDocumentEventTypes
    {
        public const string SyncFileRename = "SYNC_FILE_RENAME";
        public const string SyncFileVersion = "SYNC_FILE_VERSION";
        public const string UnSyncFile = "UNSYNC_FILE";
        public const string DeleteFile = "DELETE_FILE";
        public const string Verify = "VERIFY";
    }
}
