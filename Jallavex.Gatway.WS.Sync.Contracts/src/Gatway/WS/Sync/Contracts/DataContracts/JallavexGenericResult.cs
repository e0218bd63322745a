/*
 * Data contract holding one string-to-string dictionary; FillValues returns it and SyncFolderInfo
 * extends it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Jallavex.Gatway.WS.Sync.Contracts.DataContracts
{
    [Serializable]
    [DataContract]
    public class JallavexGenericResult
    {
        [DataMember]
        public IDictionary<string, string> Result { get; set; }
    }
}
