/*
 * Serializable role entity with a name, a tenant and its own operation collection.
 */
using BrimeRia.App.Base.BE;
using System.Runtime.Serialization;

namespace BrimeRia.Infra.Security.Entities
{
    [DataContract(IsReference = true)]
    public class RoleOLSEntity : PersistentBusinessEntityBase<long>
    {
        public RoleOLSEntity()
        {
            // Each new role starts with an empty operation collection whose Role points back at
            // it; IsReference on both contracts lets this cycle serialize without looping.
            var operationOLSCollection = new OperationOLSCollection();
            operationOLSCollection.Role = this;

            OperationOLSCollection = operationOLSCollection;
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public OperationOLSCollection OperationOLSCollection { get; set; }        
        
        [DataMember]
        public long TenantID { get; set; }
    }
}
