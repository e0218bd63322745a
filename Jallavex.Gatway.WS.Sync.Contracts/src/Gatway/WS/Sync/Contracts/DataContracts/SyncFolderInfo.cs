/*
 * Sends the inherited Result dictionary together with a list of string dictionaries, one per file
 * entry.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Jallavex.Gatway.WS.Sync.Contracts.DataContracts
{
    [Serializable]
    [DataContract]
    public class SyncFolderInfo : JallavexGenericResult
    {
        [DataMember]
        public IList<IDictionary<string, string>> Files { get; set; }
    }
}
