using BrimeRia.App.Base.BE;
using System.Runtime.Serialization;

namespace BrimeRia.Infra.Security.Entities
{
    /// <summary>
    /// One permission row for a participant, pairing a role and operation on an object with select
    /// and update clauses.
    /// </summary>
    [DataContract(IsReference = true)]
    public class PermissionSetOLSEntity : BusinessEntityBase<long>
    {
        private bool _bIsInherited;
        /// <summary>
        /// Prefixes on the backing field names do not match their types; the property types are the
        /// ones that count.
        /// </summary>
        private int _lParticipantTypeId;
        private int _lOperationRuleId;
        private int _lLifeCycleStepId;
        private long _lOperationId;        
        private long _lTenantId;
        private long _lRoleId;
        /// <summary>
        /// Object identifiers are Guids while object types are long ids.
        /// </summary>
        private System.Guid _iObjectId;
        private long _lObjectTypeId;
        /// <summary>
        /// Select and update clauses are opaque strings here; nothing in this class checks or
        /// parses them.
        /// </summary>
        private string _sSelectClause;
        private string _sUpdateClause;
        private string _sRoleName;
        /// <summary>
        /// Kept apart from LifeCycleStepId, so the object's own step and the permission's step can
        /// differ.
        /// </summary>
        private int _lObjectLifeCycleStepId;
        private System.Guid _gParticipantId;

        [DataMember]
        public bool IsInherited
        {
            get
            {
                return _bIsInherited;
            }
            set
            {
                _bIsInherited = value;
            }
        }

        [DataMember]
        public int ParticipantTypeId
        {
            get
            {
                return _lParticipantTypeId;
            }
            set
            {
                _lParticipantTypeId = value;
            }
        }        

        [DataMember]
        public long OperationId
        {
            get
            {
                return _lOperationId;
            }
            set
            {
                _lOperationId = value;
            }
        }

        [DataMember]
        public int OperationRuleId
        {
            get
            {
                return _lOperationRuleId;
            }
            set
            {
                _lOperationRuleId = value;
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
        public long RoleId
        {
            get
            {
                return _lRoleId;
            }
            set
            {
                _lRoleId = value;
            }
        }

        [DataMember]
        public int LifeCycleStepId
        {
            get
            {
                return _lLifeCycleStepId;
            }
            set
            {
                _lLifeCycleStepId = value;
            }
        }

        [DataMember]
        public string RoleName
        {
            get
            {
                return _sRoleName;
            }
            set
            {
                _sRoleName = value;
            }
        }

        [DataMember]
        public string SelectClause
        {
            get
            {
                return _sSelectClause;
            }
            set
            {
                _sSelectClause = value;
            }

        }

        [DataMember]
        public string UpdateClause
        {
            get
            {
                return _sUpdateClause;
            }
            set
            {
                _sUpdateClause = value;
            }
        }

        [DataMember]
        public System.Guid ObjectId
        {
            get
            {
                return _iObjectId;
            }
            set
            {
                _iObjectId = value;
            }
        }

        [DataMember]
        public long ObjectTypeId
        {
            get
            {
                return _lObjectTypeId;
            }
            set
            {
                _lObjectTypeId = value;
            }
        }


        [DataMember]
        public int ObjectLifeCycleStepId
        {
            get
            {
                return _lObjectLifeCycleStepId;
            }
            set
            {
                _lObjectLifeCycleStepId = value;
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

        /// <summary>
        /// Set per row, separately from the IsCacheable flag on the enclosing collection.
        /// </summary>
        [DataMember]
        public bool IsCacheable { get; set; }
    }
}
