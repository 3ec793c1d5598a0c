// Part of the welding-system stand-in: the machine as a WiFi Direct peer. With the right WPS PIN it
// forms a group, connects to the host-info service the phone advertises, sends its challenge, checks
// the answer with the project's AuthenticationResponse and then sends its host info (its web API).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using Android.Net.Wifi.P2p;
using Newtonsoft.Json.Linq;
using Synovia.Core.Authentication;

namespace Machine
{
    public class WifiDirectPeer : IWifiP2pPeer
    {
        private readonly MachineState state;
        private readonly WebApi webApi;
        private TcpClient link;

        public WifiDirectPeer(MachineState state, WebApi webApi)
        {
            this.state = state;
            this.webApi = webApi;
        }

        public string DeviceName => state.SerialNumber;

        public string DeviceAddress => "02:00:" + string.Join(":", state.SerialNumber.PadLeft(8, '0').TakeLast(8).Chunk(2).Select(c => new string(c)));

        /// <summary>
        /// The profile whose response the machine accepts.
        /// </summary>
        public string AcceptedProfile { get; set; } = "MobileMaintenance";

        public bool Connect(string pin, IEnumerable<IDictionary<string, string>> phoneServices)
        {
            var service = phoneServices.FirstOrDefault(s => s["type"] == "_ict._tcp");
            if (pin != state.WpsPin || service == null || !int.TryParse(service["port"], out int port))
            {
                return false;
            }
            Task.Run(() => SendHostInfo(port));
            return true;
        }

        public void Disconnect()
        {
            link?.Close();
        }

        private void SendHostInfo(int port)
        {
            try
            {
                link = new TcpClient("127.0.0.1", port);
                var stream = link.GetStream();
                var reader = new StreamReader(stream);
                var writer = new StreamWriter(stream) { AutoFlush = true };
                var challenge = new AuthenticationChallenge($"Linux,4.9,ICT,{Guid.NewGuid():N}");
                writer.WriteLine(challenge.Data);
                string expected = AuthenticationResponse.CreateResponse(challenge, AcceptedProfile).Data;
                if (reader.ReadLine() != expected)
                {
                    writer.WriteLine("ERROR: authentication failed");
                    return;
                }
                writer.WriteLine(new JObject
                {
                    ["ipAddress"] = new Uri(webApi.Address).Authority,
                    ["macAddress"] = DeviceAddress,
                    ["name"] = state.SerialNumber
                }.ToString(Newtonsoft.Json.Formatting.None));
            }
            catch (Exception exception) when (exception is IOException || exception is SocketException)
            {
                Android.Util.Log.Warn("Machine", $"Host-info link failed: {exception.Message}");
            }
        }
    }
}
