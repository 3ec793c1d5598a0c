using System.Collections.Generic;
using System.IO;
using Common.Logging;
using Synovia.Core.DeviceInfo;

namespace Synovia.Core.Wbf
{
    /// <summary>
    /// A device's system data: the records of a WBF stream whose identifiers are WbfIdSysData.
    /// Fields missing from the stream stay null.
    /// </summary>
    public class WbfDeviceInfoFile : IWbfDeviceInfo
    {
        private static readonly ILog Log = LogManager.GetLogger<WbfDeviceInfoFile>();

        private readonly Dictionary<WbfIdSysData, string> fields = new Dictionary<WbfIdSysData, string>();

        /// <summary>
        /// Reads what the stream holds; a short or empty stream leaves the rest of the fields
        /// empty.
        /// </summary>
        public WbfDeviceInfoFile(Stream stream)
        {
            var records = new List<WbfRecord>();
            try
            {
                WbfParser.Read(stream, records);
            }
            catch (WbfException exception)
            {
                Log.Warn($"Device info is incomplete: {exception.InnerException.Message}");
            }
            foreach (WbfRecord record in records)
            {
                fields[(WbfIdSysData) record.Identifier] = record.AsString();
            }
            DeviceId = byte.TryParse(Get(WbfIdSysData.DeviceNumber), out byte number) ? (HemiDeviceType) number : HemiDeviceType.Unknown;
        }

        /// <summary>
        /// Device info of a device that did not send its own, with every software version set to
        /// the given one.
        /// </summary>
        public WbfDeviceInfoFile(HemiDeviceType deviceId, string subSystemNumber, string version)
        {
            DeviceId = deviceId;
            fields[WbfIdSysData.DeviceNumber] = ((byte) deviceId).ToString();
            fields[WbfIdSysData.SubSystemNumber] = subSystemNumber;
            fields[WbfIdSysData.BootSwVersion] = version;
            fields[WbfIdSysData.SystemSwVersion] = version;
            fields[WbfIdSysData.ApplSwVersion1] = version;
        }

        public HemiDeviceType DeviceId { get; }
        public string DeviceNumber => Get(WbfIdSysData.DeviceNumber);
        public string SubSystemNumber => Get(WbfIdSysData.SubSystemNumber);
        public string FamilyName => Get(WbfIdSysData.FamilyName);
        public string DeviceName => Get(WbfIdSysData.DeviceName);
        public string BootSwVersion => Get(WbfIdSysData.BootSwVersion);
        public string SystemSwVersion => Get(WbfIdSysData.SystemSwVersion);
        public string ApplicationSwVersion1 => Get(WbfIdSysData.ApplSwVersion1);
        public string ApplicationSwVersion2 => Get(WbfIdSysData.ApplSwVersion2);
        public string SerialNumber => Get(WbfIdSysData.SerialNumber);
        public string SwItemNumber => Get(WbfIdSysData.SwItemNumber);
        public string ProductionTimeAndDate => Get(WbfIdSysData.ProdTimeAndDate);
        public string ModificationTimeAndDate => Get(WbfIdSysData.ModifTimeAndDate);
        public string ModifierInitials => Get(WbfIdSysData.ModifierInitials);
        public string FrameSerialNumber => Get(WbfIdSysData.FrameSerialNumber);
        public string BluetoothAddress => Get(WbfIdSysData.BluetoothAddress);

        private string Get(WbfIdSysData id)
        {
            return fields.TryGetValue(id, out string value) ? value : null;
        }
    }
}
