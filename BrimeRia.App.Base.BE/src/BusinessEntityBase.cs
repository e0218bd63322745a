using System;
using System.Runtime.Serialization;

namespace BrimeRia.App.Base.BE
{
    /// <summary>
    /// Base of every business entity: an identifier, a shallow copy and an ordering by that identifier.
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    public abstract class BusinessEntityBase<IdType> : IBusinessEntityBase<IdType>
        where IdType : IComparable
    {
        [DataMember]
        public IdType ID { get; set; }

        public virtual IBusinessEntityBase<IdType> Clone()
        {
            return (IBusinessEntityBase<IdType>)MemberwiseClone();
        }

        public virtual int CompareTo(object obj)
        {
            var other = obj as IBusinessEntityBase<IdType>;
            if (other == null)
                return 1;
            if (ID == null)
                return other.ID == null ? 0 : -1;
            return ID.CompareTo(other.ID);
        }

        public virtual void Dispose()
        {
        }
    }
}
