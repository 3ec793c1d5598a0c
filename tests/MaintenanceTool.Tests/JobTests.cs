/*
 * Runs the app's jobs end to end through a PhoneSession as a user would: installing ordered
 * licences, firmware updates over Wi-Fi Direct and USB, backups, the error log, tools, settings
 * and language, password help, resuming a download after sleep, and usage reports. Most tests sign
 * in and connect through the session's helpers first. Results are read both from the screen text
 * and from the state the session's machine or cloud records.
 */
using System.Linq;
using System.Threading.Tasks;
using Synovia.Core.Login;
using Synovia.Core.Storage;
using Synovia.MaintenanceTool.DataStore;
using Xunit;

namespace Synovia.MaintenanceTool.Tests
{
    /// <summary>
    /// The app's jobs, each run from the phone host's screen as a user would.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Titles of the two data store orders in the store's list. Order 1001 brings a licence and
        /// the power source update, and order 1002 adds the wire feeder update the USB test relies
        /// on.
        /// </summary>
        private const string Order1001 = "Order 1001";
        private const string Order1002 = "Order 1002";

        [Fact]
        public async Task DataStoreOrderIsDownloadedAndInstalledFromOrders()
        {
            using var phone = new PhoneSession();
            await phone.SignIn("user@example.com", "user-pass");
            await phone.Connect();

            await phone.DownloadOrder(Order1001);
            Assert.Contains("<Orders (1)>", await phone.WaitFor("<Orders (1)>"));
            phone.Tap("<Orders (1)>");
            await phone.WaitFor("row:");
            // Taps the control one number past the order's row, which opens the order's contents.
            phone.Do($"tap {phone.RowOf("row:") + 1}");
            await phone.WaitFor("WisePulse");
            // Installing everything from the order must put exactly one licence on the machine,
            // checked against the machine's state rather than the screen.
            phone.Tap("<INSTALL ALL>");
            await phone.WaitFor("<BACK>");
            phone.Tap("<BACK>");

            Assert.Single(phone.Phone.Machine.State.InstalledLicences);
            phone.Do("back");
            await phone.WaitFor("<Licences");
            phone.Tap("<Licences");
            Assert.Contains("FEATURES", await phone.WaitFor("FEATURES"));
        }

        [Fact]
        public async Task LicenceIsSelectedInstalledAndShown()
        {
            using var phone = new PhoneSession();
            await phone.SignIn("user@example.com", "user-pass");
            await phone.Connect();
            await phone.DownloadOrder(Order1001);
            phone.Tap("<Licences");
            await phone.WaitFor("WisePulse");

            // One past the feature's row opens its details dialog, while the row's own number
            // selects it for INSTALL SELECTED.
            phone.Do($"tap {phone.RowOf("WisePulse") + 1}");
            Assert.Contains("Welding programs", await phone.WaitFor("DIALOG"));
            phone.Tap("<Close>");
            phone.Do($"tap {phone.RowOf("WisePulse")}");
            await phone.WaitFor("<INSTALL SELECTED>");
            phone.Tap("<INSTALL SELECTED>");
            Assert.Contains("WisePulse | Licence installed", await phone.WaitFor("Licence installed"));
            phone.Tap("<BACK>");

            Assert.Single(phone.Phone.Machine.State.InstalledLicences);
            string list = await phone.WaitFor("FEATURES");
            Assert.Contains("WisePulse | Pulse welding | 1", list);
            Assert.Contains("FEATURES", list);
        }

        [Fact]
        public async Task FirmwareUpdateOverWifiDirectEndsDone()
        {
            using var phone = new PhoneSession();
            await phone.SignIn("user@example.com", "user-pass");
            await phone.Connect();
            await phone.DownloadOrder(Order1001);

            // The update page shows the device's current version beside the one the update brings.
            // After UPDATE, up to 40 seconds are allowed, and the machine's state must then report
            // the new version.
            await phone.OpenUpdate("<Firmware updates (1)>", "Power source 1.13");
            string page = await phone.WaitFor("<UPDATE>");
            Assert.Contains("X8 Power Source 500 | S/N | PS-10021 | SW | 1.12.0 | ➔ | 1.13.0", page);
            phone.Tap("<UPDATE>");

            string done = await phone.WaitFor("UPDATE DONE", 40);
            Assert.Contains("X8 Power Source 500 | S/N | PS-10021 | SW | 1.13.0", done);
            Assert.Equal("1.13.0", phone.Phone.Machine.State.Devices.Single(d => d.Type == "PS").ApplicationVersion);
            phone.Tap("<OK>");
            // With the only update installed, the list has nothing left to offer.
            Assert.Contains("NO AVAILABLE UPDATES", await phone.WaitFor("NO AVAILABLE UPDATES"));
        }

        [Fact]
        public async Task FailedFirmwareUpdateStaysOnTopWhenTheLinkDropsInSleep()
        {
            using var phone = new PhoneSession();
            await phone.SignIn("user@example.com", "user-pass");
            await phone.Connect();
            await phone.DownloadOrder(Order1001);
            // Makes the power source refuse the update so the page ends in UPDATE FAILED.
            phone.Phone.Machine.State.Devices.Single(d => d.Type == "PS").UpdateFails = true;
            await phone.OpenUpdate("<Firmware updates (1)>", "Power source 1.13");
            await phone.WaitFor("<UPDATE>");
            phone.Tap("<UPDATE>");
            await phone.WaitFor("UPDATE FAILED", 40);

            // The link drops while the app sleeps: on resume the main page is rebuilt under the update.
            phone.Do("sleep");
            ((Android.Net.Wifi.WifiManager) Android.App.Application.Context.GetSystemService(Android.Content.Context.WifiService)).Disconnect();
            // Closing the connection-lost dialog must reveal the failed update's message rather
            // than the main page; only back returns to CONNECT.
            phone.Do("resume");
            await phone.WaitFor("Connection lost");
            Assert.Contains("UPDATE FAILED: UPDATE OF 1.1 ENDED AS UPDATEFAILED", phone.Tap("<Close>"));
            phone.Do("back");
            Assert.Contains("<CONNECT>", await phone.WaitFor("<CONNECT>"));
        }

        [Fact]
        public async Task FirmwareUpdateOpensWhenTheDeviceListingFails()
        {
            using var phone = new PhoneSession();
            await phone.SignIn("user@example.com", "user-pass");
            await phone.Connect();
            await phone.DownloadOrder(Order1001);
            // Disposing the machine's web API makes the device listing fail, yet the update page
            // must still open ready to update, with no device rows.
            phone.Phone.Machine.WebApi.Dispose();
            await phone.OpenUpdate("<Firmware updates (1)>", "Power source 1.13");
            string page = await phone.WaitFor("READY TO UPDATE");
            Assert.Contains("READY TO UPDATE", page);
            Assert.DoesNotContain("row:", page);
        }

        [Fact]
        public async Task FirmwareUpdateOfflineOverUsbAndDelete()
        {
            using var phone = new PhoneSession();
            await phone.SignIn("user@example.com", "user-pass");
            await phone.Connect();
            // Both orders are downloaded while connected, then the phone disconnects so the two
            // updates are browsed offline.
            await phone.DownloadOrder(Order1002);
            await phone.DownloadOrder(Order1001);
            phone.Tap("<DISCONNECT>");
            await phone.WaitFor("<CONNECT>");

            await phone.OpenUpdate("<Firmware updates (2)>", "Wire feeder 2.0");
            Assert.Contains("Wire feeder | SW | 2.0.0", await phone.WaitFor("INCLUDED UPDATES"));
            phone.Do("back");
            // Two past the power source row is its delete control, so afterwards only the wire
            // feeder update remains.
            phone.Do($"tap {phone.RowOf("Power source 1.13") + 2}");
            Assert.DoesNotContain("Power source 1.13", await phone.WaitFor("Wire feeder 2.0"));

            // After USB is plugged in, up to 30 seconds are allowed for the device list to show
            // serial numbers before the wire feeder update is chosen.
            phone.Do("usb in");
            await phone.WaitFor("S/N", 30);
            phone.Do($"tap {phone.RowOf("Wire feeder 2.0")}");
            await phone.WaitFor("<UPDATE>");
            phone.Tap("<UPDATE>");
            string done = await phone.WaitFor("UPDATE DONE", 40);
            Assert.Contains("X8 Wire Feeder | S/N | WF-20417 | SW | 2.0.0", done);
            phone.Do("usb out");
        }

        [Fact]
        public async Task BackupIsTakenNamedRestoredAndDeleted()
        {
            using var phone = new PhoneSession();
            await phone.SignIn("user@example.com", "user-pass");
            await phone.Connect();
            phone.Tap("<Backups (0)>");
            await phone.WaitFor("<New backup>");

            phone.Tap("<New backup>");
            await phone.WaitFor("DIALOG: Backup name");
            phone.Do($"type {phone.NumberOf("Backup name:")} Before summer");
            phone.Tap("<Create backup>");
            string list = await phone.WaitFor("Before summer");
            Assert.Contains("Before summer", list);
            // One past the backup's row gives an Operation ready dialog. Two past it opens the
            // backup's info page, where Restore must be enabled.
            phone.Do($"tap {phone.RowOf("Before summer") + 1}");
            Assert.Contains("Operation ready", await phone.WaitFor("Operation ready"));
            phone.Tap("<Close>");

            phone.Do($"tap {phone.RowOf("Before summer") + 2}");
            string info = await phone.WaitFor("Machine type: X8 MIG Welder");
            Assert.Contains("<Restore>", info);
            Assert.DoesNotContain("<Restore> (disabled)", info);
            // This control on the info page removes the backup, so the list no longer names it.
            phone.Tap("<ž>");
            Assert.DoesNotContain("Before summer", await phone.WaitFor("<New backup>"));
        }

        [Fact]
        public async Task ErrorLogShowsTheMachinesErrorsAndDetails()
        {
            using var phone = new PhoneSession();
            await phone.SignIn("user@example.com", "user-pass");
            await phone.Connect();
            Assert.Contains("X8 Power Source 500", await phone.WaitFor("X8 Power Source 500"));

            phone.Tap("<Errors>");
            string log = await phone.WaitFor("Wire feed motor overload");
            // Passing the log as the message prints the whole screen when the expected date text
            // is missing, since that text depends on how the date is formatted.
            Assert.True(log.Contains("5/3/2024"), log);
            Assert.Contains("12 Overheating", log);
            // Tapping an error's row opens a dialog with its advice and further details.
            phone.Do($"tap {phone.RowOf("5 Supply voltage low")}");
            string details = await phone.WaitFor("DIALOG");
            Assert.Contains("Check the mains supply and its fuses.", details);
            Assert.Contains("Normal", details);
        }

        [Fact]
        public async Task ToolsSettingsAndLanguage()
        {
            using var phone = new PhoneSession();
            // Signs in as admin because TOOLS only appears in an admin's menu.
            await phone.SignIn("admin@example.com", "admin-pass");
            await phone.Connect();
            phone.Do("menu");
            phone.Tap("TOOLS");
            await phone.WaitFor("<Delete>");
            phone.Tap("<Delete>");
            await phone.WaitFor("DIALOG");
            // Confirms the delete dialog by its control numbered 1, after which all licences are
            // reported removed.
            phone.Do("tap 1");
            Assert.Contains("All licences have been removed.", await phone.WaitFor("All licences have been removed."));
            phone.Tap("<Close>");
            phone.Do("back", "menu");
            phone.Tap("SETTINGS");
            await phone.WaitFor("DataStore URL");
            // Picking entry 2 of the DataStore URL list and leaving the page must store that URL
            // in settings.
            phone.Do($"pick {phone.NumberOf("DataStore URL")} 2", "back");
            Assert.Equal("http://widectest.vendor.example/",
                phone.Resolve<ISettingsStorage>().GetValue(SettingsKey.DataStoreUrl, ""));
            phone.Do("menu");
            phone.Tap("LANGUAGE");
            await phone.WaitFor("<Deutsch>");
            phone.Tap("<Deutsch>");
            Assert.Contains("<TRENNEN>", await phone.WaitFor("<TRENNEN>"));
            phone.Do("menu");
            // The language switch also renames the menu, so the tools entry is now found by its
            // German label.
            phone.Tap("WERKZEUGE");
            await phone.WaitFor("Reset usage rights");
            // One past the reset row performs the reset, after which the usage privilege check
            // fails.
            phone.Do($"tap {phone.RowOf("Reset usage rights") + 1}");
            Assert.False(phone.Resolve<ILoginUtility>().CheckUsagePrivileges());
        }

        [Fact]
        public async Task ForgotPasswordAndContactByEmail()
        {
            using var phone = new PhoneSession();
            // The reset request goes to whatever address is in the e-mail field, and contacting
            // support by country hands an e-mail intent to Android.
            phone.Do($"type {phone.NumberOf("E-mail:")} user@example.com");
            phone.Tap("<Forgot my password>");
            Assert.Contains("mails a password reset to user@example.com", await phone.WaitFor("password reset"));

            phone.Tap("<Contact support>");
            await phone.WaitFor("<Finland>");
            phone.Tap("<Finland>");
            Assert.Contains("android.intent.action.SEND message/rfc822 to", await phone.WaitFor("android.intent.action.SEND"));
        }

        [Fact]
        public async Task DownloadCancelledAndSleepDuringDownloadResumes()
        {
            using var phone = new PhoneSession();
            await phone.SignIn("user@example.com", "user-pass");
            phone.Tap("<Data store>");
            await phone.WaitFor(Order1001);
            phone.Tap(Order1001);
            await phone.WaitFor("<CANCEL>");
            phone.Tap("<CANCEL>");
            Assert.Contains("DOWNLOAD CANCELLED", await phone.WaitFor("DOWNLOAD CANCELLED"));
            phone.Tap("<BACK TO DATA STORE>");

            await phone.WaitFor(Order1001);
            phone.Tap(Order1001);
            var downloader = phone.Resolve<IDataStoreOrderDownloader>();
            // Polls every 20 ms for up to 2 seconds until the downloader is downloading and at
            // least one download has an id other than -1. This makes sure sleep saves an order
            // that is still in progress.
            for (int i = 0; i < 100 && !(downloader.OrderState == OrderState.Downloading && downloader.Downloads.Items.Any(d => d.DownloadId != -1)); i++)
            {
                await Task.Delay(20);
            }
            phone.Do("sleep");
            // Sleep must have written the saved download to settings; restart then resumes it
            // through to the finished page with the one firmware.
            Assert.NotEqual("", phone.Resolve<ISettingsStorage>().GetValue(SettingsKey.SavedDownload, ""));
            phone.Do("restart");
            Assert.Contains("DOWNLOAD FINISHED", await phone.WaitFor("DOWNLOAD FINISHED"));
            Assert.Equal(OrderState.Finished, phone.Resolve<IDataStoreOrderDownloader>().OrderState);
            Assert.Single(phone.Resolve<IFirmwareStorage>().Firmwares);
            phone.Tap("<BACK TO MAIN PAGE>");
            Assert.Contains("<Firmware updates (1)>", await phone.WaitFor("<Firmware updates (1)>"));
        }

        [Fact]
        public async Task UsageReportReachesTheCloudForUsersOnly()
        {
            using var guest = new PhoneSession();
            guest.Tap("<Guest mode>");
            await guest.WaitFor("<Firmware updates");
            // Gives the guest session half a second to send anything, after which the cloud must
            // still hold no reports.
            await Task.Delay(500);
            Assert.Empty(guest.Phone.Cloud.ReceivedReports);

            using var phone = new PhoneSession();
            await phone.SignIn("user@example.com", "user-pass");
            await phone.Connect();
            // Polls every 100 ms for up to 5 seconds until the cloud holds two reports. It then
            // expects one that names the OS and one that contains the given text.
            for (int i = 0; i < 50 && phone.Phone.Cloud.ReceivedReports.Count < 2; i++)
            {
                await Task.Delay(100);
            }
            Assert.Contains(phone.Phone.Cloud.ReceivedReports, r => r.Contains("\"os\":\"Android\""));
            Assert.Contains(phone.Phone.Cloud.ReceivedReports, r => r.Contains("FR-2018-0457"));
        }
    }
}
