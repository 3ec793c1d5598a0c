/*
 * Plain Exception subclass: no fields, and its constructors forward message and inner exception to
 * the base.
 */
using System;

namespace Synovia.Core.ErrorLog
{
    public class ErrorLogException : Exception
    {
        public ErrorLogException()
        {
        }

        public ErrorLogException(string message) : base(message)
        {
        }

        public ErrorLogException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
