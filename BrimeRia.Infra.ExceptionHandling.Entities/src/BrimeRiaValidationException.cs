/*
 * Declares an exception type deriving straight from Exception, with four constructors that forward
 * their arguments to the matching base constructors and add nothing else.
 */
using System;
using System.Runtime.Serialization;

namespace BrimeRia.Infra.ExceptionHandling.Entities
{
    [Serializable()]
    public class BrimeRiaValidationException : Exception
    {
        public BrimeRiaValidationException()
            : base() { }

        public BrimeRiaValidationException(string message)
            : base(message) { }

        /// <summary>
        /// The second argument becomes InnerException, so a lower-level failure can be wrapped
        /// without losing it.
        /// </summary>
        public BrimeRiaValidationException(string message, Exception exception)
            : base(message, exception) { }

        protected BrimeRiaValidationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
