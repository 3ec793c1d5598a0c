// Part of the welding-system stand-in: the firmware update over the web API (/update). The uploaded
// package is read with the project's KbfParser; each activated device walks through the
// UpdateTargetStatus steps, one step per state request, and takes its image's version when ready.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Synovia.Core.FirmwareUpdate;
using Synovia.Core.Kbf;

namespace Machine
{
    public partial class WebApi
    {
        private List<IKbfFirmware> uploadedImages;
        private string uploadTimestamp;
        private bool initialized;
        private bool updateStarted;
        private readonly List<Target> targets = new List<Target>();

        private JToken Update(string method, Dictionary<string, string> query, byte[] body, string contentType)
        {
            if (method == "POST")
            {
                var fields = Multipart.Parse(body, contentType);
                if (!fields.TryGetValue("timestamp", out var timestamp) || !fields.TryGetValue("file", out var file))
                {
                    return Result("ERROR: upload needs timestamp and file");
                }
                try
                {
                    uploadedImages = new KbfParser().ParseUpdateFile(new MemoryStream(file.Data), file.FileName).ToList();
                }
                catch (KbfException exception)
                {
                    return Result("ERROR: invalid update package: " + exception.Message);
                }
                uploadTimestamp = timestamp.Text;
                initialized = false;
                return Result("Firmware upload success");
            }
            if (query.TryGetValue("init", out string init))
            {
                if (uploadedImages == null || init != uploadTimestamp)
                {
                    return Result("ERROR: no upload with timestamp " + init);
                }
                initialized = true;
                updateStarted = false;
                targets.Clear();
                return Result("Update initialized: " + init);
            }
            if (query.TryGetValue("activate", out string id))
            {
                var device = state.Devices.FirstOrDefault(d => d.Id == id);
                var image = uploadedImages?.FirstOrDefault(i => device != null && (byte) i.DeviceType == (byte) device.DeviceType);
                if (!initialized || image == null)
                {
                    return Result("ERROR: nothing to update on " + id);
                }
                targets.Add(new Target { Device = device, Image = image, Status = UpdateTargetStatus.Activated });
                return Result("Activated update target: " + id);
            }
            if (query.ContainsKey("start"))
            {
                if (targets.Count == 0)
                {
                    return Result("ERROR: no activated targets");
                }
                updateStarted = true;
                return Result("Update started");
            }
            if (query.ContainsKey("state"))
            {
                if (updateStarted)
                {
                    targets.ForEach(Advance);
                }
                return Result("Update state", new JObject
                {
                    ["busy"] = updateStarted && targets.Any(t => t.Status != UpdateTargetStatus.UpdateVerified && t.Status != UpdateTargetStatus.UpdateFailed),
                    ["targets"] = new JArray(targets.Select(t => new JObject
                    {
                        ["id"] = t.Device.Id, ["deviceName"] = t.Device.Model, ["lastFirmware"] = t.Device.ApplicationVersion,
                        ["progress"] = t.Progress, ["serialNumber"] = t.Device.SerialNumber, ["status"] = (int) t.Status
                    }))
                });
            }
            if (query.ContainsKey("reboot"))
            {
                uploadedImages = null;
                initialized = false;
                updateStarted = false;
                targets.Clear();
                return Result("Rebooting");
            }
            return Result("ERROR: unknown update request");
        }

        private static void Advance(Target target)
        {
            switch (target.Status)
            {
                case UpdateTargetStatus.Activated:
                    target.Status = UpdateTargetStatus.UnderUpdate;
                    target.Progress = 25;
                    break;
                case UpdateTargetStatus.UnderUpdate:
                    target.Status = UpdateTargetStatus.ImageTransmitted;
                    target.Progress = 50;
                    break;
                case UpdateTargetStatus.ImageTransmitted:
                    target.Status = target.Device.UpdateFails ? UpdateTargetStatus.UpdateFailed : UpdateTargetStatus.ImageUpdated;
                    target.Progress = 75;
                    break;
                case UpdateTargetStatus.ImageUpdated:
                    target.Status = UpdateTargetStatus.UpdateReady;
                    target.Progress = 90;
                    target.Device.ApplicationVersion = target.Image.Version;
                    break;
                case UpdateTargetStatus.UpdateReady:
                    target.Status = UpdateTargetStatus.UpdateVerified;
                    target.Progress = 100;
                    break;
            }
        }

        private class Target
        {
            public MachineState.Device Device;
            public IKbfFirmware Image;
            public UpdateTargetStatus Status;
            public int Progress;
        }
    }
}
