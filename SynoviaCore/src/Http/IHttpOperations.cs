using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Synovia.Core.Http
{
    /// <summary>
    /// Inside these methods mustSuccess=true turns an unsuccessful response into an HttpException.
    /// When it is false, failures come back as results.
    /// </summary>
    public interface IHttpOperations
    {
        /// <summary>
        ///     Download file from the given URL.
        /// </summary>
        /// <param name="url">URL of the file to download.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <param name="progress">Used to report downloading progress.</param>
        /// <param name="cookieHeader">Authentication cookies.</param>
        /// <param name="mustSuccess">Download must be successful, throw HttpException if not.</param>
        /// <returns>Awaitable task contaning the downloaded file as a stream.</returns>
        Task<FileDownloadResult> DownloadFileAsync(string url, CancellationToken cancellationToken, 
            IProgress<double> progress = null, string cookieHeader = null, bool mustSuccess = false);

        /// <summary>
        ///     Download string from the given URL.
        /// </summary>
        /// <param name="url">URL to download.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <param name="cookieHeader">Authentication cookies.</param>
        /// <param name="mustSuccess">Download must be successful, throw HttpException if not</param>
        /// <returns>Awaitable task contaning the downloaded string.</returns>
        Task<string> DownloadStringAsync(string url, CancellationToken cancellationToken = default, string cookieHeader = null,
            bool mustSuccess = false);

        /// <summary>
        /// Uploads a stream, optionally with extra headers.
        /// </summary>
        Task UploadFileAsync(string url, Stream data, CancellationToken cancellationToken, IDictionary<String,String> headers = null);

        /// <summary>
        ///     Upload a JSON string to a given URL.
        /// </summary>
        /// <param name="url">URL to upload to.</param>
        /// <param name="data">JSON data to upload.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <param name="headers">Optional headers to set.</param>
        Task UploadJsonAsync(string url, String data, CancellationToken cancellationToken, IDictionary<String,String> headers = null);

        /// <summary>
        /// Returns the machine's response body, which callers check for an error text.
        /// </summary>
        Task<string> UploadBackupAsync(string url, string data, CancellationToken cancellationToken, IDictionary<String, String> headers = null);

        /// <summary>
        ///     Upload firmware to the given URL.
        /// </summary>
        /// <param name="url">URL used to upload the firmware.</param>
        /// <param name="timestamp">Timestamp for the upload.</param>
        /// <param name="filename">Filename for the upload.</param>
        /// <param name="data">File to upload.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <param name="progress">Used to report uploading progress.</param>
        /// <returns>Awaitable task containing the result.</returns>
        Task<string> UploadFirmwareAsync(string url, int timestamp, string filename, Stream data, CancellationToken cancellationToken,
            IProgress<double> progress = null);

        /// <summary>
        /// Sends the feature file and its license file together under a single uploadId.
        /// </summary>
        Task<string> UploadFeatureAsync(string url, string uploadId, string featureFileName, Stream featureData, 
            string licenseFileName, Stream licenseData, CancellationToken cancellationToken = default);
    }
}
