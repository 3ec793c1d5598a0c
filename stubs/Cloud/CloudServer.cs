// Stand-in for the cloud: one HTTP server on 127.0.0.1 (a free port) for the sign-in service
// (/auth), the usage-report endpoint (/reports) and the data store (/store).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Cloud
{
    public partial class CloudServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public CloudServer(string dataFolder = null)
        {
            DataFolder = dataFolder ?? AppContext.BaseDirectory;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint) probe.LocalEndpoint).Port;
            probe.Stop();
            Address = $"http://127.0.0.1:{port}";
            LoadUsers();
            listener.Prefixes.Add(Address + "/");
            listener.Start();
            Task.Run(ServeAsync);
        }

        public string Address { get; }

        /// <summary>
        /// The folder holding users.json (and the data store's catalogue).
        /// </summary>
        public string DataFolder { get; }

        public string SignInUrl => Address + "/auth";

        public string ReportUrl => Address + "/reports";

        public string DataStoreUrl => Address + "/store";

        /// <summary>
        /// Hook: the reports received, oldest first.
        /// </summary>
        public List<string> ReceivedReports { get; } = new List<string>();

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
            try
            {
                string path = context.Request.Url.AbsolutePath;
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                if (path.StartsWith("/auth/"))
                {
                    HandleSignIn(context, path.Substring("/auth".Length), body);
                }
                else if (path == "/reports" && context.Request.HttpMethod == "POST")
                {
                    lock (ReceivedReports)
                    {
                        ReceivedReports.Add(body);
                    }
                    Reply(context, 200, "{\"result\":\"Report received\"}");
                }
                else if (!HandleStore(context, path))
                {
                    Reply(context, 404, "{\"error\":\"not_found\"}");
                }
            }
            catch (Exception exception)
            {
                Reply(context, 500, "{\"error\":\"" + exception.Message.Replace("\"", "'") + "\"}");
            }
        }

        private static void Reply(HttpListenerContext context, int status, string body, string contentType = "application/json")
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            Reply(context, status, bytes, contentType);
        }

        private static void Reply(HttpListenerContext context, int status, byte[] bytes, string contentType)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
