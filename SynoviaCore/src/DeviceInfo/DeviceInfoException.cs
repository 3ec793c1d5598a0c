/*
 * Declares an Exception subclass with no added state or behavior, only pass-through constructors.
 */
using System;

namespace Synovia.Core.DeviceInfo
{
    public class DeviceInfoException : Exception
    {
        public DeviceInfoException()
        {
        }

        public DeviceInfoException(string message) : base(message)
        {
        }

        /// <summary>
        /// Keeps the underlying exception available as InnerException for callers.
        /// </summary>
        public DeviceInfoException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
