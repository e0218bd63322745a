using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace BrimeRia.Infra.ExceptionHandling.Entities
{
    /// <summary>
    /// Code numbers for custom service error
    /// Range for the custom error code is 100000 to 999999
    /// Never use value zero because it indicate non error result
    /// </summary>
    [DataContract]
    public enum EnumFaultCode
    {
        /// <summary>
        /// Zero means a result with no error and is never used as a fault code.
        /// </summary>
        [EnumMember]
        [Description("None")]
        None = 0,
        /// <summary>
        /// Custom codes stay within 100000 to 999999, so every new value must be six digits long.
        /// </summary>
        [EnumMember]
        [Description("Global Error?")]
        WCFConnectionError = 100001,
        [EnumMember]
        [Description("The requested object not found")]
        NotFound = 100002,
        [EnumMember]
        [Description("The requested object return null")]
        NullObject = 100003
    }
}
