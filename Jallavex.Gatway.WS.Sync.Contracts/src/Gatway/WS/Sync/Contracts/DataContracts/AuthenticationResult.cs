/*
 * Data contract returned by UserAuthenticationGlobal, pairing a Token string with a dictionary
 * from long keys to strings.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Jallavex.Gatway.WS.Sync.Contracts.DataContracts
{
    [Serializable]
    [DataContract]
    public class AuthenticationResult
    {
        [DataMember]
        public string Token { get; set; }
        [DataMember]
        public IDictionary<long, string> Organizations { get; set; }
    }
}
