/*
 * Session token record for a user. Only SessionTokenId is a DataMember, so the data contract
 * serializer carries just that value, while tenant, user, timestamp and validation fields stay in
 * process.
 */
using System;
using System.Runtime.Serialization;

namespace BrimeRia.Infra.Security.Entities
{
    [DataContract(IsReference = true)]
    public class UserToken
    {
        public const string WS_USER_TOKEN_NAMESPACE = "urn:BrimeRia.Infra.Security.Entities";

        [DataMember]
        public string SessionTokenId { get; set; }

        public bool IsFirstToken { get; set; }

        public bool IsOK { get; set; }

        public long TenantId { get; set; }

        public DateTime Timestamp { get; set; }

        public Guid UserId { get; set; }

        public string UserName { get; set; }

        public int TimestampGapToValidate { get; set; }

        public string TenantCode { get; set; }

        public string UserHostAddress { get; set; }

        public string UserLogonIdentity { get; set; }

        public long LanguageId { get; set; }

        public long UserFamilyId { get; set; }

        public UserToken()
        {
        }

        /// <summary>
        /// Starts from a token id in a not-OK, not-first state, with empty name and tenant code,
        /// tenant zero, an empty Guid user and the earliest timestamp; the parameterless
        /// constructor leaves strings null.
        /// </summary>
        public UserToken(string token)
        {
            SessionTokenId = token;
            IsFirstToken = false;
            UserName = string.Empty;
            IsOK = false;
            TenantId = 0;
            TenantCode = string.Empty;
            Timestamp = DateTime.MinValue.ToUniversalTime();
            UserId = new Guid();
        }
    }
}
