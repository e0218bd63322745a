/*
 * Levels of exception detail that FaultNtt's exception constructor copies into a fault, from
 * little more than message and type up to source and stack trace.
 */
using BrimeRia.App.Base.BE;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace BrimeRia.Infra.ExceptionHandling.Entities
{
    [DataContract]
    public enum EnumSLWCFExceptionMode
    {
        [EnumMember]
        [Description("Only Code")]
        None = 0,
        [EnumMember]
        [Description("Info")]
        Info,
        [EnumMember]
        [Description("Debug")]
        Debug,
        [EnumMember]
        [Description("Deep in Debug")]
        DeepInDebug,
        /// <summary>
        /// The FaultNtt constructor handles this mode like None.
        /// </summary>
        [EnumMember]
        [Description("Deep out Debug")]
        DeepOutDebug
    }
}
