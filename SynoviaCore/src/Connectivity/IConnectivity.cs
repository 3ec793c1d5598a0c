using Synovia.Core.USB;
using System;
using System.Threading.Tasks;

namespace Synovia.Core.Connectivity
{
    /// <summary>
    ///     This is a generic interface for connectivity modules.
    ///     
    ///     The module must send events as appropriate if e.g.
    ///     connection parameters (establish, break) changes.
    ///     
    ///     The module must be platform independed and must
    ///     be unit tested.
    ///     
    /// </summary>
    public interface IConnectivity
    {
        /// <summary>
        ///     Reinitiate connection using the previous connection parameters,
        ///     if the connection has been lost and re-establishing is possible.
        ///     Returns true if reconnecting succeeded.
        ///     
        ///     The base URL may differ from the one used in the initial connection
        ///     establishing. The developer must be able use a specific base URL
        ///     defined through constants.
        /// </summary>
        Task<bool> ReconnectAsync(string version = null);

        /// <summary>
        ///     Establish a bluetooth connection using the given connectible device.
        ///     
        ///     The base URL is module specific and should not be given as a parameter.
        ///     The developer must be able use a specific base URL
        ///     defined through constants.
        ///     
        ///     Returns true if connection establishing succeeded.
        /// </summary>
        Task<bool> EstablishConnectionAsync(IConnectibleDevice device);

        /// <summary>
        /// Establish a USB connection with an Intelligent Compact HD welding machine
        /// </summary>
        Task<bool> EstablishUsbConnection();

        /// <summary>
        ///     Release and disable the connection.
        ///     
        ///     Platform specific cleanup goes here.
        ///     
        ///     All the modules providing the connectivity must release the connection
        ///     and process must not use it once this is called.
        /// </summary>
        void ReleaseConnection();

        /// <summary>
        /// Get the current connection state
        /// </summary>
        ConnectionState ConnectionState { get; }

        /// <summary>
        /// Get the connection type
        /// </summary>
        ConnectionType ConnectionType { get; }

        /// <summary>
        /// Get the USB device state
        /// </summary>
        UsbState UsbState { get; }

        /// <summary>
        ///     Get the currently connected IoT device, or null if no device is connected.
        /// </summary>
        IConnectibleDevice ConnectedDevice { get; set; }

        /// <summary>
        ///     Returns the serial number of the machine's wireless chip. Returns null if serial number is not available.
        /// </summary>
        string SerialNumber { get; }

        /// <summary>
        /// USB state changed
        /// </summary>
        event EventHandler<ConnectionStateChangedEventArgs> UsbStateChanged;

        /// <summary>
        ///     The ConnectionState changed.
        /// </summary>
        event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;

        /// <summary>
        ///     The machine's serial number changed.
        /// </summary>
        event EventHandler<SerialNumberChangedEventArgs> SerialNumberChanged;

        /// <summary>
        ///     A connection to a device has been requested, but it has not been established.
        /// </summary>
        event EventHandler<EventArgs> ConnectionRequested;

        /// <summary>
        ///     A requested connection to a device could not be established due to an error.
        /// </summary>
        event EventHandler<ConnectionFailedEventArgs> ConnectionFailed;

        /// <summary>
        ///     The connection to the device was lost.
        /// </summary>
        event EventHandler<EventArgs> ConnectionLost;

        /// <summary>
        /// Initiated connection attempt state changed
        /// </summary>
        event EventHandler<ConnectionAttemptChangedEventArgs> ConnectionAttemptChanged;
                    
        /// <summary>
        /// Reconnecting failed
        /// </summary>
        event EventHandler<ConnectionFailedEventArgs> ConnectionReconnectFailed;
    }
}
