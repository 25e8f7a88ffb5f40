using System;

namespace RenlaNia.Exceptions
{
    /// <summary>
    /// Thrown for a card number or card range file that can't be used
    /// </summary>
    public class CardInfoException : Exception
    {
        /// <summary>
        /// Creates the exception with a message
        /// </summary>
        /// <param name="message">What went wrong</param>
        public CardInfoException(string message) : base(message)
        {
        }

        /// <summary>
        /// Creates the exception with a message and the exception that caused it
        /// </summary>
        /// <param name="message">What went wrong</param>
        /// <param name="inner">The cause</param>
        public CardInfoException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
