/*
 * Runs the data store order downloader against the session's cloud server in three cases: a fresh
 * order download, resuming an order saved in settings, and a download refused for a bad cookie.
 * Results are read back from the feature, firmware, order and settings storages the session
 * resolves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Cloud;
using Newtonsoft.Json;
using Synovia.Core.Storage;
using Synovia.MaintenanceTool.DataStore;
using Xunit;

namespace Synovia.MaintenanceTool.Tests
{
    public class DataStoreTests
    {
        /// <summary>
        /// Signs in to the store with Basic credentials and returns the session cookie as
        /// name=value. It takes the single Set-Cookie header and cuts it at its first semicolon, so
        /// "session=abc; Path=/" gives "session=abc". Single throws if the server sets no cookie or
        /// more than one.
        /// </summary>
        private static async Task<string> StoreSessionCookie(PhoneSession phone)
        {
            using var client = new HttpClient();
            var request = new HttpRequestMessage(HttpMethod.Get, phone.Phone.Cloud.DataStoreUrl + "?hemi=true&androidserial=app-1");
            request.Headers.Authorization = new AuthenticationHeaderValue("Basic",
                Convert.ToBase64String(Encoding.UTF8.GetBytes(CloudServer.StoreUser + ":" + CloudServer.StorePassword)));
            var response = await client.SendAsync(request);
            return response.Headers.GetValues("Set-Cookie").Single().Split(';')[0];
        }

        [Fact]
        public async Task OrderDownloadFillsStoragesAndOrders()
        {
            using var phone = new PhoneSession();
            var downloader = phone.Resolve<IDataStoreOrderDownloader>();

            await downloader.DownloadOrderAsync(phone.Phone.Cloud.DataStoreUrl + "/orders/1001_order.json", await StoreSessionCookie(phone));

            // One order fills three storages: the feature with its licence count, the firmware
            // with its notes and version, and the order record itself.
            Assert.Equal(OrderState.Finished, downloader.OrderState);
            var feature = Assert.Single(phone.Resolve<IFeatureStorage>().Features);
            Assert.Equal(7U, feature.FeatureId);
            Assert.Equal(2, feature.LicenseCount);
            var update = Assert.Single(phone.Resolve<IFirmwareStorage>().Firmwares);
            Assert.Equal("Improves arc ignition.", update.ReleaseNotes);
            Assert.Equal("1.13.0", update.DeviceUpdates.Single().SwVersion);
            Assert.Equal(7U, Assert.Single(phone.Resolve<IOrderStorage>().Orders.Items).Features.Single().FeatureId);
        }

        [Fact]
        public async Task SavedOrderResumesAndIsSavedAgainDuringTheResume()
        {
            using var phone = new PhoneSession();
            string cookie = await StoreSessionCookie(phone);
            using var client = new HttpClient();
            client.DefaultRequestHeaders.Add("Cookie", cookie);
            var order = phone.Resolve<IDataStoreOrderParser>().ParseDataStoreOrder(
                await client.GetStringAsync(phone.Phone.Cloud.DataStoreUrl + "/orders/1001_order.json"));
            var firmwareStorage = phone.Resolve<IFirmwareStorage>();
            var settings = phone.Resolve<ISettingsStorage>();
            // The saved description holds only the firmware items and the cookie, so resuming has
            // to rebuild the download from settings alone.
            settings.SetValue(SettingsKey.SavedDownload, JsonConvert.SerializeObject(new DataStoreOrderDownloader.SavedOrderDescription
            {
                FeatureOrders = new List<DataStoreOrderDownloader.DownloadItem<FeatureOrderItem>>(),
                FirmwareOrders = order.FirmwareOrders.Select(o => new DataStoreOrderDownloader.DownloadItem<FirmwareOrderItem>(o, firmwareStorage)).ToList(),
                CookieHeader = cookie
            }));
            var downloader = phone.Resolve<IDataStoreOrderDownloader>();
            string savedDuringResume = null;
            // Saving again while the resumed download runs must still write the order items and
            // the cookie, checked below through the stored text.
            downloader.OrderStateChanged += (s, e) =>
            {
                if (e.OrderState == OrderState.Downloading)
                {
                    downloader.SaveDownloadState();
                    savedDuringResume = settings.GetValue(SettingsKey.SavedDownload, string.Empty);
                }
            };

            await downloader.DownloadSavedOrderAsync();

            Assert.Contains("Power source 1.13", savedDuringResume);
            Assert.Contains(cookie, savedDuringResume);
            Assert.Equal(OrderState.Finished, downloader.OrderState);
            Assert.Single(firmwareStorage.Firmwares);
        }

        [Fact]
        public async Task WrongCookieFailsWithoutPartialFiles()
        {
            using var phone = new PhoneSession();
            var downloader = phone.Resolve<IDataStoreOrderDownloader>();

            // A forged cookie must fail the whole order and leave no feature, no order and no file
            // in the licence download folder; a missing folder counts as empty.
            await downloader.DownloadOrderAsync(phone.Phone.Cloud.DataStoreUrl + "/orders/1001_order.json", "session=forged");

            Assert.Equal(OrderState.Failed, downloader.OrderState);
            var features = phone.Resolve<IFeatureStorage>();
            Assert.Empty(features.Features);
            Assert.False(Directory.Exists(features.LicenseDownloadPath) && Directory.EnumerateFileSystemEntries(features.LicenseDownloadPath).Any());
            Assert.Empty(phone.Resolve<IOrderStorage>().Orders.Items);
        }
    }
}
