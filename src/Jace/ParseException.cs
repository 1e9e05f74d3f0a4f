using System;

namespace Jace
{
    /// <summary>
    /// Thrown when a formula text cannot be read.
    /// </summary>
    public class ParseException : Exception
    {
        public ParseException(string message) : base(message) { }
    }
}
