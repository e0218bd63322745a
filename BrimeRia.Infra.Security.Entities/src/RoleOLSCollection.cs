/*
 * Editable, serializable collection of role entities keyed by long, tagged with the tenant it
 * belongs to.
 */
using BrimeRia.App.Base.BE;
using System.Runtime.Serialization;

namespace BrimeRia.Infra.Security.Entities
{
     [DataContract(IsReference = true)]
    public class RoleOLSCollection : BusinessEntitiesCollectionEditableBase<RoleOLSEntity, long>
    {
        
        [DataMember]
        public long TenantID { get; set; }

        public RoleOLSCollection()
            : base()
        {

        }

        /// <summary>
        /// Base setup runs first through this(); the parameterless constructor leaves TenantID at
        /// zero.
        /// </summary>
        public RoleOLSCollection(long tenantId)
            : this()
        {
            TenantID = tenantId;
        }

    }
}
