using System;

namespace Synovia.Core.ResponseParser
{
    /// <summary>
    /// A reply of the machine could not be read.
    /// </summary>
    public class ResponseParserException : Exception
    {
        public ResponseParserException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
