using System;

namespace IniParser.Exceptions
{
    /// Public class for parsing exceptions, defined for parsing errors.
    public class ParsingException : Exception
    {
        /// <summary>
        /// Every message is prefixed with "Parsing Error: "; the second overload also keeps the
        /// cause.
        /// </summary>
        public ParsingException(string msg)
            : base("Parsing Error: " + msg)
        {
        }

        public ParsingException(string msg, Exception innerException)
            : base("Parsing Error: " + msg, innerException)
        {
        }
    }
}
