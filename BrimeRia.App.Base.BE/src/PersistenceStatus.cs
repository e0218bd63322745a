using System;
using System.Runtime.Serialization;

namespace BrimeRia.App.Base.BE
{
    /// <summary>
    /// Used to indicate the state the object within it's life cycle (i.e: New, Modified, Deleted)
    /// </summary>
    /// <remarks>
    /// Values must be powers of 2 so that the client can determine compound status [Modified | New | Deleted]
    /// </remarks>
    [Serializable]
    [DataContract(Name = @"PS", IsReference = false, Namespace = "")]
    public enum PersistenceStatus
    {
        /// <summary>
        /// Object has been retrieved/fetched from a data source
        /// </summary>
        [EnumMember(Value = "R")]
        Retrieved = 0,

        /// <summary>
        /// Object is new
        /// </summary>
        [EnumMember(Value = "N")]
        New = 1,

        /// <summary>
        /// Object has been modified
        /// </summary>
        [EnumMember(Value = "M")]
        Modified = 2,

        /// <summary>
        /// Object has been deleted
        /// </summary>
        [EnumMember(Value = "D")]
        Deleted = 4,
    }
}
