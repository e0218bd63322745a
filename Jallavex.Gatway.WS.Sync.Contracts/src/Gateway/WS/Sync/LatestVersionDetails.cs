/*
 * Carries two version strings and a download address as a data contract, returned by
 * GetLatestVersionDetails on the sync service.
 */
using System;
using System.Runtime.Serialization;

namespace Jallavex.Gateway.WS.Sync
{
    [Serializable]
    [DataContract]
    public class LatestVersionDetails
    {
        [DataMember]
        public string SynchronizationServiceVersion { get; set; }
        [DataMember]
        public string SynchronizationDesktopVersion { get; set; }
        [DataMember]
        public string DownloadURL { get; set; }
    }
}
