using System;
using System.Runtime.Serialization;

namespace BrimeRia.Infra.ExceptionHandling.Entities
{
    /// <summary>
    /// Class exception for handling errors caused by application.
    /// (with 4 constructors)
    /// </summary>
    [Serializable()]
    public class BrimeRiaAppException : Exception
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public BrimeRiaAppException() { }

        /// <summary>
        /// BrimeRia application Exception which inherits the base exception
        /// </summary>
        /// <param name="message">Message to display when exception is thrown</param> 
        public BrimeRiaAppException(string message) 
            : base(message) { }

        /// <summary>
        /// Keeps the caught exception as InnerException, so its stack trace survives when it is
        /// wrapped here.
        /// </summary>
        public BrimeRiaAppException(string message, Exception exception) 
            : base(message, exception) { }

        /// <summary>
        /// Deserialization constructor. Serializable exceptions need it to be rebuilt, for example
        /// when crossing app domains.
        /// </summary>
        protected BrimeRiaAppException(SerializationInfo info, StreamingContext context): base(info, context)
        {
        }
    }
}
