/*
 * Enumerations the agent reports for its own state and for the synchronization.
 */
namespace Jallavex.Sync.Shared.DataContracts
{
    public enum ServiceStatus
    {
        NotAvailable,
        Offline,
        InitalizationEnabled,
        Online
    }

    public enum SyncStatus
    {
        Unknown,
        InProgress,
        Synchronized,
        DeleteInProgress,
        Deleted,
        LocalUploadInProgress,
        Uploaded
    }
}
