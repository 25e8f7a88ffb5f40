using System;

namespace RenlaNia.Exceptions
{
    /// <summary>
    /// Thrown for a request to RenlaNia MTPS that does not finish within the configured timeout
    /// </summary>
    public class TimeoutException : Exception
    {
        /// <summary>
        /// Creates the exception with a message
        /// </summary>
        /// <param name="message">What went wrong</param>
        public TimeoutException(string message) : base(message)
        {
        }
    }
}
