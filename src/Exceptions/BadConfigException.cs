using System;

namespace RenlaNia.Exceptions
{
    /// <summary>
    /// Thrown for a configuration that is missing or can't be read
    /// </summary>
    public class BadConfigException : Exception
    {
        /// <summary>
        /// Creates the exception with a message
        /// </summary>
        /// <param name="message">What went wrong</param>
        public BadConfigException(string message) : base(message)
        {
        }

        /// <summary>
        /// Creates the exception with a message and the exception that caused it
        /// </summary>
        /// <param name="message">What went wrong</param>
        /// <param name="inner">The cause</param>
        public BadConfigException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
