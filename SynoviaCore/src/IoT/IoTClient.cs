/*
 * Sends a JSON string to the report URL. The URL is read from settings on every call, so a changed
 * URL applies to the next publish, and the upload cannot be cancelled.
 */
using System.Threading;
using System.Threading.Tasks;
using Synovia.Core.Http;
using Synovia.Core.Storage;

namespace Synovia.Core.IoT
{
    /// <summary>
    /// Publishes JSON reports to the report endpoint kept in SettingsKey.ReportUrl.
    /// </summary>
    public class IoTClient : IIoTClient
    {
        private readonly IHttpOperations httpOperations;
        private readonly ISettingsStorage settingsStorage;

        public IoTClient(IHttpOperations httpOperations, ISettingsStorage settingsStorage)
        {
            this.httpOperations = httpOperations;
            this.settingsStorage = settingsStorage;
        }

        public Task PublishAsync(string content)
        {
            // A missing URL setting gives an empty string, which is passed on to the upload as is.
            return httpOperations.UploadJsonAsync(settingsStorage.GetValue(SettingsKey.ReportUrl, string.Empty), content, CancellationToken.None);
        }
    }
}
