/*
 * Accessory-level USB operations: detect, open and close the accessory, write raw bytes, read
 * typed messages, and query the serial number and the devices on board. UsbState lists the three
 * states Connected, Connecting and Disconnected, with Connected as 0 and so the default.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Synovia.Core.DeviceInfo;
using Synovia.Core.FirmwareUpdate.Cecilia;

namespace Synovia.Core.USB
{
    public enum UsbState
    {
        Connected,
        Connecting,
        Disconnected
    }

    public interface IUsbOperations {

        ushort ReceiverId { get; set; }

        /// <summary>
        /// Generic over a CeciliaMessage subtype, but declared to return the base CeciliaMessage,
        /// so a caller must cast the result to use members of the subtype.
        /// </summary>
        CeciliaMessage GetMessage<T>() where T : CeciliaMessage;

        void LogMessageStats();

        bool IsSynoviaAccessoryConnected();

        bool OpenAccessory();

        bool CloseAccessory();

        void WriteToAccessory(byte[] outputBytes);

        event EventHandler<EventArgs> UsbStateChanged;

        /// <summary>
        /// Raises UsbStateChanged, for an accessory that was attached or detached.
        /// </summary>
        void InvokeUsbStateChanged();

        Task<string> GetSerialNumber();

        /// <summary>
        /// Returns a bare Task with no result, unlike GetUsbDeviceInfosAsync, which returns its own
        /// list; DeviceList is a separate settable list.
        /// </summary>
        Task GetDevicesOnBoard();

        Task<List<IDeviceInfo>> GetUsbDeviceInfosAsync();

        List<IDeviceInfo> DeviceList { get; set; }
    }
}
