/*
 * Immutable payloads for connection events: each class keeps the single value given to its
 * constructor in a get-only property, so every handler of one event sees the same value.
 */
using System;

// ReSharper disable once CheckNamespace
namespace Synovia.Core.Connectivity
{
    public class ConnectionStateChangedEventArgs : EventArgs
    {
        public ConnectionStateChangedEventArgs(ConnectionState connectionState)
        {
            ConnectionState = connectionState;
        }

        public ConnectionState ConnectionState { get; }
    }

    public class SerialNumberChangedEventArgs : EventArgs
    {
        public SerialNumberChangedEventArgs(string serialNumber)
        {
            SerialNumber = serialNumber;
        }

        public string SerialNumber { get; }
    }

    public class ConnectionAttemptChangedEventArgs : EventArgs
    {
        public ConnectionAttemptChangedEventArgs(int connectionAttempt)
        {
            ConnectionAttempt = connectionAttempt;
        }

        public int ConnectionAttempt { get; }
    }

    public class ConnectionFailedEventArgs : EventArgs
    {
        public ConnectionFailedEventArgs(string reason)
        {
            Reason = reason;
        }

        /// <summary>
        /// FirmwareUpdateOperations fills this with the requested connectivity version, or an empty
        /// string, not with an error text.
        /// </summary>
        public string Reason { get; }
    }
}
