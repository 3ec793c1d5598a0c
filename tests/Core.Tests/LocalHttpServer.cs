/*
 * Runs a small HTTP server for tests on a free loopback port. The constructor starts an
 * HttpListener and a background loop that hands each request to the caller's handler and then
 * closes the response. Dispose closes the listener, which makes the pending GetContextAsync throw
 * and so ends the loop.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Synovia.Core.Tests
{
    /// <summary>
    /// Test helper: an HTTP listener on a free loopback port answering with the given handler.
    /// </summary>
    public sealed class LocalHttpServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public LocalHttpServer(Action<HttpListenerContext> handler)
        {
            // The port is probed and released before Start, so another process could take it in
            // between.
            Url = $"http://127.0.0.1:{FreePort()}/";
            listener.Prefixes.Add(Url);
            listener.Start();
            Task.Run(async () =>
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
                    handler(context);
                    // Closing after the handler returns ends the reply, so the client sees a
                    // complete body of whatever the handler wrote.
                    context.Response.Close();
                }
            });
        }

        public string Url { get; }

        /// <summary>
        /// A loopback port that nothing listens on.
        /// </summary>
        public static int FreePort()
        {
            // Port 0 lets the system pick an unused port, which is read back and then released.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint) probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
