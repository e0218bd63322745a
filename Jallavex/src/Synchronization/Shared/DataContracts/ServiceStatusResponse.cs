/*
 * Data contracts carried to the settings window: the agent's status with its sync state, upgrade
 * check and file count, and the saved settings.
 */
using System.Runtime.Serialization;
using Jallavex.Synchronization.Service.Constants;

namespace Jallavex.Sync.Shared.DataContracts
{
    [DataContract]
    public class ServiceStatusResponse
    {
        [DataMember]
        public ServiceStatus AgentStatus { get; set; }
        [DataMember]
        public SyncStatus SyncronizationStatus { get; set; }
        [DataMember]
        public UpgradeCheckOperations UpgradeCheckStatus { get; set; }
        [DataMember]
        public int FilesInSync { get; set; }
    }

    [DataContract]
    public class ZalladorSettingsResponse
    {
        [DataMember]
        public string Username { get; set; }
        [DataMember]
        public string SyncFolder { get; set; }
        [DataMember]
        public string Organization { get; set; }
        /// <summary>
        /// The settings window reads this as a saved login.
        /// </summary>
        [DataMember]
        public bool hasPassword { get; set; }
    }
}
