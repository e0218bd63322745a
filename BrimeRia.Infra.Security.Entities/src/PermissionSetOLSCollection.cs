/*
 * Read-only, serializable collection of permission set entities keyed by long, scoped to one
 * tenant and one participant, which is identified by a Guid and a type number. The scope values
 * live in private fields behind plain properties, so the constructor and the setters write the
 * same storage. A cache flag travels with the collection, but neither constructor sets it.
 */
using BrimeRia.App.Base.BE;
using System.Runtime.Serialization;

namespace BrimeRia.Infra.Security.Entities
{
    [DataContract(IsReference = true)]
    public class PermissionSetOLSCollection : BusinessEntitiesCollectionReadOnlyBase<PermissionSetOLSEntity, long>
    {
        private int _iParticipantTypeId;        
        private long _lTenantId;
        private System.Guid _gParticipantId;

        [DataMember]
        public int ParticipantTypeId
        {
            get
            {
                return _iParticipantTypeId;
            }
            set
            {
                _iParticipantTypeId = value;
            }
        }
        
        [DataMember]
        public long TenantId
        {
            get
            {
                return _lTenantId;
            }
            set
            {
                _lTenantId = value;
            }
        }

        [DataMember]
        public System.Guid ParticipantId
        {
            get
            {
                return _gParticipantId;
            }
            set
            {
                _gParticipantId = value;
            }
        }

        [DataMember]
        public bool IsCacheable { get; set; }

        public PermissionSetOLSCollection()
            : base()
        {

        }

        /// <summary>
        /// Chains to the parameterless constructor first so base setup runs before the scope fields
        /// are written; IsCacheable stays false here.
        /// </summary>
        public PermissionSetOLSCollection(long tenantId, System.Guid participantId, int participantTypeId)
             :this()
        {
            _iParticipantTypeId = participantTypeId;            
            _lTenantId = tenantId;
            _gParticipantId = participantId;
        }
    }
}
