using System;
using System.Runtime.Serialization;

namespace BrimeRia.App.Base.BE
{
    /// <summary>
    /// Attribute Data Types. These are static/read-only data because they are hard wired into all 
    /// the data model queries that either needs them or the attributes built upon them 
    /// </summary>
    [DataContract]
    public enum DataTypes
    {
        /// <summary>
        /// None
        /// </summary>
        [EnumMember(Value = "0")]
        None = 0,
        /// <summary>
        /// Integer
        /// </summary>
        [EnumMember(Value = "1")]
        Integer = 1,
        /// <summary>
        /// Date
        /// </summary>
        [EnumMember(Value = "2")]
        Date = 2,
        /// <summary>
        /// Timestamp
        /// </summary>
        [EnumMember(Value = "3")]
        Timestamp = 3,
        /// <summary>
        /// URL 
        /// </summary>
        [EnumMember(Value = "5")]
        Url = 5,
        /// <summary>
        /// ObjectRef
        /// </summary>
        [EnumMember(Value = "6")]
        ObjectRef = 6,
        /// <summary>
        /// Master Object Reference
        /// </summary>
        [EnumMember(Value = "99")]
        MasterObjectRef = 99,
        /// <summary>
        /// Memo
        /// </summary>
        [EnumMember(Value = "7")]
        Memo = 7,
        /// <summary>
        /// Small Int
        /// </summary>
        [EnumMember(Value = "8")]
        Smallint = 8,
        /// <summary>
        /// Lookup
        /// </summary>
        [EnumMember(Value = "9")]
        Lookup = 9,
        /// <summary>
        /// Char
        /// </summary>
        [EnumMember(Value = "10")]
        Char = 10,
        /// <summary>
        /// Boolean
        /// </summary>
        [EnumMember(Value = "11")]
        Boolean = 11,
        /// <summary>
        /// Double
        /// </summary>
        [EnumMember(Value = "12")]
        Double = 12,
        /// <summary>
        /// Guid
        /// </summary>
        [EnumMember(Value = "13")]
        Guid = 13,
        /// <summary>
        /// Lifecycle
        /// </summary>
        [EnumMember(Value = "14")]
        Lifecycle = 14
    }
}
