/*
 * Turns JSON text from the host's device endpoints into IDeviceInfo objects and checks the status
 * text of responses. ParseDeviceInfos first validates the result through the base ResponseParser.
 * It then reads every property of the "data" object as one device, with the property name as its
 * Id. Each DeviceInfo wraps the deserialized JSON and computes its values on access.
 * ParseConnectionMode and ValidateCloudReportResponse handle the connection mode and cloud report
 * responses and tolerate unparsable input.
 */
using System;
using System.Collections.Generic;
using Common.Logging;
using Synovia.Core.ResponseParser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

// ReSharper disable CheckNamespace

namespace Synovia.Core.DeviceInfo
{
    internal class DeviceInfoResponseParser : ResponseParser.ResponseParser, IDeviceInfoResponseParser
    {
        private static readonly ILog Log = LogManager.GetLogger<DeviceInfoResponseParser>();

        /// <summary>
        /// Properties mirror the JSON keys of one device entry so that JsonConvert can bind them by
        /// name.
        /// </summary>
        private class JsonDeviceInfo
        {
            public class CodeInfo
            {
                public string applicationSwVersion { get; set; }
                public string systemSwVersion { get; set; }
                public string fileSystemVersion { get; set; }
            }

            public string bluetoothAddress { get; set; }
            public string bootSwVersion { get; set; }
            public CodeInfo[] codeInfos { get; set; }
            public string deviceModel { get; set; }
            public string deviceType { get; set; }
            public string productionTimeAndDate { get; set; }
            public string serialNumber { get; set; }
        }

        /// <summary>
        /// Read-only view over one JsonDeviceInfo; the Id comes from the key under "data", not from
        /// the device JSON.
        /// </summary>
        private class DeviceInfo : IDeviceInfo
        {
            private readonly JsonDeviceInfo jsonDevice;

            public string Id { get; }
            public string BluetoothAddress => jsonDevice.bluetoothAddress;

            public string BootSwVersion => jsonDevice.bootSwVersion;

            /// <summary>
            /// Reads only the first code info. For a FileSystem device it returns the file system
            /// version instead, and a missing codeInfos array gives an empty string.
            /// </summary>
            public string ApplicationSwVersion
            {
                get
                {
                    if (jsonDevice.codeInfos == null) return string.Empty;
                    if (DeviceType == HemiDeviceType.FileSystem)
                    {
                        return jsonDevice.codeInfos[0].fileSystemVersion;
                    }

                    return jsonDevice.codeInfos[0]?.applicationSwVersion;
                }
            }

            public string SystemSwVersion
            {
                get
                {
                    if (jsonDevice.codeInfos == null) return string.Empty;
                    return jsonDevice.codeInfos[0]?.systemSwVersion;
                }
            }

            public string FileSystemVersion
            {
                get
                {
                    if (jsonDevice.codeInfos == null) return string.Empty;
                    return jsonDevice.codeInfos[0]?.fileSystemVersion;
                }
            }

            public string DeviceModel => jsonDevice.deviceModel;
            /// <summary>
            /// Text before the first dot of the Id: "a.b" gives "a", and an Id with no dot is
            /// returned whole.
            /// </summary>
            public string SubSystem => Id.Split('.')[0];
            /// <summary>
            /// Parsed from the type code on every access; codes missing from the table give
            /// Unknown.
            /// </summary>
            public HemiDeviceType DeviceType => HemiDeviceTypeExtensions.FromString(jsonDevice.deviceType);
            public string ProductionTimeAndDate => jsonDevice.productionTimeAndDate;
            public string SerialNumber => jsonDevice.serialNumber;
            /// <summary>
            /// Always false on the class itself. The value set by DeviceInfoProvider goes to the
            /// explicit IDeviceInfo implementation below, so only callers holding an IDeviceInfo
            /// see it.
            /// </summary>
            public bool WirelessConnection => false;
            public ushort BusAddress { get; set; }

            public DeviceInfo(JsonDeviceInfo jsonDevice, string id)
            {
                this.jsonDevice = jsonDevice;
                Id = id;
            }

            bool IDeviceInfo.WirelessConnection { get; set; }
        }

        /// <summary>
        /// Throws DeviceInfoException when the result text is wrong or the JSON is malformed; a
        /// response without a "data" object yields an empty list. Example: data holding keys "x.1"
        /// and "y.2" yields two devices with those Ids.
        /// </summary>
        public IEnumerable<IDeviceInfo> ParseDeviceInfos(string response)
        {
            Log.Debug("Parsing device infos");
            ValidateDeviceInfoResponse(response);
            var deviceList = new List<IDeviceInfo>();

            try
            {
                var data = JObject.Parse(response).Value<JObject>("data");
                if (data != null)
                    foreach (var device in data)
                    {
                        var jsonDevice = JsonConvert.DeserializeObject<JsonDeviceInfo>(device.Value.ToString());
                        // Entries whose value deserializes to null are skipped.
                        if (jsonDevice != null)
                        {
                            var deviceInfo = new DeviceInfo(jsonDevice, device.Key);
                            deviceList.Add(deviceInfo);
                            Log.Debug("Found device " + device.Key + " of type " + jsonDevice.deviceModel);
                        }
                    }
            }
            catch (JsonException ex)
            {
                throw new DeviceInfoException("Could not parse device info file: " + ex.Message, ex);
            }
            return deviceList;
        }

        /// <summary>
        /// True only when "data" is exactly "WIRELESS", case included; any exception, including a
        /// missing "data" value, leaves it false.
        /// </summary>
        public bool ParseConnectionMode(string response)
        {
            Log.Debug("Parsing connection mode string");
            var wirelessConnection = false;

            try
            {
                if (JObject.Parse(response).Value<string>("data").Equals("WIRELESS"))
                {
                    wirelessConnection = true;
                }
            }
            catch (Exception)
            {
                // Most probably ICT fw is too old and does not support this message.
                Log.Debug("Could not parse connection mode (most possibly due to old ICT firmware).");
                Log.Debug("Revert to default value.");
            }

            Log.Debug($"Resolved wireless connection status: {wirelessConnection}.");
            return wirelessConnection;
        }

        /// <summary>
        /// ParseResult failures become DeviceInfoException. The result must then match the expected
        /// listing text, ignoring case; otherwise the returned text goes into the exception
        /// message.
        /// </summary>
        private void ValidateDeviceInfoResponse(string response)
        {
            string result;
            try
            {
                result = ParseResult(response);
            }
            catch (ResponseParserException ex)
            {
                throw new DeviceInfoException("Failed to parse result from device listing", ex);
            }

            if (!string.Equals(result, "Current welding system devices", System.StringComparison.OrdinalIgnoreCase))
            {
                throw new DeviceInfoException("Failed to get device listing, server returned error: " + result);
            }
        }

        /// <summary>
        /// An unparsable result leaves the empty string, which passes; only a result starting with
        /// ERROR, in any letter case, throws.
        /// </summary>
        public void ValidateCloudReportResponse(string response)
        {
            var result = string.Empty;
            try
            {
                result = ParseResult(response);
            }
            catch (ResponseParserException)
            {
                /* IGNORE AND CONTINUE */
            }

            if (result.StartsWith("ERROR", System.StringComparison.OrdinalIgnoreCase))
            {
                throw new DeviceInfoException("Failed to get cloud report, server returned error: " + result);
            }
        }
    }
}
