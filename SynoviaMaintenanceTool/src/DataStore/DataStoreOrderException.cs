/*
 * Declares an Exception subclass with no members of its own, whose constructors pass their
 * arguments unchanged to the base class.
 */
namespace Synovia.MaintenanceTool.DataStore
{
    using System;

    public class DataStoreOrderException : Exception
    {
        public DataStoreOrderException()
        {
        }

        public DataStoreOrderException(string message) : base(message)
        {
        }

        /// <summary>
        /// Keeps the wrapped cause reachable through InnerException.
        /// </summary>
        public DataStoreOrderException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
