using System;

namespace BrimeRia.App.Base.BE
{
    /// <summary>
    /// The contract for IBusinessEntity
    /// </summary>
    /// <typeparam name="IdType">The type used for identifying the BusinessEntity (e.g: Type 'UInt64' for Id, Type 'String' for Code)</typeparam>
    public interface IBusinessEntityBase<IdType> : IIdentifiable<IdType>, IClonable<IBusinessEntityBase<IdType>>, IComparable, IDisposable
        where IdType : IComparable
    {
        /// <summary>
        /// System.Object already supplies this, so every implementer satisfies it; redeclaring it
        /// only makes it explicit in the contract.
        /// </summary>
        int GetHashCode();

        /// <summary>
        /// Inherited from System.Object like GetHashCode, so the declaration adds no requirement
        /// that implementers must write themselves.
        /// </summary>
        string ToString();
    }
}
