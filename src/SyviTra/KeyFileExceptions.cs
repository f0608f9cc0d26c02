using System;

namespace SyviTra
{
    /// <summary>
    /// The exception that is thrown when the activation web service returns a response that cannot be read.
    /// </summary>
    [Serializable]
    public class ImproperResponseException : Exception
    {
        /// <summary>
        /// Initializes an instance of <see cref="ImproperResponseException"/>.
        /// </summary>
        /// <param name="message">The exception message string.</param>
        public ImproperResponseException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// The exception that is thrown when a key file cannot be used (unreadable or expired).
    /// </summary>
    [Serializable]
    public class InappropriateKeyFileException : Exception
    {
        /// <summary>
        /// Initializes an instance of <see cref="InappropriateKeyFileException"/>.
        /// </summary>
        /// <param name="message">The exception message string.</param>
        public InappropriateKeyFileException(string message)
            : base(message)
        {
        }
    }
}
