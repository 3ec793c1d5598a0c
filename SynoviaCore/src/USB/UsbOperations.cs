using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Hardware.Usb;
using Android.OS;
using Common.Logging;
using Java.IO;
using Synovia.Core.DeviceInfo;
using Synovia.Core.FirmwareUpdate.Cecilia;
using Synovia.Core.Wbf;

namespace Synovia.Core.USB
{
    /// <summary>
    /// Drives a half-duplex exchange with the accessory: one worker writes a queued message, then
    /// waits until the reader has parsed a reply before writing the next.
    /// </summary>
    public class UsbOperations : IUsbOperations
    {
        private static readonly ILog Log = LogManager.GetLogger<UsbOperations>();

        public event EventHandler<EventArgs> UsbStateChanged;

        private readonly UsbManager manager;
        private UsbAccessory accessory;
        private ParcelFileDescriptor parcelFileDescriptor;

        private readonly IUsbMessaging usbMessaging;

        /// <summary>
        /// Both collections are replaced on every OpenAccessory, and they are also used as their
        /// own lock objects.
        /// </summary>
        private List<CeciliaMessage> receivedMessages;
        private Queue<byte[]> writableMessages;


        private readonly object ioLock = new object();

        /// <summary>
        /// readEnabled is the turn flag: set by the writer after a send, cleared by the reader
        /// after a reply is parsed.
        /// </summary>
        private CancellationTokenSource ioCts;
        private bool readEnabled;

        private long messagesWritten;
        private long messagesRead;

        public List<IDeviceInfo> DeviceList { get; set; }
        public ushort ReceiverId { get; set; }

        /// <summary>
        /// Counts live worker threads (changed with Interlocked by both workers); open and close
        /// spin on it so old workers finish before new state is created or close returns.
        /// </summary>
        private int runningThreads;
        private const int IoErrorDelay = 100;
        /// <summary>
        /// Whitelist of Receiver IDs that support communication over USB.
        /// </summary>
        private static readonly ReadOnlyCollection<ushort> ReceiverIdWhitelist = new List<ushort>
        {
            (ushort) DeviceId.HemiRf,
            (ushort) DeviceId.HemiUsbTwoMc,
            (ushort) DeviceId.HemiBt,
            (ushort) DeviceId.HemiCurrent,
        }.AsReadOnly();

        public UsbOperations(IAccessoryBroadcastReceiver accessoryBroadcastReceiver)
        {
            // HemiRf is the default until GetDevicesOnBoard finds a whitelisted receiver.
            ReceiverId = (ushort)DeviceId.HemiRf;
            usbMessaging = new UsbMessaging(this);

            manager = (UsbManager) Application.Context.GetSystemService(Android.Content.Context.UsbService);

            accessoryBroadcastReceiver.AccessoryDisconnectedEvent += AccessoryBroadcastReceiverOnAccessoryDisconnectedEvent;

            DeviceList = new List<IDeviceInfo>();
        }

        private void AccessoryBroadcastReceiverOnAccessoryDisconnectedEvent(object sender, EventArgs e)
        {
            Log.Debug("Received USB disconnected event");

            InvokeUsbStateChanged();
        }

        /// <summary>
        /// Scans for accessories, sets validity in USBOperations
        /// </summary>
        private void ScanForAccessories()
        {
            // Set accessory to null in case later checks fail
            accessory = null;

            // Stops at the first valid accessory; later ones in the list are ignored.
            var accessoryList = manager?.GetAccessoryList();

            if (accessoryList != null)
            {
                if (accessoryList.Length == 0)
                {
                    Log.Debug("UsbManager returned 0 devices");
                }

                foreach (var acc in accessoryList)
                {
                    Log.Debug("Checking if accessory '" + acc?.Model + "' is valid");
                    if (AccessoryIsValid(acc))
                    {
                        accessory = acc;
                        return;
                    }
                }
            }

            Log.Debug("No accessory found");
        }

        public static bool AccessoryIsValid(UsbAccessory accessory)
        {
            if (accessory == null)
            {
                return false;
            }

            // && binds tighter than ||, so this accepts either complete Version/Manufacturer/Model
            // triple.
            return
                // Synovia roller manipulator
                accessory.Version == "1.0"
                && accessory.Manufacturer == "Synovia"
                && accessory.Model == "MobileMaintenance" 
                || // Synovia bullfrog (ASTree)
                accessory.Version == "1.0"
                && accessory.Manufacturer == "FTDI"
                && accessory.Model == "FTDIUARTDemo"
                ;
        }

        /// <summary>
        /// Invokes USB state changed events
        /// </summary>
        public void InvokeUsbStateChanged()
        {
            Log.Debug("Invoking UsbStateChanged");
            UsbStateChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Checks if the accessory connected is valid and a Synovia accessory, and not null
        /// </summary>
        public bool IsSynoviaAccessoryConnected()
        {
            // Rescans on every call, so the result reflects the current attachment state rather
            // than a cached accessory.
            ScanForAccessories();

            if (accessory != null)
            {
                return true;
            }

            // Reached only with a null accessory, so the else branch never runs.
            if (accessory == null)
            {
                // No accessory connected
                Log.Error("Accessory null");
            }
            else
            {
                // An Accessory connected,
                var accessoryIdString =
                    $"Manufacturer: {accessory.Manufacturer} " +
                    $"Model: {accessory.Model} " +
                    $"Version: {accessory.Version}";

                Log.Debug("Accessory id fields didn't match: " + accessoryIdString);
            }

            return false;
        }

        /// <summary>
        /// Checks the permission from the manager
        /// </summary>
        private bool HasPermission()
        {
            // Relies on ScanForAccessories having set accessory first.
            return manager.HasPermission(accessory);
        }

        /// <summary>
        /// Opens the accessory. In open state, we can write and read bytes
        /// </summary>
        /// <returns>true if accessory was opened, false if not</returns>
        public bool OpenAccessory()
        {
            Log.Debug("Opening accessory");
            var opened = false;

            if (HasPermission())
            {
                parcelFileDescriptor = manager.OpenAccessory(accessory);

                // Waits for workers from a previous session to exit before replacing the queues
                // they may still be touching.
                while (Volatile.Read(ref runningThreads) > 0)
                {
                    Thread.Yield();
                }

                receivedMessages = new List<CeciliaMessage>();
                writableMessages = new Queue<byte[]>();

                // Starts in write turn so the first queued message can be sent; set before the
                // workers start, so the reader cannot reset it after the writer has sent.
                readEnabled = false;

                // A fresh token per session; CloseAccessory cancels and disposes it.
                ioCts = new CancellationTokenSource();
                ThreadPool.QueueUserWorkItem(WriteMessages, ioCts.Token);
                ThreadPool.QueueUserWorkItem(ReadMessages, ioCts.Token);

                opened = true;
            }
            else
            {
                Log.Debug("No permission to open accessory");
            }

            Log.Debug($"Accessory open status: {opened} ");

            return opened;
        }

        public bool CloseAccessory()
        {
            var closed = false;

            try
            {
                Log.Debug("Closing accessory...");

                // Throws if the accessory was never opened because ioCts is still null; the catch
                // turns that into a false return.
                ioCts.Cancel();

                // Closed before waiting for the workers, so a reader blocked in Read on a device
                // that never answers is released (its Read fails) and can see the cancellation.
                parcelFileDescriptor?.Close();

                while (Volatile.Read(ref runningThreads) > 0)
                {
                    Thread.Yield();
                }
                ioCts.Dispose();

                DeviceList.Clear();

                Log.Debug("Accessory closed");

                LogMessageStats();

                closed = true;
            }
            catch (Exception e)
            {
                closed = false;
                Log.Error("Error while closing accessory: "+ e.Message);
            }

            return closed;
        }

        public void LogMessageStats()
        {
            // Percentage of writes without a parsed reply: 10 written and 8 read gives 100*2/10,
            // 20%.
            var loss = messagesWritten == 0 ? 0 : (100f * (messagesWritten - messagesRead)) / messagesWritten;

            Log.Debug($"Message stats: wrote: {messagesWritten} read: {messagesRead} loss: {loss:F1}%");
        }

        private void WriteMessages(object cts)
        {
            Interlocked.Increment(ref runningThreads);
            messagesWritten = 0;

            var token = (CancellationToken)cts;

            var fileOutputStream = new FileOutputStream(parcelFileDescriptor.FileDescriptor);

            while (true)
            {
                if (token.IsCancellationRequested)
                    break;

                // If we are waiting for the device to reply, don't try to send new data
                if (readEnabled)
                {
                    Thread.Yield();
                    continue;
                }

                try
                {
                    // Holding the queue lock across the write keeps WriteToAccessory callers
                    // waiting while a message is sent.
                    lock (writableMessages)
                    {
                        if (writableMessages.Count > 0)
                        {
                            var bytes = writableMessages.Dequeue();

                            // ioLock keeps writes and reads on the shared descriptor from running
                            // at the same time.
                            lock (ioLock)
                            {
                                fileOutputStream.Write(bytes);
                                fileOutputStream.Flush();
                            }

                            // Switches the turn to the reader only after the bytes are flushed.
                            readEnabled = true;

                            messagesWritten++;

                            Log.Debug($"Wrote {bytes.Length} bytes");
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Error("Error writing messages: " + e.Message);
                    // Backs off after an error so a broken stream does not spin at full speed.
                    Thread.Sleep(IoErrorDelay);
                }
            }

            try
            {
                fileOutputStream.Close();
            }
            catch (Exception e)
            {
                Log.Error("Error closing outputStream: " + e.Message);
            }

            Interlocked.Decrement(ref runningThreads);
        }

        private void ReadMessages(object cts)
        {
            Interlocked.Increment(ref runningThreads);
            messagesRead = 0;

            var token = (CancellationToken)cts;

            var bytesInMemory = new List<byte>();

            var readBuffer = new byte[16384];

            var fileDescriptor = parcelFileDescriptor.FileDescriptor;
            var inputStream = new FileInputStream(fileDescriptor);

            while (true)
            {
                if (token.IsCancellationRequested)
                    break;

                // Reads only while a reply is awaited and the descriptor is still usable.
                if (!readEnabled || fileDescriptor == null || !fileDescriptor.Valid())
                {
                    Thread.Yield();
                    continue;
                }

                try
                {
                    // Zeroes the buffer so bytes from a previous read cannot leak into the copy
                    // below.
                    Array.Clear(readBuffer, 0, readBuffer.Length);

                    int readBytes;

                    lock (ioLock)
                    {
                        readBytes = inputStream.Read(readBuffer);
                    }

                    // Bytes accumulate across reads until a whole message parses, so a reply split
                    // over several transfers is still reassembled.
                    if (readBytes == 0)
                        continue;

                    for (var i = 0; i < readBytes; i++)
                    {
                        bytesInMemory.Add(readBuffer[i]);
                    }

                    Log.Debug($"Read {readBytes} bytes ({bytesInMemory.Count} bytes in memory)");

                    // Try to parse different possible messages from memory bytes
                    var messageStart = bytesInMemory.IndexOf((byte)CeciliaMessageHeader.MessageStart);

                    // The cast to byte limits MinLength to 0–255.
                    if (messageStart > -1 && bytesInMemory.Count >= (byte)MessageLength.MinLength)
                    {
                        if (ContainsCeciliaMessage(bytesInMemory.ToArray()))
                        {
                            lock (receivedMessages)
                            {
                                // Message starts from the first byte that acts like a valid message start
                                //  and reads the rest of the bytes from there
                                var messageBytes = bytesInMemory.GetRange(messageStart, bytesInMemory.Count - messageStart).ToArray();
                                // Newest message goes to index 0, so GetMessage returns the most
                                // recent match of a type first.
                                receivedMessages.Insert(0, CeciliaMessageFactory.TryParseMessage(messageBytes));

                                readEnabled = false;
                                messagesRead++;
                            }

                            // Clear all data in memory after registering a full message
                            bytesInMemory.Clear();
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Error("Error reading messages: " + e.Message);
                    Thread.Sleep(IoErrorDelay);
                }
            }

            try
            {
                inputStream.Close();
            }
            catch (Exception e)
            {
                Log.Error("Error closing inputStream: " + e.Message);
            }

            Interlocked.Decrement(ref runningThreads);
        }

        /// <summary>
        /// Returns the first buffered message of type T, or null; throws before the first
        /// OpenAccessory because the list is not yet created.
        /// </summary>
        public CeciliaMessage GetMessage<T>() where T : CeciliaMessage
        {
            lock (receivedMessages)
            {
                if (receivedMessages.Count > 0)
                {
                    Log.Debug($"{receivedMessages.Count} message(s) available");
                }
                else
                {
                    return null;
                }
                
                // Will pop messages as queue until message type matches correctly to avoid unclosed
                // messages lingering in the buffer (ie. message sent to non existent receiver)
                for (var i = 0; i < receivedMessages.Count; i++)
                {
                    if (receivedMessages[i] is T)
                    {
                        var message = receivedMessages[i];
                        receivedMessages.Remove(message);
                        return message;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// This is a very basic test to see if the received message contains "something" 
        /// that looks like a Cecilia message. This will definitely fail with certain inputs,
        /// but serves great as an initial implementation
        /// </summary>
        private static bool ContainsCeciliaMessage(byte[] bytes)
        {
            var startIndex = Array.IndexOf(bytes, (byte)CeciliaMessageHeader.MessageStart);

            if (startIndex < 0)
                return false;

            var size = bytes.Length - startIndex;
            var messageBytes = new byte[size];

            Array.Copy(bytes, startIndex, messageBytes, 0, size);

            return CeciliaMessageFactory.TryParseMessage(messageBytes) != null;
        }

        /// <summary>
        /// Throws before OpenAccessory because the queue does not exist yet; bytes are stored by
        /// reference, so callers should not reuse the array.
        /// </summary>
        public void WriteToAccessory(byte[] outputBytes)
        {
            Log.Debug($"Writing {outputBytes.Length} bytes");

            lock (writableMessages)
            {
                writableMessages.Enqueue(outputBytes);
            }
        }

        public async Task<string> GetSerialNumber()
        {
            // Uses the cached device list when it holds a receiver, avoiding a round trip to the
            // accessory.
            if (DeviceList?.Count > 0)
            {
                // Find Receiver device type and return serial number
                // This optimizes network usage and also removes bugs
                // caused by differences in different radios
                foreach (var device in DeviceList)
                {
                    if (device?.DeviceType == HemiDeviceType.Receiver)
                    {
                        return device?.SerialNumber;
                    }
                }
            }

            // Ask serial number
            usbMessaging.RequestDeviceInfo((ushort)HemiDeviceType.Receiver);

            // Wait for it
            var deviceInfoFile = await usbMessaging.ReadDeviceInfo();

            // Returns an empty string, never null, when no device info arrives.
            return deviceInfoFile?.SerialNumber ?? string.Empty;
        }

        public async Task GetDevicesOnBoard()
        {
            try
            {
                // Get SystemInfo
                usbMessaging.RequestSystemInfo();

                // Wait for response
                await usbMessaging.ReadSystemInfoResponse();

                // Takes the first whitelisted id in on-board order; if none match, the previous
                // ReceiverId is kept.
                foreach (var receiverId in usbMessaging.DevicesOnBoard)
                {
                    if (ReceiverIdWhitelist.Contains(receiverId))
                    {
                        ReceiverId = receiverId;
                        Log.Debug($"ReceiverId is now {receiverId}");
                        break;
                    }
                }

                // Get device infos from each device's onboard
                DeviceList = await GetUsbDeviceInfosAsync();
            }
            catch (Exception e)
            {
                Log.Error("Error while getting devices on board: " + e.Message);
                throw;
            }

            Log.Debug($"Found {DeviceList.Count} devices");
        }

        public async Task<List<IDeviceInfo>> GetUsbDeviceInfosAsync()
        {
            var devicesOnBoard = usbMessaging?.DevicesOnBoard;

            if (devicesOnBoard == null)
            {
                return new List<IDeviceInfo>();
            }

            // Create a list of device infos by requesting device info from all the devices on board
            var deviceInfoFiles = new List<WbfDeviceInfoFile>();
            var unidentifiedDevices = new List<ushort>();

            // Requests go out one at a time and each awaits its reply, matching the single-reply
            // write/read turn.
            foreach (var device in devicesOnBoard)
            {
                usbMessaging.RequestDeviceInfo(device);
                var deviceInfoFile = await usbMessaging.ReadDeviceInfo();

                if (deviceInfoFile != null)
                {
                    deviceInfoFiles.Add(deviceInfoFile);
                }
                else if (device != (ushort)HemiDeviceType.Receiver)
                {
                    // Unidentified device
                    unidentifiedDevices.Add(device);
                }
            }

            // Add receiver (RF-device) manually if it is on board but did not return device info.
            // Version filled with "0", because receiver does not respond with valid version numbers.
            if (!ContainsDevice(HemiDeviceType.Receiver, deviceInfoFiles)
                && ContainsDevice(HemiDeviceType.Receiver, devicesOnBoard))
            {
                // The receiver is kept even without info, using version "0"; other silent devices
                // are dropped below.
                deviceInfoFiles.Add(new WbfDeviceInfoFile(HemiDeviceType.Receiver, "1", "0"));
            }

            // Do final cleanup:
            // - remove all unidentified devices from device list
            foreach (var unidentifiedDevice in unidentifiedDevices)
            {
                // Mutates the shared on-board list, so later calls no longer query unidentified
                // devices.
                usbMessaging?.DevicesOnBoard?.Remove(unidentifiedDevice);
            }

            return ConvertToDeviceInfo(deviceInfoFiles);
        }
        
        private static List<IDeviceInfo> ConvertToDeviceInfo(IEnumerable<WbfDeviceInfoFile> deviceInfoFiles)
        {
            return deviceInfoFiles.Select(file => new UsbDeviceInfo(file)).Cast<IDeviceInfo>().ToList();
        }

        private static bool ContainsDevice(HemiDeviceType deviceType, IEnumerable<WbfDeviceInfoFile> deviceInfoFiles)
        {
            return deviceInfoFiles.Any(x => x.DeviceId == deviceType);
        }

        private static bool ContainsDevice(HemiDeviceType deviceType, IEnumerable<ushort> deviceIds)
        {
            return deviceIds.Any(x => x == (int) deviceType);
        }
    }
}
