/*
 * Wraps a FaultNtt object in an exception, taking the message from the fault's Message and keeping
 * the whole object in Fault for handlers.
 */
using System;
using BrimeRia.Infra.ExceptionHandling.Entities;
using System.Runtime.Serialization;

namespace BrimeRia.Infra.ExceptionHandling.Entities
{
[Serializable()]
    public class FaultNttException : Exception
    {
        #region Properties
        public FaultNtt Fault { get; set; }
        #endregion
        #region Constructor
        /// <summary>
        /// Detail must not be null, because its Message is read in the base call before the body
        /// runs.
        /// </summary>
        public FaultNttException(FaultNtt Detail)
            : base(Detail.Message)
        {
            this.Fault = Detail;
        }

        /// <summary>
        /// Fault is not read here, so it stays null after deserialization.
        /// </summary>
        protected FaultNttException(SerializationInfo info, StreamingContext context): base (info,context)
        {
        }
        #endregion 
    }
}
