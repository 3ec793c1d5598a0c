using System;
using System.Threading.Tasks;
using Synovia.Core.USB;
using Synovia.Core.WifiDirect;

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

        public string Reason { get; }
    }

    /// <summary>
    /// Lifecycle of the current connection. Disconnecting is set only briefly during release.
    /// </summary>
    public enum ConnectionState
    {
        NotConnected,
        Connecting,
        Connected,
        Disconnecting
    }

    /// <summary>
    /// NotConnected comes last, so default(ConnectionType) is WifiDirect. This is why the field
    /// needs explicit setting.
    /// </summary>
    public enum ConnectionType
    {
        WifiDirect,
        Usb,
        NotConnected
    }

    /// <summary>
    /// Connection control shared by the UI. Events report attempts, failures, loss and changes to
    /// the shown serial number.
    /// </summary>
    public interface IConnectivity
    {
        event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;
        event EventHandler<ConnectionStateChangedEventArgs> UsbStateChanged;
        ConnectionState ConnectionState { get; }
        ConnectionType ConnectionType { get; }
        UsbState UsbState { get; }

        IConnectibleDevice ConnectedDevice { get; set; }
        string SerialNumber { get; }
        Task<bool> EstablishConnectionAsync(IConnectibleDevice device);
        Task<bool> EstablishUsbConnection();
        void ReleaseConnection();
        Task<bool> ReconnectAsync(string version = null);

        event EventHandler<ConnectionAttemptChangedEventArgs> ConnectionAttemptChanged;
        event EventHandler<SerialNumberChangedEventArgs> SerialNumberChanged;
        event EventHandler<EventArgs> ConnectionRequested;
        event EventHandler<ConnectionFailedEventArgs> ConnectionFailed;
        event EventHandler<ConnectionFailedEventArgs> ConnectionReconnectFailed;

        event EventHandler<EventArgs> ConnectionLost;
    }
}
