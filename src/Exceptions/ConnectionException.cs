using System;

namespace RenlaNia.Exceptions
{
    /// <summary>
    /// Thrown for a request to RenlaNia MTPS that fails to connect, send or read the response
    /// </summary>
    public class ConnectionException : Exception
    {
        /// <summary>
        /// Creates the exception with a message
        /// </summary>
        /// <param name="message">What went wrong</param>
        public ConnectionException(string message) : base(message)
        {
        }
    }
}
