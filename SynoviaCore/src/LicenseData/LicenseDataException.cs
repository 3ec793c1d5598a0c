/*
 * An exception type with no state of its own; each of its three constructors passes its arguments
 * unchanged to Exception.
 */
using System;

namespace Synovia.Core.LicenseData
{
    public class LicenseDataException : Exception
    {
        public LicenseDataException ()
        {
        }

        public LicenseDataException (string message) : base (message)
        {
        }

        public LicenseDataException (string message, Exception innerException) : base (message, innerException)
        {
        }
    }
}
