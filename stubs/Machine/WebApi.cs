// Part of the welding-system stand-in: the ICT web API on 127.0.0.1, answering from the machine's state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Synovia.Core.Features;
using Synovia.Core.Kbf;
using Synovia.Core.LicenseData;

namespace Machine
{
    public partial class WebApi : IDisposable
    {
        private readonly MachineState state;
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, Dictionary<string, MultipartField>> uploads = new Dictionary<string, Dictionary<string, MultipartField>>();
        private int takePercent = -1;
        private int restorePercent = -1;
        private JObject pendingRestore;

        public WebApi(MachineState state)
        {
            this.state = state;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint) probe.LocalEndpoint).Port;
            probe.Stop();
            Address = $"http://127.0.0.1:{port}";
            listener.Prefixes.Add(Address + "/");
            listener.Start();
            Task.Run(ServeAsync);
        }

        /// <summary>
        /// The base address the app's HostAddress points at.
        /// </summary>
        public string Address { get; }

        public void Dispose()
        {
            listener.Close();
        }

        private async Task ServeAsync()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            JToken reply;
            try
            {
                var query = ParseQuery(context.Request.Url.Query);
                byte[] body = ReadBody(context.Request);
                lock (state)
                {
                    reply = Route(context.Request.Url.AbsolutePath, context.Request.HttpMethod, query, body, context.Request.ContentType);
                }
            }
            catch (Exception exception)
            {
                reply = Result("ERROR: " + exception.Message);
            }
            byte[] bytes = Encoding.UTF8.GetBytes(reply.ToString(Formatting.None));
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private JToken Route(string path, string method, Dictionary<string, string> query, byte[] body, string contentType)
        {
            switch (path)
            {
                case "/devices":
                    return Devices(query);
                case "/licence":
                    return Licence(method, query, body, contentType);
                case "/backup":
                    return Backup(query, body);
                case "/update":
                    return Update(method, query, body, contentType);
                default:
                    return Result("ERROR: unknown path " + path);
            }
        }

        private JToken Devices(Dictionary<string, string> query)
        {
            if (query.ContainsKey("connectionmode"))
            {
                var device = state.Devices.FirstOrDefault(d => d.Id == query["id"]);
                return device == null
                    ? Result("ERROR: unknown device " + query["id"])
                    : Result("Connection mode", string.IsNullOrEmpty(device.BluetoothAddress) ? "WIRED" : "WIRELESS");
            }
            if (query.ContainsKey("report"))
            {
                return Result("Cloud report", new JObject
                {
                    ["machine"] = state.Machine,
                    ["frameSerialNumber"] = state.FrameSerialNumber,
                    ["devices"] = new JArray(state.Devices.Select(d => new JObject
                    {
                        ["id"] = d.Id, ["type"] = d.Type, ["serialNumber"] = d.SerialNumber,
                        ["applicationSwVersion"] = d.ApplicationVersion, ["errors"] = d.ErrorLog.Count
                    }))
                });
            }
            if (query.TryGetValue("errorlog", out string errorLog))
            {
                if (errorLog == "active")
                {
                    return Result("Active errors", new JArray(state.ActiveErrors.Select(e => new JObject
                    {
                        ["_subsystem"] = e.Subsystem, ["deviceId"] = e.DeviceId, ["errorChecked"] = e.ErrorChecked.ToString().ToLowerInvariant(),
                        ["errorNumber"] = e.ErrorNumber.ToString(), ["errorPriority"] = e.ErrorPriority.ToString(),
                        ["userId"] = e.UserId.ToString(), ["errorInfo"] = e.ErrorInfo
                    })));
                }
                var device = state.Devices.FirstOrDefault(d => d.Id == query["id"]);
                if (device == null)
                {
                    return Result("ERROR: unknown device " + query["id"]);
                }
                return Result("Error log", new JArray(new JObject
                {
                    ["deviceId"] = device.Id,
                    ["errorLog"] = new JArray(device.ErrorLog.Select(e => new JObject
                    {
                        ["deviceId"] = device.Id, ["timestamp"] = e.Timestamp, ["errorNumber"] = e.ErrorNumber.ToString(),
                        ["errorPriority"] = e.ErrorPriority.ToString(), ["userId"] = e.UserId.ToString(), ["errorInfo"] = e.ErrorInfo
                    }))
                }));
            }
            var devices = new JObject();
            foreach (var device in state.Devices)
            {
                devices[device.Id] = new JObject
                {
                    ["bluetoothAddress"] = device.BluetoothAddress,
                    ["bootSwVersion"] = device.BootVersion,
                    ["codeInfos"] = new JArray(new JObject
                    {
                        ["applicationSwVersion"] = device.ApplicationVersion,
                        ["systemSwVersion"] = device.SystemVersion,
                        ["fileSystemVersion"] = device.FileSystemVersion
                    }),
                    ["deviceModel"] = device.Model,
                    ["deviceType"] = device.Type,
                    ["productionTimeAndDate"] = device.ProductionDate,
                    ["serialNumber"] = device.SerialNumber
                };
            }
            return Result("Current welding system devices", devices);
        }

        private JToken Licence(string method, Dictionary<string, string> query, byte[] body, string contentType)
        {
            if (method == "POST")
            {
                var fields = Multipart.Parse(body, contentType);
                if (!fields.TryGetValue("uploadId", out var uploadId) || !fields.ContainsKey("feature") || !fields.ContainsKey("licence"))
                {
                    return Result("ERROR: upload needs uploadId, feature and licence");
                }
                uploads[uploadId.Text] = fields;
                return Result("Licence upload success");
            }
            if (query.TryGetValue("install", out string installId))
            {
                return Install(installId);
            }
            if (query.TryGetValue("remove", out string remove) && remove == "all")
            {
                int count = state.InstalledLicences.Count;
                state.InstalledLicences.Clear();
                return Result($"Removed {count} licence packages");
            }
            return Result($"Available licence packages: {state.InstalledLicences.Count}", new JObject
            {
                ["installed"] = new JArray(state.InstalledLicences.Select(l => new JObject
                {
                    ["name"] = l.Name,
                    ["licences"] = new JArray(new JObject
                    {
                        ["licencePackageId"] = l.FeatureId,
                        ["name"] = l.Name + "\n" + l.Description,
                        ["curves"] = Curves(l.Curves),
                        ["curves_timed"] = Curves(l.TimeCurves),
                        ["functions"] = new JArray(l.Functions.Select(FeatureInstallationResponseParser.GetFunctionName)),
                        ["functions_timed"] = new JArray(l.TimeFunctions.Select(FeatureInstallationResponseParser.GetFunctionName))
                    })
                }))
            });
        }

        private static JArray Curves(IEnumerable<uint> ids)
        {
            return new JArray(ids.Select(id => new JObject { ["name"] = "Program " + id.ToString("X"), ["id"] = id.ToString("X") }));
        }

        /// <summary>
        /// Installs an uploaded licence: read with the project's parsers, bound to this machine's
        /// serial number (or to the app that sent it), not installed before.
        /// </summary>
        private JToken Install(string uploadId)
        {
            if (!uploads.TryGetValue(uploadId, out var upload))
            {
                return Result("ERROR: no upload " + uploadId);
            }
            IKbfLicenseFile file;
            IFeatureInstallLicense license;
            try
            {
                file = new KbfParser().ParseLicenseFile(new MemoryStream(upload["licence"].Data), upload["licence"].FileName);
                license = new LicenseDataParser().ParseFeatureInstallLicense(file.LicenseData);
            }
            catch (Exception exception) when (exception is KbfException || exception is LicenseDataException)
            {
                return Result("ERROR: invalid licence: " + exception.Message);
            }
            if (license.SerialNumberType == SerialNumberType.WeldingMachine && file.SerialNumber != state.SerialNumber)
            {
                return Result($"ERROR: licence is for serial number {file.SerialNumber}");
            }
            if (state.InstalledLicences.Any(l => l.Uuid == license.Uuid))
            {
                return Result("ERROR: licence already installed");
            }
            uploads.Remove(uploadId);
            state.InstalledLicences.Add(new MachineState.InstalledLicence
            {
                Uuid = license.Uuid, FeatureId = license.FeatureId, Name = license.FeatureName, Description = license.Description,
                Functions = license.Functions.ToList(), TimeFunctions = license.TimeFunctions.ToList(),
                Curves = license.Curves.ToList(), TimeCurves = license.TimeCurves.ToList()
            });
            return Result($"Installed licence feature package: {uploadId}, using UUID {{{license.Uuid}}}");
        }

        private JToken Backup(Dictionary<string, string> query, byte[] body)
        {
            if (query.ContainsKey("take"))
            {
                if (query.ContainsKey("state"))
                {
                    takePercent = Math.Min(100, takePercent + 25);
                    return BackupState(takePercent, takePercent < 100 ? "TAKING" : "READY");
                }
                if (query.ContainsKey("download"))
                {
                    if (takePercent < 100)
                    {
                        return Result("ERROR: no backup taken");
                    }
                    var backup = (JObject) state.Settings.DeepClone();
                    backup["meta"] = new JObject
                    {
                        ["date"] = DateTime.Now,
                        ["machine"] = state.Machine,
                        ["frameSerialNumber"] = state.FrameSerialNumber,
                        ["devices"] = new JArray(state.Devices.Select(d => new JObject { ["id"] = d.Id, ["type"] = d.Type }))
                    };
                    return backup;
                }
                takePercent = 0;
                return new JObject { ["Result"] = "Started to take backup" };
            }
            if (query.ContainsKey("restore"))
            {
                if (query.ContainsKey("state"))
                {
                    if (restorePercent < 0)
                    {
                        return BackupState(0, "ERROR: no restore started");
                    }
                    if (restorePercent == 100 && pendingRestore != null)
                    {
                        if (state.RestoreFails)
                        {
                            return BackupState(100, "ERROR: restore failed");
                        }
                        pendingRestore.Remove("meta");
                        state.Settings = pendingRestore;
                        pendingRestore = null;
                        return BackupState(100, "FINISHED");
                    }
                    restorePercent = Math.Min(100, restorePercent + 25);
                    return BackupState(restorePercent, pendingRestore == null ? "FINISHED" : "RESTORING");
                }
                var backup = JObject.Parse(Encoding.UTF8.GetString(body));
                if ((string) backup["meta"]?["machine"] != state.Machine)
                {
                    return new JObject { ["Result"] = $"ERROR: backup is not from a {state.Machine}" };
                }
                pendingRestore = backup;
                restorePercent = 0;
                return new JObject { ["Result"] = "Started to restore backup" };
            }
            return Result("ERROR: unknown backup request");
        }

        private static JObject BackupState(int percent, string backupState)
        {
            return new JObject
            {
                ["Result"] = "Backup state",
                ["Data"] = new JObject { ["percent"] = percent, ["progress"] = percent, ["state"] = backupState, ["total"] = 100, ["error"] = "" }
            };
        }

        private static JObject Result(string result, JToken data = null)
        {
            var reply = new JObject { ["result"] = result };
            if (data != null)
            {
                reply["data"] = data;
            }
            return reply;
        }

        private static Dictionary<string, string> ParseQuery(string query)
        {
            return query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries)
                .Select(part => part.Split('=', 2))
                .ToDictionary(part => WebUtility.UrlDecode(part[0]), part => part.Length > 1 ? WebUtility.UrlDecode(part[1]) : null);
        }

        private static byte[] ReadBody(HttpListenerRequest request)
        {
            var body = new MemoryStream();
            request.InputStream.CopyTo(body);
            return body.ToArray();
        }
    }
}
