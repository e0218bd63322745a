using System;
using System.Runtime.Serialization;

namespace Jallavex.Synchronization.Service.JallavexListener
{
    /// <summary>
    /// A change on the server, sent by the gateway to the agent's listener.
    /// </summary>
    [DataContract]
    public class SyncInstantMessage
    {
        [DataMember]
        public string SyncedObjectFamilyCode { get; set; }
        [DataMember]
        public Guid SyncedObjectId { get; set; }
        [DataMember]
        public string SyncedObjectDisplayName { get; set; }
        [DataMember]
        public string ExternalToken { get; set; }
        [DataMember]
        public string EventOperationCode { get; set; }
        [DataMember]
        public string EventSubType { get; set; }
        [DataMember]
        public Guid SyncedEventId { get; set; }
    }
}
