/*
 * Checks that the translation provider switches and keeps the chosen language, and that the data
 * store order parser reads items and refuses bad input. Each test works against settings kept in a
 * fresh folder.
 */
using System;
using System.Globalization;
using System.IO;
using Android.App;
using Synovia.Core.Storage;
using Synovia.MaintenanceTool.DataStore;
using Synovia.MaintenanceTool.Localization;
using Xunit;

namespace Synovia.MaintenanceTool.Tests
{
    public class LocalizationAndOrderTests
    {
        /// <summary>
        /// Points the data directory at a new unique temporary folder on every call, so no saved
        /// language or value carries over between tests.
        /// </summary>
        private static SettingsStorage NewSettings()
        {
            Application.DataDirectory = Path.Combine(Path.GetTempPath(), "app-tests", Guid.NewGuid().ToString());
            var activity = new Activity();
            return new SettingsStorage(new InternalStorage(new ContextProvider(activity)));
        }

        [Fact]
        public void TranslationProviderSwitchesLanguage()
        {
            var settings = NewSettings();
            var provider = new TranslationProvider(settings);
            // Set before subscribing, so only the later switch is counted.
            provider.CurrentLanguage = new CultureInfo("en");
            int changes = 0;
            provider.LanguageChanged += (s, e) => changes++;

            Assert.Equal("Licences (3)", provider.Translate("LicensesButtonLabel", 3));
            // A regional culture is reduced to its language: de-AT becomes de, raises one
            // LanguageChanged and selects the German texts.
            provider.CurrentLanguage = new CultureInfo("de-AT");

            Assert.Equal("de", provider.CurrentLanguage.Name);
            Assert.Equal(1, changes);
            Assert.Equal("Lizenzen (3)", provider.Translate("LicensesButtonLabel", 3));
            Assert.Equal("Drahtvorschub", provider.Translate("WireFeeder"));
            // Unknown keys come back unchanged and an empty key gives an empty string. A new
            // provider on the same settings starts in German, so the choice is saved.
            Assert.Equal("NoSuchKey", provider.Translate("NoSuchKey"));
            Assert.Equal(string.Empty, provider.Translate(string.Empty));
            Assert.Equal("de", new TranslationProvider(settings).CurrentLanguage.Name);
        }

        [Fact]
        public void OrderParserReadsItemsAndRefusesBadInput()
        {
            var parser = new DataStoreOrderParser();

            var order = parser.ParseDataStoreOrder(@"{""items"": [
                {""type"": ""feature"", ""name"": ""Pulse"", ""packageUrl"": ""http://s/p.zip"", ""licenseUrl"": ""http://s/l.zip""},
                {""type"": ""firmware"", ""name"": ""Update"", ""packageUrl"": ""http://s/f.kbf"", ""licenseUrl"": ""http://s/fl.zip"", ""releaseNotes"": ""Fixes""}]}");

            Assert.Equal("Pulse", Assert.Single(order.FeatureOrders).Name);
            Assert.Equal("Fixes", Assert.Single(order.FirmwareOrders).ReleaseNotes);
            // Malformed JSON, an item without its URLs and null input all throw
            // DataStoreOrderException rather than returning a partial order.
            Assert.Throws<DataStoreOrderException>(() => parser.ParseDataStoreOrder("{not json"));
            Assert.Throws<DataStoreOrderException>(() => parser.ParseDataStoreOrder("{\"items\": [{\"type\": \"feature\", \"name\": \"No URLs\"}]}"));
            Assert.Throws<DataStoreOrderException>(() => parser.ParseDataStoreOrder(null));
        }
    }
}
