using System;
using SyviTra.Common;

namespace SyviTra
{
    /// <summary>
    /// The exception that is thrown when an invalid token is returned from the server  during a activation request.
    /// </summary>
    [Serializable]
    public class InvalidTokenException : Exception
    {
        /// <summary>
        /// Initializes an instance of <see cref="InvalidTokenException"/>.
        /// </summary>
        public InvalidTokenException()
        {
        }
        
        /// <summary>
        /// Initializes an instance of <see cref="InvalidTokenException"/>.
        /// </summary>
        /// <param name="message">The exception message string.</param>
        public InvalidTokenException(string message)
            : base(message)
        {
        }
        
        /// <summary>
        /// Initializes an instance of <see cref="InvalidTokenException"/>.
        /// </summary>
        /// <param name="message">The exception message string.</param>
        /// <param name="innerException">The inner exception that occurred.</param>
        public InvalidTokenException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
        
        /// <summary>
        /// Initializes an instance of <see cref="InvalidTokenException"/>.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected InvalidTokenException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
