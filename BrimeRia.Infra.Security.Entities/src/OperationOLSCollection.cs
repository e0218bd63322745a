/*
 * Serializable collection of operation entities keyed by long, holding a back-reference to the
 * role that owns it.
 */
using BrimeRia.App.Base.BE;
using System.Runtime.Serialization;

namespace BrimeRia.Infra.Security.Entities
{
    [DataContract(IsReference = true)]
    public class OperationOLSCollection : BusinessEntitiesCollectionEditableBase<OperationOLSEntity, long>
    {
         [DataMember]
         public RoleOLSEntity Role { get; set; }        
    }
}
