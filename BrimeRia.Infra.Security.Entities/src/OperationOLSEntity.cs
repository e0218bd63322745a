/*
 * Serializable persistent entity keyed by long that stands for one operation and carries only its
 * name.
 */
using BrimeRia.App.Base.BE;
using System.Runtime.Serialization;

namespace BrimeRia.Infra.Security.Entities
{
    [DataContract(IsReference = true)]
    public class OperationOLSEntity : PersistentBusinessEntityBase<long>
    {
    
        [DataMember]
        public string Name { get; set; }
    }
}
