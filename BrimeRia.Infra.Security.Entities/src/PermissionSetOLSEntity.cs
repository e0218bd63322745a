/*
 * Holds one serializable permission record as plain values: tenant, role, operation, object,
 * lifecycle-step and participant identifiers, the select and update clause strings, and flags.
 * Each property only reads or writes its own private backing field, so no property checks,
 * converts or links values, and callers must keep related fields consistent. DataContract with
 * IsReference set makes the DataContractSerializer keep object identity, so an instance reached
 * twice in one graph is written once and then referenced. Every property, including the closing
 * auto-property, is a DataMember and travels with the record.
 */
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
        /// <summary>
        /// Defaults to false until set; the class never works this flag out from role or object
        /// fields.
        /// </summary>
        private bool _bIsInherited;
        /// <summary>
        /// Numeric fields default to zero, so an unset id cannot be told apart from an explicit
        /// zero.
        /// </summary>
        private int _iParticipantTypeId;
        private int _iOperationRuleId;
        private int _iLifeCycleStepId;
        /// <summary>
        /// OperationId is a long while OperationRuleId and the step ids are ints, so moving values
        /// between them can narrow.
        /// </summary>
        private long _lOperationId;        
        private long _lTenantId;
        private long _lRoleId;
        /// <summary>
        /// Object identifiers are Guids while object types are long ids.
        /// </summary>
        private System.Guid _gObjectId;
        private long _lObjectTypeId;
        /// <summary>
        /// Select and update clauses are opaque strings here; nothing in this class checks or
        /// parses them.
        /// </summary>
        private string _sSelectClause;
        /// <summary>
        /// Both clause strings and RoleName default to null, so their getters return null until
        /// they are assigned.
        /// </summary>
        private string _sUpdateClause;
        /// <summary>
        /// RoleName is stored separately from RoleId, and nothing here keeps the two in step.
        /// </summary>
        private string _sRoleName;
        /// <summary>
        /// Kept apart from LifeCycleStepId, so the object's own step and the permission's step can
        /// differ.
        /// </summary>
        private int _iObjectLifeCycleStepId;
        /// <summary>
        /// Participant identity is split into a Guid here and an int type in ParticipantTypeId,
        /// which is set independently.
        /// </summary>
        private System.Guid _gParticipantId;

        /// <summary>
        /// DataMember has no Name or Order here, so the wire name follows the property name and
        /// renaming a property changes the serialized contract.
        /// </summary>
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
                return _iParticipantTypeId;
            }
            set
            {
                _iParticipantTypeId = value;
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
                return _iOperationRuleId;
            }
            set
            {
                _iOperationRuleId = value;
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
                return _iLifeCycleStepId;
            }
            set
            {
                _iLifeCycleStepId = value;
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

        /// <summary>
        /// ObjectId and ObjectTypeId are independent setters, so a record can name an object under
        /// a type it does not belong to.
        /// </summary>
        [DataMember]
        public System.Guid ObjectId
        {
            get
            {
                return _gObjectId;
            }
            set
            {
                _gObjectId = value;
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
                return _iObjectLifeCycleStepId;
            }
            set
            {
                _iObjectLifeCycleStepId = value;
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
