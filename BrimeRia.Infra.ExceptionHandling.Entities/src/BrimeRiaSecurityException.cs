/*
 * Declares an exception type that derives directly from Exception and offers the usual four
 * constructors, each passing its arguments unchanged to the base class.
 */
using System;
using System.Runtime.Serialization;

namespace BrimeRia.Infra.ExceptionHandling.Entities
{
    [Serializable()]
    public class BrimeRiaSecurityException : Exception
    {
        public BrimeRiaSecurityException() : base() { }

        public BrimeRiaSecurityException(string message) : base(message) { }

        public BrimeRiaSecurityException(string message, Exception exception)
            : base(message, exception) { }

        /// <summary>
        /// Deserialization restores only base Exception state, since this class adds no fields.
        /// </summary>
        protected BrimeRiaSecurityException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
