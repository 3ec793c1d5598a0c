/*
 * Keeps the one connection between this app and an accessory, over either WiFi Direct or USB, and
 * publishes its state through properties and events. WiFi Direct connections go through
 * EstablishWifiDirectConnectionAsync, which retries and, on success, sets HostAddress from the
 * received ICT host info. USB connections are driven by UsbStateChanged events from usbOperations.
 * The ConnectionState, UsbState and ConnectionType setters act only on real changes, and the first
 * two raise events, so the order in which methods assign them decides what handlers see.
 * SerialNumber is derived from type, state and device and is re-announced whenever those change.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Common.Logging;
using Synovia.Core.Localization;
using Synovia.Core.USB;
using Synovia.Core.WifiDirect;
using static Synovia.Core.USB.UsbState;

namespace Synovia.Core.Connectivity
{
    public class Connectivity : IConnectivity, IHostAddress, IConnectionState
    {
        private const string PinCode = "12345678";
        private const int UsbDelayMs = 3000;
        private readonly ITranslationProvider translationProvider;
        private const int ConnectionAttemptCount = 3;
        private readonly IWifiDirectConnection wifiDirectConnection;
        private readonly IWifiDirectDeviceScanner deviceScanner;
        private readonly IIctHostInfoReceiver ictHostInfoReceiver;
        private readonly IUsbOperations usbOperations;
        /// <summary>
        /// Backing fields; code in this class reads connectionState directly but writes through the
        /// properties so that the change events fire.
        /// </summary>
        private ConnectionState connectionState;
        private UsbState usbState;
        private ConnectionType connectionType;
        private IConnectibleDevice connectedDevice;
        private static readonly ILog Log = LogManager.GetLogger<Connectivity>();
        /// <summary>
        /// Filled only by a successful USB handshake and returned by SerialNumber while the
        /// connection type is Usb.
        /// </summary>
        private string usbSerialNumber = string.Empty;

        public Connectivity(IWifiDirectConnection wifiDirectConnection,
                            IWifiDirectDeviceScanner deviceScanner,
                            IIctHostInfoReceiver ictHostInfoReceiver,
                            IUsbOperations usbOperations, ITranslationProvider translationProvider)
        {
            this.wifiDirectConnection = wifiDirectConnection;
            this.deviceScanner = deviceScanner;
            this.ictHostInfoReceiver = ictHostInfoReceiver;
            this.usbOperations = usbOperations;
            this.translationProvider = translationProvider;
            // Lets the ICT host info receiver react whenever this class raises ConnectionLost.
            ConnectionLost += this.ictHostInfoReceiver.IctHostInfoReceiverOnConnectionLost;
            wifiDirectConnection.ConnectionStateChanged += WifiDirectConnectionOnConnectionStateChanged;
            usbOperations.UsbStateChanged += OnUsbStateChanged;
            usbState = UsbState.Disconnected;
        }

        /// <summary>
        /// Reacts only when WiFi Direct reports NotConnected while this object still holds
        /// Connected; other transitions are ignored here.
        /// </summary>
        private void WifiDirectConnectionOnConnectionStateChanged(object sender, EventArgs args)
        {
            // wifi connection was lost
            if (connectionState == ConnectionState.Connected && wifiDirectConnection.ConnectionState == WifiDirectConnectionState.NotConnected)
            {
                ConnectionState = ConnectionState.NotConnected;
                ConnectionLost?.Invoke(this, EventArgs.Empty);
            }
        }

        public string HostAddress { get; private set; }

        public bool IsConnected()
        {
            return ConnectionState == ConnectionState.Connected;
        }

        /// <summary>
        /// Reconnects to the device last connected over WiFi Direct, so ConnectedDevice must
        /// already be set. The device is first looked up by name in the current WiFi Direct device
        /// list, so changed attributes are picked up. The attempts then run without attempt or
        /// failure events. ConnectionReconnectFailed is raised only on failure and only when a
        /// version is passed.
        /// </summary>
        public async Task<bool> ReconnectAsync(string version = null)
        {
            // update with new connection info
            var newDevice = wifiDirectConnection.Devices.FirstOrDefault(a => a.Name == ConnectedDevice.Name);
            if (newDevice != null)
            {
                ConnectedDevice = newDevice;
            }

            // Forcing NotConnected first means a later Connected raises ConnectionStateChanged
            // even if the state was Connected before the call.
            ConnectionState = ConnectionState.NotConnected;
            var success = await EstablishWifiDirectConnectionAsync(ConnectedDevice, false).ConfigureAwait(false);
            ConnectionState = success ? ConnectionState.Connected : ConnectionState.NotConnected;
            ConnectionType = success ? ConnectionType.WifiDirect : ConnectionType.NotConnected;
            if (!success && !string.IsNullOrEmpty(version))
            {
                ConnectionReconnectFailed?.Invoke(this, new ConnectionFailedEventArgs(version));
            }

            return success;
        }

        /// <summary>
        /// Handlers of UsbStateChanged receive the current connection state in their arguments, not
        /// the USB state.
        /// </summary>
        public UsbState UsbState
        {
            get => usbState;
            private set
            {
                if (usbState != value)
                {
                    Log.Debug($"USB Connection state changed to {value}");
                    usbState = value;
                    UsbStateChanged?.Invoke(this, new ConnectionStateChangedEventArgs(connectionState));
                }
            }
        }
        public ConnectionType ConnectionType
        {
            get => connectionType;
            private set
            {
                if (connectionType != value)
                {
                    Log.Debug($"Connection type changed to {value}");
                    connectionType = value;
                }
            }
        }

        /// <summary>
        /// SerialNumberChanged fires with every state change because SerialNumber shows a wait text
        /// while Connecting.
        /// </summary>
        public ConnectionState ConnectionState
        {
            get => connectionState;
            private set
            {
                if (connectionState != value)
                {
                    Log.Debug($"Connection state changed to {value}");
                    connectionState = value;
                    ConnectionStateChanged?.Invoke(this, new ConnectionStateChangedEventArgs(connectionState));
                    SerialNumberChanged?.Invoke(this, new SerialNumberChangedEventArgs(SerialNumber));
                }
            }
        }

        public event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;
        public event EventHandler<ConnectionStateChangedEventArgs> UsbStateChanged;

        /// <summary>
        /// A change re-announces SerialNumber, which falls back to the device name when the
        /// connection is not USB.
        /// </summary>
        public IConnectibleDevice ConnectedDevice
        {
            get => connectedDevice;
            set
            {
                if (connectedDevice != value)
                {
                    connectedDevice = value;
                    SerialNumberChanged?.Invoke(this, new SerialNumberChangedEventArgs(SerialNumber));
                }
            }
        }

        /// <summary>
        /// Runs on every USB state change: if the accessory is present the USB handshake starts,
        /// otherwise the connection is released after the same 3-second delay.
        /// </summary>
        private async void OnUsbStateChanged(object sender, EventArgs e)
        {
            if (usbOperations.IsSynoviaAccessoryConnected())
            {
                await EstablishUsbConnection();
            }
            else
            {
                await Task.Delay(UsbDelayMs);
                ReleaseUsbConnection();
            }
        }

        private void ReleaseUsbConnection()
        {
            // Only a USB connection ends here; a WiFi Direct one stays up. The USB state changes
            // last, so its event carries the new connection state.
            if (ConnectionType == ConnectionType.Usb)
            {
                ConnectionState = ConnectionState.NotConnected;
                ConnectionType = ConnectionType.NotConnected;
            }
            UsbState = UsbState.Disconnected;
            usbOperations.CloseAccessory();

            Log.Debug("Closed USB connection successfully.");

            // Re-announced because SerialNumber stops returning the USB serial once the type is no
            // longer Usb.
            SerialNumberChanged?.Invoke(this, new SerialNumberChangedEventArgs(SerialNumber));
        }

        /// <summary>
        /// Returns false at once while any attempt, USB or WiFi Direct, holds the Connecting state.
        /// Otherwise it waits, checks the accessory again, opens it, then reads the board's device
        /// list and the serial number. Any missing piece throws into the catch, which resets both
        /// states and closes the accessory.
        /// </summary>
        public async Task<bool> EstablishUsbConnection()
        {
            if (ConnectionState == ConnectionState.Connecting)
            {
                return false;
            }

            Log.Debug("Establishing USB Connection");
            ConnectionState = ConnectionState.Connecting;

            // A bit odd magic, wait a while if ICT is starting HID service
            await Task.Delay(UsbDelayMs);

            // The accessory may be gone after the delay; then only ConnectionState goes back to
            // NotConnected and UsbState is left as it was.
            if (usbOperations.IsSynoviaAccessoryConnected())
            {
                UsbState = UsbState.Connecting;

                try
                {
                    if (!usbOperations.OpenAccessory())
                    {
                        throw new Exception("Synovia accessory not available.");
                    }

                    await usbOperations.GetDevicesOnBoard();

                    if (usbOperations.DeviceList.Count == 0)
                    {
                        throw new Exception("DeviceList is empty.");
                    }

                    usbSerialNumber = await usbOperations.GetSerialNumber();

                    if (string.IsNullOrEmpty(usbSerialNumber))
                    {
                        throw new Exception("usbSerialNumber null or empty.");
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Error while establishing connection", ex);
                    ConnectionState = ConnectionState.NotConnected;
                    UsbState = UsbState.Disconnected;
                    usbOperations.CloseAccessory();
                    return false;
                }

                // Type is set before state, so the SerialNumberChanged raised by the
                // ConnectionState setter already returns the USB serial number.
                ConnectionType = ConnectionType.Usb;
                ConnectionState = ConnectionState.Connected;
                UsbState = UsbState.Connected;
                
                Log.Debug("Success!");
                return true;                
            }
            ConnectionState = ConnectionState.NotConnected;
            Log.Debug("Failure");
            return false;
        }

        /// <summary>
        /// Connects to a chosen device over WiFi Direct with attempt and failure events enabled.
        /// Setting ConnectedDevice and then Connecting makes SerialNumber show the wait text during
        /// the attempts. On failure the device scanner is stopped and started again before the
        /// state returns to NotConnected.
        /// </summary>
        public async Task<bool> EstablishConnectionAsync(IConnectibleDevice device)
        {
            ConnectedDevice = device;
            ConnectionRequested?.Invoke(this, EventArgs.Empty);

            ConnectionState = ConnectionState.Connecting;
            var connectionEstablished = await EstablishWifiDirectConnectionAsync(device, true).ConfigureAwait(false);
            if (!connectionEstablished)
            {
                /* restart timeout */
                deviceScanner.StopScanner();
                deviceScanner.StartScanner();
            }
            ConnectionState = connectionEstablished ? ConnectionState.Connected : ConnectionState.NotConnected;
            ConnectionType = connectionEstablished ? ConnectionType.WifiDirect : ConnectionType.NotConnected;
            return connectionEstablished;
        }

        /// <summary>
        /// Ends only the WiFi Direct link. It passes through Disconnecting so handlers see both
        /// transitions, and it leaves UsbState and HostAddress untouched.
        /// </summary>
        public void ReleaseConnection()
        {
            ConnectionState = ConnectionState.Disconnecting;
            ReleaseWifiDirectConnection();
            ConnectionState = ConnectionState.NotConnected;
            ConnectionType = ConnectionType.NotConnected;
        }

        /// <summary>
        /// Makes up to three attempts; each starts the host info listener, connects and waits for
        /// host info, and success needs both the link and non-null host info. Before the third
        /// attempt WiFi is reset and the device is rescanned for up to 20 seconds; a failed rescan
        /// ends the loop after only two attempts. Example: attempts 1 and 2 fail, the rescan
        /// succeeds, attempt 3 receives host info and the method returns true.
        /// </summary>
        private async Task<bool> EstablishWifiDirectConnectionAsync(IConnectibleDevice device, bool displayDialogs)
        {
            var success = false;

            Log.Debug("Establishing Wifi connection");

            var connectionAttempt = 1;

            while (connectionAttempt <= ConnectionAttemptCount)
            {
                if (displayDialogs)
                {
                    ConnectionAttemptChanged?.Invoke(this, new ConnectionAttemptChangedEventArgs(connectionAttempt));
                }

                if (connectionAttempt == ConnectionAttemptCount)
                {
                    /* do full scan to get updated attributes (e.g. device address) of the accessory */
                    Log.Debug("Reset Wifi connection before last attempt");

                    wifiDirectConnection.DisconnectWifi();

                    if (!await deviceScanner.RescanDeviceAsync(device.Address, TimeSpan.FromSeconds(20))
                        .ConfigureAwait(false))
                    {
                        Log.Debug("Failed to scan device, skip last attempt");
                        break;
                    }
                }

                ictHostInfoReceiver.StartListening();
                Log.Debug($"Trying to establish WifiDirect connection: attempt number {connectionAttempt}.");

                if (await wifiDirectConnection.ConnectAsync(device, PinCode).ConfigureAwait(false))
                {
                    // Set as soon as the link is up, before host info arrives; the callers assign
                    // the final type after this method returns.
                    ConnectionType = ConnectionType.WifiDirect;

                    Log.Debug("Receiving ICT host info");
                    var hostInfo = await ictHostInfoReceiver.ReceiveHostInfoAsync(device.Version).ConfigureAwait(false);
                    if (hostInfo != null)
                    {
                        Log.Debug("Host info received");
                        HostAddress = "http://" + hostInfo.IpAddress;
                        success = true;
                        break;
                    }
                    // The link is not disconnected in this branch; only the listener is closed
                    // below before the next attempt.
                    Log.Debug("Wifi direct connection to " + device.Name + " failed when receiving host info.");
                }
                else
                {
                    Log.Debug("Connection attempt failed.");
                    wifiDirectConnection.Disconnect();
                }

                // try again with the same parameters...
                ictHostInfoReceiver.CloseConnection();
                connectionAttempt++;
            }

            if (!success)
            {
                if (displayDialogs)
                {
                    ConnectionFailed?.Invoke(this, new ConnectionFailedEventArgs(string.Empty));
                }

                Log.Debug("All the connection attempts have been used.");
            }

            return success;
        }

        private void ReleaseWifiDirectConnection()
        {
            wifiDirectConnection.Disconnect();
        }


        /// <summary>
        /// A Usb type always returns the USB serial. While Connecting it returns the translated
        /// wait text in upper case, or the fixed text when the provider or translation is null.
        /// Otherwise it returns the device name, or an empty string with no device.
        /// </summary>
        public string SerialNumber
        {
            get
            {
                if (ConnectionType == ConnectionType.Usb)
                    return usbSerialNumber;
                if (connectionState == ConnectionState.Connecting)
                    return translationProvider?.Translate("PleaseWait")?.ToUpper() ?? "PLEASE WAIT...";
                return ConnectedDevice == null ? string.Empty : ConnectedDevice.Name;
            }
        }

        /// <summary>
        /// ConnectionAttemptChanged and ConnectionFailed are raised only for attempts made with
        /// dialogs enabled, that is from EstablishConnectionAsync.
        /// </summary>
        public event EventHandler<ConnectionAttemptChangedEventArgs> ConnectionAttemptChanged;
        public event EventHandler<SerialNumberChangedEventArgs> SerialNumberChanged;
        public event EventHandler<EventArgs> ConnectionRequested;
        public event EventHandler<ConnectionFailedEventArgs> ConnectionFailed;
        public event EventHandler<ConnectionFailedEventArgs> ConnectionReconnectFailed;
        public event EventHandler<EventArgs> ConnectionLost;
    }
}
