/*
 * Service contract that returns synced file entries; the settings window asks for its latest ones
 * by count.
 */
using Jallavex.Sync.Shared.DataContracts;

namespace Jallavex.Sync.Shared.ServiceContracts
{
    public interface IInternalCommunicationService
    {
        jallavex_sync_files GetSyncedFiles(int entries);
    }
}
