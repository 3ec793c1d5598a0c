using System;

namespace Synovia.Core.Http
{
    /// <summary>
    /// An HTTP call failed: no connection, a timeout, or a refused status where success was required.
    /// </summary>
    public class HttpException : Exception
    {
        public HttpException(string message) : base(message)
        {
        }

        public HttpException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
