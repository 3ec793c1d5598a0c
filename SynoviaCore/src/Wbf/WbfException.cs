using System;

namespace Synovia.Core.Wbf
{
    /// <summary>
    /// A WBF stream could not be read; the inner exception tells why.
    /// </summary>
    public class WbfException : Exception
    {
        public WbfException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
