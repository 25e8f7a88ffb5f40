namespace RenlaNia.Exceptions
{
    /// <summary>
    /// Thrown for a card whose BIN lies in no range of the card range file
    /// </summary>
    public class BinNumberNotInRangeException : CardInfoException
    {
        /// <summary>
        /// Creates the exception with a message
        /// </summary>
        /// <param name="message">What went wrong</param>
        public BinNumberNotInRangeException(string message) : base(message)
        {
        }
    }
}
