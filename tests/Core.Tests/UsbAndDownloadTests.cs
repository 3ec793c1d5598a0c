/*
 * Tests the USB accessory check and the background downloader. The accessory test accepts the two
 * exact manufacturer, model and version triples and rejects mixed or wrong-version ones and null.
 * The download test's server blocks each request until the test releases it. This lets a second
 * downloader attach to the running download by its id before any bytes arrive.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Hardware.Usb;
using Synovia.Core.Downloader;
using Synovia.Core.Storage;
using Synovia.Core.Tasks;
using Synovia.Core.USB;
using Xunit;

namespace Synovia.Core.Tests
{
    public class UsbAndDownloadTests
    {
        [Fact]
        public void AccessoryIsValidAcceptsEitherIdentityAndRefusesOthers()
        {
            Assert.True(UsbOperations.AccessoryIsValid(new UsbAccessory("Synovia", "MobileMaintenance", "1.0")));
            Assert.True(UsbOperations.AccessoryIsValid(new UsbAccessory("FTDI", "FTDIUARTDemo", "1.0")));
            // Manufacturer and model must come from the same accepted pair; mixing them fails, as
            // does another version.
            Assert.False(UsbOperations.AccessoryIsValid(new UsbAccessory("Synovia", "FTDIUARTDemo", "1.0")));
            Assert.False(UsbOperations.AccessoryIsValid(new UsbAccessory("Synovia", "MobileMaintenance", "2.0")));
            Assert.False(UsbOperations.AccessoryIsValid(null));
        }

        [Fact]
        public async Task BackgroundDownloaderSavesPackageSentWithCookieAndResumesById()
        {
            string receivedCookie = null;
            using var held = new ManualResetEventSlim();
            using var server = new LocalHttpServer(context =>
            {
                receivedCookie = context.Request.Headers["Cookie"];
                // Holds the reply for up to ten seconds until Set is called, so the first download
                // is still running when it is resumed.
                held.Wait(TimeSpan.FromSeconds(10));
                byte[] body = Encoding.ASCII.GetBytes("package bytes");
                context.Response.OutputStream.Write(body, 0, body.Length);
            });
            var contextProvider = new TestContextProvider();
            var item = new TestDownloadItem
            {
                Name = "update",
                PackageUrl = server.Url + "files/update.kbf",
                PackageDownloadPath = Path.Combine(Application.DataDirectory, "Packages", "update"),
                ReleaseNotes = "Notes"
            };
            var downloader = new BackgroundDownloader.BackgroundDownloader(new Tasks.TaskFactory(), contextProvider, new FileWriter());

            // Starts the download with the cookie and hands its id back through the out parameter.
            Assert.True(downloader.StartPackageDownload(item, "session=abc", out long id));
            // A new process resumes the download that is still running from its saved id.
            var resumed = new TestDownloadItem { Name = item.Name, PackageUrl = item.PackageUrl, PackageDownloadPath = item.PackageDownloadPath, DownloadId = id };
            var restarted = new BackgroundDownloader.BackgroundDownloader(new Tasks.TaskFactory(), contextProvider, new FileWriter());
            Assert.True(restarted.StartPackageDownload(resumed, "session=abc", out long resumedId));
            Assert.Equal(id, resumedId);
            held.Set();
            // Polls every 100 ms for up to 100 rounds, ten seconds, until the resumed item reports
            // Finished.
            for (int i = 0; i < 100 && resumed.DownloadState != DownloadState.Finished; i++)
            {
                await Task.Delay(100);
            }

            Assert.Equal(DownloadState.Finished, resumed.DownloadState);
            Assert.Equal("session=abc", receivedCookie);
            // The package is expected as firmware.kbf rather than under the URL's file name, and
            // the notes file is named from the item name.
            Assert.Equal("package bytes", File.ReadAllText(Path.Combine(item.PackageDownloadPath, "firmware.kbf")));
            Assert.Equal("Notes", File.ReadAllText(Path.Combine(item.PackageDownloadPath, "update-release_notes.txt")));
            // The first downloader also reports the shared id as successful.
            Assert.True(downloader.DownloadSuccessful(id));
        }
    }
}
