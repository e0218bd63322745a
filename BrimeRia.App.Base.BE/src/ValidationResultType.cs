using System;
using System.Runtime.Serialization;

namespace BrimeRia.App.Base.BE
{
    /// <summary>
    /// Enum to describe the validation result type
    /// </summary>
    [Serializable]
    [DataContract(Name = @"RT")]
    public enum ValidationResultType
    {
        /// <summary>
        /// Info message
        /// </summary>
        [EnumMember(Value = "I")]
        Info = 0,

        /// <summary>
        /// Warning message
        /// </summary>
        [EnumMember(Value = "W")]
        Warning = 1,

        /// <summary>
        /// Error message
        /// </summary>
        [EnumMember(Value = "E")]
        Error = 2
    }
}
