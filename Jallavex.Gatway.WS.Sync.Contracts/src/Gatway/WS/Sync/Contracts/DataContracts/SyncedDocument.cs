/*
 * Serializable data contract describing one document by name, two Guid identifiers, extension,
 * folder path and string tokens.
 */
using System;
using System.Runtime.Serialization;

namespace Jallavex.Gatway.WS.Sync.Contracts.DataContracts
{
    [Serializable]
    [DataContract]
    public class SyncedDocument
    {
        [DataMember]
        public string DocumentName { get; set; }
        [DataMember]
        public Guid DocumentId { get; set; }
        [DataMember]
        public Guid CurrentVersionId { get; set; }
        [DataMember]
        public string CurrentVersionExtension { get; set; }
        /// <summary>
        /// Held as a plain long, so any conversion to a date happens outside this contract.
        /// </summary>
        [DataMember]
        public long ModificationTicks { get; set; }
        [DataMember]
        public string FolderPath { get; set; }
        [DataMember]
        public string ExternalToken { get; set; }
        [DataMember]
        public string FamilyCode { get; set; }
    }
}
