using System;

namespace BrimeRia.App.Base.BE
{
    /// <summary>
    /// Any Business Entity that can be uniquely identified through an Identifier
    /// </summary>
    public interface IIdentifiable<IdType>
    {
        /// <summary>
        /// Identifier (unique within a BE Type). Allowed Partial Get
        /// </summary>
        IdType ID { get; set; }
    }
}
