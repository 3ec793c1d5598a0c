/*
 * Exercises core services on their own: HttpOperations against an in-process HTTP server,
 * SettingsStorage and Identity over a test internal storage, PeriodicTask timing, and the Autofac
 * modules' registrations. The HTTP tests capture what the server received, such as the cookie
 * header and the multipart body, in locals set by the request handler. They assert on those locals
 * after the call returns. The last test builds a container from five modules plus a context
 * provider and checks the concrete type behind each service interface.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Synovia.Core.Http;
using Synovia.Core.IoT;
using Synovia.Core.PeriodicTask;
using Synovia.Core.Storage;
using Synovia.Core.Tasks;
using Xunit;

namespace Synovia.Core.Tests
{
    public class CoreServicesTests
    {
        /// <summary>
        /// xUnit creates a new instance of the test class for each test, so this instance is shared
        /// only by the calls within one test.
        /// </summary>
        private readonly HttpOperations http = new HttpOperations();

        [Fact]
        public async Task HttpOperationsSendsCookieAndRefusesFailures()
        {
            string cookie = null;
            using var server = new LocalHttpServer(context =>
            {
                cookie = context.Request.Headers["Cookie"];
                // Only the path /missing gets a 404. Every other path gets a 200, and both paths
                // write the same body.
                context.Response.StatusCode = context.Request.Url.AbsolutePath == "/missing" ? 404 : 200;
                context.Response.OutputStream.Write(Encoding.UTF8.GetBytes("body"));
            });

            // The trailing true makes a non-success status throw, as the calls below show; a 200
            // response passes either way.
            Assert.Equal("body", await http.DownloadStringAsync(server.Url + "ok", CancellationToken.None, "session=1", true));
            Assert.Equal("session=1", cookie);
            // Without the flag, a 404 still returns the body instead of throwing.
            Assert.Equal("body", await http.DownloadStringAsync(server.Url + "missing"));
            await Assert.ThrowsAsync<HttpException>(() => http.DownloadStringAsync(server.Url + "missing", CancellationToken.None, null, true));
            await Assert.ThrowsAsync<HttpException>(() => http.DownloadFileAsync(server.Url + "missing", CancellationToken.None, null, null, true));
            // A token that is already cancelled must surface as HttpException exactly, not as
            // OperationCanceledException.
            await Assert.ThrowsAsync<HttpException>(() => http.DownloadFileAsync(server.Url + "ok", new CancellationToken(true)));

            // The request goes to a port from FreePort rather than the server's port, and the
            // connection failure must also come back as HttpException.
            await Assert.ThrowsAsync<HttpException>(() => http.DownloadStringAsync($"http://127.0.0.1:{LocalHttpServer.FreePort()}/"));
        }

        [Fact]
        public async Task UploadFeatureSendsMultipartFields()
        {
            string body = null;
            using var server = new LocalHttpServer(context =>
            {
                body = new StreamReader(context.Request.InputStream).ReadToEnd();
                context.Response.OutputStream.Write(Encoding.UTF8.GetBytes("{\"result\":\"Licence upload success\"}"));
            });

            string reply = await http.UploadFeatureAsync(server.Url + "licence", "upload-7", "pulse.zip",
                new MemoryStream(Encoding.UTF8.GetBytes("PACKAGE")), "pulse.kbf", new MemoryStream(Encoding.UTF8.GetBytes("LICENCE")));

            Assert.Contains("Licence upload success", reply);
            // The patterns accept field names with or without quotes, and (.|\r\n)* lets the value
            // appear after line breaks.
            Assert.Matches("name=\"?uploadId\"?\r\n(.|\r\n)*upload-7", body);
            Assert.Matches("name=\"?feature\"?; filename=\"?pulse.zip\"?(.|\r\n)*PACKAGE", body);
            Assert.Matches("name=\"?licence\"?; filename=\"?pulse.kbf\"?(.|\r\n)*LICENCE", body);
        }

        [Fact]
        public void SettingsSurviveNewInstanceAndIdentityIsKept()
        {
            // Every SettingsStorage below is built over this one storage object, which is what
            // lets values outlive an instance.
            var storage = new TestInternalStorage();
            var settings = new SettingsStorage(storage);
            settings.SetValue(SettingsKey.DataStoreUrl, "http://store");
            settings.SetValue(SettingsKey.Admin, true);
            Guid guid = new Identity(settings).ApplicationGuid;

            var reloaded = new SettingsStorage(storage);

            Assert.Equal("http://store", reloaded.GetValue(SettingsKey.DataStoreUrl, "default"));
            Assert.True(reloaded.GetValue(SettingsKey.Admin, false));
            // A key that was never set returns the supplied default.
            Assert.False(reloaded.GetValue(SettingsKey.Guest, false));
            // The GUID must be the one created from the first settings instance, not a newly
            // generated one.
            Assert.Equal(guid, new Identity(reloaded).ApplicationGuid);
            reloaded.RemoveValue(SettingsKey.DataStoreUrl);
            // A third instance confirms that the removal reached the shared storage.
            Assert.Equal("default", new SettingsStorage(storage).GetValue(SettingsKey.DataStoreUrl, "default"));
        }

        [Fact]
        public async Task PeriodicTaskRunsRepeatedlyUntilStopped()
        {
            var task = new PeriodicTask.PeriodicTask();
            int runs = 0;
            // Interlocked is used because the callback may run on a different thread than the one
            // reading runs.
            task.Start(now => Interlocked.Increment(ref runs), TimeSpan.FromMilliseconds(20));
            // Polls up to 100 times, 20 ms apart, until at least three runs have been counted.
            for (int i = 0; i < 100 && runs < 3; i++)
            {
                await Task.Delay(20);
            }
            task.Stop();
            int stoppedAt = runs;
            await Task.Delay(150);

            Assert.True(stoppedAt >= 3);
            // At most one run is tolerated after Stop. More would mean the task kept firing during
            // the 150 ms wait.
            Assert.InRange(runs, stoppedAt, stoppedAt + 1);
        }

        [Fact]
        public void ModulesResolveTheirServices()
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule<HttpModule>();
            builder.RegisterModule<TaskModule>();
            builder.RegisterModule<PeriodicTaskModule>();
            builder.RegisterModule<StorageModule>();
            builder.RegisterModule<IoTModule>();
            builder.RegisterInstance(new TestContextProvider()).As<IContextProvider>();
            // Creating the container with using disposes it, along with the disposable components
            // it created, when the test ends.
            using var container = builder.Build();

            Assert.IsType<HttpOperations>(container.Resolve<IHttpOperations>());
            Assert.IsType<Tasks.TaskFactory>(container.Resolve<ITaskFactory>());
            Assert.IsType<PeriodicTask.PeriodicTask>(container.Resolve<IPeriodicTask>());
            Assert.IsType<SettingsStorage>(container.Resolve<ISettingsStorage>());
            Assert.IsType<InstalledLicensesStorage>(container.Resolve<IInstalledLicensesStorage>());
            Assert.IsType<FileWriter>(container.Resolve<IFileWriter>());
            Assert.IsType<InternalStorage>(container.Resolve<IInternalStorage>());
            Assert.IsType<OrderStorage>(container.Resolve<IOrderStorage>());
            Assert.IsType<BackupStorage>(container.Resolve<IBackupStorage>());
            Assert.IsType<CloudReportStorage>(container.Resolve<ICloudReportStorage>());
            Assert.IsType<ExternalStorage>(container.Resolve<IExternalStorage>());
            Assert.IsType<Identity>(container.Resolve<IIdentity>());
        }
    }
}
