// Part of the welding-system stand-in: the machine's plain state, read from a data file.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Synovia.Core.DeviceInfo;

namespace Machine
{
    public class MachineState
    {
        public string Machine { get; set; }

        /// <summary>
        /// The serial number the machine goes by on its links (WiFi Direct name, USB receiver).
        /// </summary>
        public string SerialNumber { get; set; }

        public string FrameSerialNumber { get; set; }

        /// <summary>
        /// The WPS PIN the WiFi Direct peer accepts.
        /// </summary>
        public string WpsPin { get; set; }

        public List<Device> Devices { get; set; } = new List<Device>();

        public List<ActiveError> ActiveErrors { get; set; } = new List<ActiveError>();

        public List<InstalledLicence> InstalledLicences { get; set; } = new List<InstalledLicence>();

        /// <summary>
        /// What a backup carries besides its meta data.
        /// </summary>
        public JObject Settings { get; set; } = new JObject();

        /// <summary>
        /// When set, a backup restore ends in an error once it has reached 100 percent.
        /// </summary>
        public bool RestoreFails { get; set; }

        public static MachineState Load(string path)
        {
            return JsonConvert.DeserializeObject<MachineState>(File.ReadAllText(path));
        }

        public static string DefaultDataFile => Path.Combine(System.AppContext.BaseDirectory, "machine.json");

        public Device FindDevice(HemiDeviceType type)
        {
            return Devices.FirstOrDefault(d => d.DeviceType == type);
        }

        public class Device
        {
            public string Id { get; set; }
            public string Type { get; set; }
            public string Model { get; set; }
            public string SerialNumber { get; set; }
            public string BootVersion { get; set; }
            public string SystemVersion { get; set; }
            public string ApplicationVersion { get; set; }
            public string FileSystemVersion { get; set; }
            public string ProductionDate { get; set; }
            public string BluetoothAddress { get; set; }
            public List<LogEntry> ErrorLog { get; set; } = new List<LogEntry>();

            /// <summary>
            /// When set, a firmware update of this device fails (flash write).
            /// </summary>
            public bool UpdateFails { get; set; }

            [JsonIgnore]
            public HemiDeviceType DeviceType => HemiDeviceTypeExtensions.FromString(Type);

            [JsonIgnore]
            public string SubSystem => Id.Split('.')[0];
        }

        public class LogEntry
        {
            public string Timestamp { get; set; }
            public int ErrorNumber { get; set; }
            public int ErrorPriority { get; set; }
            public int UserId { get; set; }
            public int ErrorInfo { get; set; }
        }

        public class ActiveError
        {
            public string DeviceId { get; set; }
            public string Subsystem { get; set; }
            public int ErrorNumber { get; set; }
            public int ErrorPriority { get; set; }
            public int UserId { get; set; }
            public int ErrorInfo { get; set; }
            public bool ErrorChecked { get; set; }
        }

        public class InstalledLicence
        {
            public System.Guid Uuid { get; set; }
            public uint FeatureId { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
            public List<byte> Functions { get; set; } = new List<byte>();
            public List<byte> TimeFunctions { get; set; } = new List<byte>();
            public List<uint> Curves { get; set; } = new List<uint>();
            public List<uint> TimeCurves { get; set; } = new List<uint>();
        }
    }
}
