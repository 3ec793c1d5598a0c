/*
 * Runs the phone side of the host info exchange. StartListening opens a fresh listener and
 * advertises its port to the group, then ReceiveHostInfoAsync accepts one connection and reads
 * lines from it. Under the Release protocol the first line is raised as a challenge. Reading then
 * waits until an event handler releases the semaphore carried in the event args, while
 * SendAuthenticationResponse writes the answer on the same connection. The client, listener and
 * writer are shared fields, so these calls must come in that order for a single connection;
 * CloseConnection ends it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Android.Net.Wifi.P2p;
using Android.OS;
using Common.Logging;
using Synovia.Core.Authentication;
using Synovia.Core.Connectivity;

namespace Synovia.Core.WifiDirect
{
    /// <summary>
    /// Receives the machine's host info once the WiFi Direct group is up. The phone listens on a
    /// TCP port that it advertises to the group as the DNS-SD service "_ict._tcp" (TXT "port");
    /// the machine connects and sends text lines: with the Release protocol first its challenge,
    /// which is answered with the authentication response, then the host info JSON.
    /// </summary>
    public class IctHostInfoReceiver : IIctHostInfoReceiver, IAuthenticationInterface
    {
        public const string ServiceType = "_ict._tcp";

        private static readonly ILog Log = LogManager.GetLogger<IctHostInfoReceiver>();
        private static readonly TimeSpan ReceiveTimeout = TimeSpan.FromSeconds(15);

        private readonly IIctHostInfoParser parser;
        private readonly WifiP2pManager manager;
        private readonly WifiP2pManager.Channel channel;
        private TcpListener listener;
        private TcpClient client;
        private StreamWriter writer;

        public IctHostInfoReceiver(IContextProvider contextProvider, IIctHostInfoParser parser)
        {
            this.parser = parser;
            manager = (WifiP2pManager) contextProvider.Context.GetSystemService(Android.Content.Context.WifiP2pService);
            channel = manager.Initialize(contextProvider.Context, Looper.MainLooper, null);
        }

        public event EventHandler<AuthenticationChallengeReceivedEventArgs> AuthenticationChallengeReceived;
        public event EventHandler<EventArgs> AuthenticationResponseSent;

        public void StartListening()
        {
            CloseConnection();
            // Port 0 lets the system choose a free port, which is read back from LocalEndpoint for
            // the TXT record.
            listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint) listener.LocalEndpoint).Port;
            manager.AddLocalService(channel, WifiP2pDnsSdServiceInfo.NewInstance("MaintenanceTool", ServiceType,
                new Dictionary<string, string> { ["port"] = port.ToString() }), null);
            Log.Debug($"Listening for host info on port {port}");
        }

        public async Task<IIctHostInfo> ReceiveHostInfoAsync(ConnectionProtocol version)
        {
            try
            {
                // One 15-second token bounds the accept and the line reads. On expiry it closes
                // the client and stops the listener, so a pending accept or read ends with an
                // error rather than waiting on.
                using (var timeout = new CancellationTokenSource(ReceiveTimeout))
                using (timeout.Token.Register(() => client?.Close()))
                using (timeout.Token.Register(() => listener?.Stop()))
                {
                    client = await listener.AcceptTcpClientAsync().ConfigureAwait(false);
                    var stream = client.GetStream();
                    var reader = new StreamReader(stream);
                    writer = new StreamWriter(stream) { AutoFlush = true };
                    if (version == ConnectionProtocol.Release)
                    {
                        // A stream that ends before the challenge line gives null, which is passed
                        // on as an empty challenge.
                        var challenge = new AuthenticationChallenge(await reader.ReadLineAsync().ConfigureAwait(false) ?? string.Empty);
                        // The semaphore starts at zero, so WaitAsync blocks until a handler
                        // releases it. With no handler attached, the wait runs out after its own
                        // 15 seconds and the method returns null.
                        var responseSent = new SemaphoreSlim(0);
                        AuthenticationChallengeReceived?.Invoke(this, new AuthenticationChallengeReceivedEventArgs(challenge, responseSent));
                        if (!await responseSent.WaitAsync(ReceiveTimeout).ConfigureAwait(false))
                        {
                            Log.Warn("Authentication response was not sent");
                            return null;
                        }
                    }
                    // Without the Release protocol, the first line is already the host info JSON.
                    return parser.ParseIctHostInfo(await reader.ReadLineAsync().ConfigureAwait(false));
                }
            }
            catch (Exception exception) when (exception is IOException || exception is SocketException ||
                                              exception is ObjectDisposedException || exception is ArgumentException)
            {
                Log.Warn($"Failed to receive host info: {exception.Message}");
                return null;
            }
        }

        public async Task SendAuthenticationResponse(AuthenticationResponse response)
        {
            // Writes to the current connection's writer; AutoFlush sends the line at once.
            await writer.WriteLineAsync(response.Data).ConfigureAwait(false);
            AuthenticationResponseSent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Can be called repeatedly, since fields that are already null are skipped.
        /// </summary>
        public void CloseConnection()
        {
            client?.Close();
            client = null;
            listener?.Stop();
            listener = null;
        }

        public void IctHostInfoReceiverOnConnectionLost(object sender, EventArgs e)
        {
            CloseConnection();
        }
    }
}
