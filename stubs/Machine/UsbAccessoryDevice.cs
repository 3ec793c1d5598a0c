// Part of the welding-system stand-in: the machine's USB accessory, answering each Cecilia request
// with one frame built with the project's message classes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Android.Hardware.Usb;
using Synovia.Core.DeviceInfo;
using Synovia.Core.FirmwareUpdate.Cecilia;
using Synovia.Core.USB;
using Synovia.Core.Wbf;

namespace Machine
{
    /// <summary>
    /// The accessory's on-board nodes are the receiver (the whitelisted HemiRf node, which describes
    /// itself as HemiDeviceType.Receiver with the machine's serial number) and one node per device,
    /// addressed by its HemiDeviceType value. A firmware image's first line is "&lt;type&gt; &lt;version&gt;";
    /// a finished update sets the device's application version from it. WriteData offsets count
    /// the chunks.
    /// </summary>
    public class UsbAccessoryDevice : IDisposable
    {
        public const ushort ReceiverNode = (ushort) DeviceId.HemiRf;
        private const ushort MaxDataLength = 256;

        private readonly MachineState state;
        private readonly BytePipe fromDevice = new BytePipe();
        private readonly BytePipe toDevice = new BytePipe();
        private readonly CancellationTokenSource stop = new CancellationTokenSource();
        private MachineState.Device target;
        private MemoryStream image;
        private ulong expectedSize;
        private uint expectedChecksum;
        private ushort nextChunk;
        private int statusPolls;
        private bool pluggedIn;

        public UsbAccessoryDevice(MachineState state)
        {
            this.state = state;
            new Thread(Serve) { IsBackground = true, Name = "Machine USB" }.Start();
        }

        public UsbAccessory Accessory { get; } = new UsbAccessory("Synovia", "MobileMaintenance", "1.0");

        public void PlugIn()
        {
            pluggedIn = true;
            UsbManager.Attach(Accessory, fromDevice, toDevice);
        }

        public void Unplug()
        {
            pluggedIn = false;
            UsbManager.Detach(Accessory);
        }

        public void Dispose()
        {
            stop.Cancel();
            if (pluggedIn)
            {
                Unplug();
            }
        }

        private void Serve()
        {
            var received = new List<byte>();
            var buffer = new byte[4096];
            while (!stop.IsCancellationRequested)
            {
                int read = toDevice.Read(buffer, 0, buffer.Length);
                received.AddRange(buffer.Take(read));
                int start = received.IndexOf((byte) CeciliaMessageHeader.MessageStart);
                if (start < 0)
                {
                    received.Clear();
                    continue;
                }
                received.RemoveRange(0, start);
                if (received.Count < 11)
                {
                    continue;
                }
                int length = (int) MessageLength.MinLength + CeciliaMessage.BytesToUInt16(new[] { received[7], received[8] });
                if (received.Count < length)
                {
                    continue;
                }
                byte[] frame = received.Take(length).ToArray();
                CeciliaMessage request = CeciliaMessageFactory.TryParseMessage(frame);
                received.RemoveRange(0, request == null ? 1 : length);
                if (request != null)
                {
                    lock (state)
                    {
                        byte[] reply = Answer(request).GetAsByteArray();
                        fromDevice.Write(reply, 0, reply.Length);
                    }
                }
            }
        }

        private CeciliaMessage Answer(CeciliaMessage request)
        {
            ushort to = request.Sender;
            ushort from = request.Receiver;
            switch (request)
            {
                case SystemInfoRequest _:
                    return new SystemInfoResponse(to, from, new[] { ReceiverNode }.Concat(state.Devices.Select(d => (ushort) d.DeviceType)).ToArray());
                case DeviceInfoRequest info:
                    return new DeviceInfoResponse(to, from, DeviceInfo(info.DeviceId));
                case SystemUpdateStartRequest _:
                    return new SystemUpdateStartResponse(to, from, (ushort) SystemUpdateStartResponse.Result.OK);
                case DeviceUpdateStartRequest start:
                    target = state.FindDevice((HemiDeviceType) start.DeviceId);
                    image = new MemoryStream();
                    expectedSize = start.UpdateDataSize;
                    expectedChecksum = start.UpdateCheckSum;
                    nextChunk = 0;
                    statusPolls = 0;
                    return new DeviceUpdateStartResponse(to, from,
                        (ushort) (target == null ? DeviceUpdateStartResponse.Result.NOT_OK : DeviceUpdateStartResponse.Result.OK), MaxDataLength);
                case WriteDataRequest write:
                    bool accepted = image != null && write.Offset == nextChunk && write.DataBuffer.Length <= MaxDataLength;
                    if (accepted)
                    {
                        image.Write(write.DataBuffer, 0, write.DataBuffer.Length);
                        nextChunk++;
                    }
                    return new WriteDataResponse(to, from, (ushort) (accepted ? WriteDataResponse.Result.OK : WriteDataResponse.Result.NOT_OK));
                case DeviceUpdateFinalizeRequest _:
                    return new DeviceUpdateFinalizeResponse(to, from,
                        (ushort) (image == null ? DeviceUpdateFinalizeResponse.Result.NOT_OK : DeviceUpdateFinalizeResponse.Result.OK));
                case DeviceUpdateStatusRequest _:
                    return UpdateStatus(to, from);
                case SystemUpdateStopRequest _:
                    target = null;
                    image = null;
                    return new SystemUpdateStopResponse(to, from);
                default:
                    return new WriteDataResponse(to, from, (ushort) WriteDataResponse.Result.NOT_OK);
            }
        }

        /// <summary>
        /// One poll in progress, then done (the image applied) or failed with the error bits of
        /// what went wrong.
        /// </summary>
        private DeviceUpdateStatusResponse UpdateStatus(ushort to, ushort from)
        {
            if (image == null || target == null)
            {
                return new DeviceUpdateStatusResponse(to, from, (ushort) Error.MESSAGE_CHECKSUM_WRONG, (ushort) Status.FAILED);
            }
            if (statusPolls++ == 0)
            {
                return new DeviceUpdateStatusResponse(to, from, 50, (ushort) Status.PROGRESSING);
            }
            byte[] data = image.ToArray();
            ushort error = 0;
            if ((ulong) data.Length != expectedSize)
            {
                error |= (ushort) Error.UPDATE_SIZE_ERROR;
            }
            if (DeviceUpdateStartRequest.CountUpdateCheckSum(data) != expectedChecksum)
            {
                error |= (ushort) Error.UPDATE_CHECKSUM_ERROR;
            }
            if (target.UpdateFails)
            {
                error |= (ushort) Error.FLASH_WRITE_FAILED;
            }
            if (error != 0)
            {
                return new DeviceUpdateStatusResponse(to, from, error, (ushort) Status.FAILED);
            }
            string[] header = Encoding.UTF8.GetString(data).Split('\n')[0].Split(' ');
            if (header.Length == 2 && header[0] == target.Type)
            {
                target.ApplicationVersion = header[1];
            }
            return new DeviceUpdateStatusResponse(to, from, 100, (ushort) Status.DONE);
        }

        private byte[] DeviceInfo(ushort node)
        {
            var records = new Dictionary<WbfIdSysData, string>();
            var device = state.Devices.FirstOrDefault(d => (ushort) d.DeviceType == node);
            if (node == ReceiverNode)
            {
                records[WbfIdSysData.DeviceNumber] = ((byte) HemiDeviceType.Receiver).ToString();
                records[WbfIdSysData.SubSystemNumber] = "0";
                records[WbfIdSysData.DeviceName] = "Receiver";
                records[WbfIdSysData.SerialNumber] = state.SerialNumber;
                records[WbfIdSysData.FrameSerialNumber] = state.FrameSerialNumber;
                records[WbfIdSysData.ApplSwVersion1] = "1.0";
            }
            else if (device != null)
            {
                records[WbfIdSysData.DeviceNumber] = node.ToString();
                records[WbfIdSysData.SubSystemNumber] = device.SubSystem;
                records[WbfIdSysData.DeviceName] = device.Model;
                records[WbfIdSysData.BootSwVersion] = device.BootVersion;
                records[WbfIdSysData.SystemSwVersion] = device.SystemVersion;
                records[WbfIdSysData.ApplSwVersion1] = device.ApplicationVersion;
                records[WbfIdSysData.ApplSwVersion2] = device.FileSystemVersion;
                records[WbfIdSysData.SerialNumber] = device.SerialNumber;
                records[WbfIdSysData.ProdTimeAndDate] = device.ProductionDate;
                records[WbfIdSysData.FrameSerialNumber] = state.FrameSerialNumber;
                records[WbfIdSysData.BluetoothAddress] = device.BluetoothAddress;
            }
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            foreach (var record in records)
            {
                byte[] text = Encoding.UTF8.GetBytes(record.Value ?? string.Empty);
                writer.Write((ushort) record.Key);
                writer.Write((ushort) text.Length);
                writer.Write(text);
            }
            return stream.ToArray();
        }
    }
}
