// Part of the cloud stand-in: the data store web site. Its page (behind HTTP auth) lists the orders
// of catalogue.json and starts a session cookie; order files, licence zips and packages are served
// to that session only. Licences are KBF files made with the project's KbfWriter, bound to the
// machine's serial number or, for "boundTo": "app", to the app that opened the page.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using Synovia.Core.DeviceInfo;
using Synovia.Core.LicenseData;

namespace Cloud
{
    public partial class CloudServer
    {
        public const string StoreUser = "MaintenanceTool";
        public const string StorePassword = "<PASSWORD_PLACEHOLDER>";

        private readonly Dictionary<string, string> sessions = new Dictionary<string, string>();
        private JObject catalogue;

        private JObject Catalogue => catalogue ?? (catalogue = JObject.Parse(File.ReadAllText(Path.Combine(DataFolder, "catalogue.json"))));

        /// <summary>
        /// Serves the data store's pages and files; false for a path that is not the store's.
        /// </summary>
        private bool HandleStore(HttpListenerContext context, string path)
        {
            if (path == "/store")
            {
                StorePage(context);
                return true;
            }
            if (!path.StartsWith("/store/"))
            {
                return false;
            }
            string session = context.Request.Cookies["session"]?.Value;
            string appGuid;
            lock (sessions)
            {
                if (session == null || !sessions.TryGetValue(session, out appGuid))
                {
                    Reply(context, 403, "{\"error\":\"no data store session\"}");
                    return true;
                }
            }
            string[] parts = path.Split('/');
            if (parts.Length == 4 && parts[2] == "orders" && parts[3].EndsWith("_order.json"))
            {
                var order = FindOrder(parts[3].Substring(0, parts[3].Length - "_order.json".Length));
                if (order == null)
                {
                    Reply(context, 404, "{\"error\":\"no such order\"}");
                    return true;
                }
                Reply(context, 200, OrderFile(order).ToString());
                return true;
            }
            if (parts.Length == 6 && parts[2] == "files")
            {
                var item = FindOrder(parts[3])?["items"]?.FirstOrDefault(i => (string) i["name"] == Uri.UnescapeDataString(parts[4]));
                if (item == null)
                {
                    Reply(context, 404, "{\"error\":\"no such file\"}");
                    return true;
                }
                bool licence = parts[5] == "licence";
                string fileName = licence ? parts[3] + "_licence.zip" : (string) item["type"] == "feature" ? item["name"] + ".zip" : "update.kbf";
                context.Response.AddHeader("Content-Disposition", $"attachment; filename=\"{fileName}\"");
                Reply(context, 200, licence ? LicenceZip(parts[3], item, appGuid) : Package(item), "application/octet-stream");
                return true;
            }
            Reply(context, 404, "{\"error\":\"not_found\"}");
            return true;
        }

        private void StorePage(HttpListenerContext context)
        {
            string expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(StoreUser + ":" + StorePassword));
            if (context.Request.Headers["Authorization"] != expected)
            {
                context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"data store\"");
                Reply(context, 401, "<html><body>Sign in to the data store.</body></html>", "text/html");
                return;
            }
            string session = Guid.NewGuid().ToString("N");
            lock (sessions)
            {
                sessions[session] = context.Request.QueryString["androidserial"] ?? string.Empty;
            }
            context.Response.AppendCookie(new Cookie("session", session, "/"));
            var links = Catalogue["orders"].Select(o => $"<li><a href=\"/store/orders/{o["id"]}_order.json\">{WebUtility.HtmlEncode((string) o["name"])}</a></li>");
            Reply(context, 200, "<html><body><h1>Data store</h1><ul>" + string.Join("", links) + "</ul></body></html>", "text/html");
        }

        private JToken FindOrder(string id)
        {
            return Catalogue["orders"].FirstOrDefault(o => (string) o["id"] == id);
        }

        private JObject OrderFile(JToken order)
        {
            return new JObject
            {
                ["items"] = new JArray(order["items"].Select(item =>
                {
                    string files = $"{DataStoreUrl}/files/{order["id"]}/{Uri.EscapeDataString((string) item["name"])}";
                    return new JObject
                    {
                        ["type"] = item["type"],
                        ["name"] = item["name"],
                        ["packageUrl"] = files + ((string) item["type"] == "firmware" ? "/package.kbf" : "/package"),
                        ["licenseUrl"] = files + "/licence",
                        ["releaseNotes"] = item["releaseNotes"] ?? string.Empty
                    };
                }))
            };
        }

        /// <summary>
        /// A zip with one licence file per licence the item has.
        /// </summary>
        private byte[] LicenceZip(string orderId, JToken item, string appGuid)
        {
            bool toApp = (string) item["boundTo"] == "app";
            var type = toApp ? SerialNumberType.MaintenanceTool : SerialNumberType.WeldingMachine;
            string serialNumber = toApp ? appGuid : (string) Catalogue["machineSerialNumber"];
            int count = (int?) item["licences"] ?? 1;
            return LicenseFiles.Zip(Enumerable.Range(1, count).Select(n =>
            {
                var uuid = LicenceUuid(orderId, (string) item["name"], n);
                byte[] data = (string) item["type"] == "feature"
                    ? LicenseFiles.FeatureLicenseData(uuid, type, (uint) item["featureId"], (string) item["name"], (string) item["description"],
                        item["functions"].Select(f => (byte) f).ToArray(), item["timeFunctions"].Select(f => (byte) f).ToArray(),
                        item["curves"].Select(c => (uint) c).ToArray(), item["timeCurves"].Select(c => (uint) c).ToArray())
                    : LicenseFiles.FirmwareLicenseData(uuid, type, (string) item["name"], Updates(item).Select(u => (u.type, u.version, "")));
                return ($"{item["name"]}-{n}.kbf", LicenseFiles.LicenseKbf(serialNumber, (string) item["name"], data));
            }).ToArray());
        }

        private static byte[] Package(JToken item)
        {
            return (string) item["type"] == "feature"
                ? LicenseFiles.Zip(((string) item["name"] + ".pkg", Encoding.UTF8.GetBytes("Feature package " + item["name"])))
                : LicenseFiles.FirmwarePackage(Updates(item).ToArray());
        }

        private static IEnumerable<(string code, HemiDeviceType type, string version)> Updates(JToken item)
        {
            return item["updates"].Select(u => ((string) u["code"], Enum.Parse<HemiDeviceType>((string) u["type"]), (string) u["version"]));
        }

        /// <summary>
        /// The same licence of an order keeps its uuid, as a store's issued licence does.
        /// </summary>
        private static Guid LicenceUuid(string orderId, string itemName, int number)
        {
            using (var md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes($"{orderId}/{itemName}/{number}")));
            }
        }
    }
}
