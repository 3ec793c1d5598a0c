/*
 * Each public method builds a request through Get or Post and hands it to SendAsync with a reader
 * for the response, so logging, the status check and exception mapping happen in one place. The
 * mustSuccess flag chooses whether a non-success status throws or the body goes back for the
 * caller to judge. The plain file and JSON uploads require success, the backup, firmware and
 * feature uploads return the body whatever the status, and the downloads leave it to the caller.
 * One static HttpClient with a five-minute timeout serves all instances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Common.Logging;

namespace Synovia.Core.Http
{
    /// <summary>
    /// HTTP over HttpClient. Transport errors, timeouts and a cancelled token become
    /// HttpException.
    /// </summary>
    public class HttpOperations : IHttpOperations
    {
        private static readonly ILog Log = LogManager.GetLogger<HttpOperations>();

        private const int BufferSize = 16384;

        /// <summary>
        /// A timeout shows up as an OperationCanceledException, which SendAsync turns into
        /// HttpException.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromMinutes(5) };

        public async Task<FileDownloadResult> DownloadFileAsync(string url, CancellationToken cancellationToken,
            IProgress<double> progress = null, string cookieHeader = null, bool mustSuccess = false)
        {
            // The body is copied to memory inside the reader because SendAsync disposes the
            // response as soon as the reader returns.
            return await SendAsync(Get(url, cookieHeader), cancellationToken, mustSuccess, async response =>
            {
                long? length = response.Content.Headers.ContentLength;
                var content = new MemoryStream();
                using (var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                {
                    var buffer = new byte[BufferSize];
                    int read;
                    progress?.Report(0.0);
                    while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false)) > 0)
                    {
                        content.Write(buffer, 0, read);
                        // Progress is reported only when the server gives a positive
                        // Content-Length, e.g. 4096 of 16384 bytes reports 0.25; without it the
                        // listener sees only 0 and 1.
                        if (length > 0)
                        {
                            progress?.Report(Math.Min(1.0, content.Length / (double) length));
                        }
                    }
                    progress?.Report(1.0);
                }
                var disposition = response.Content.Headers.ContentDisposition;
                // The RFC 5987 FileNameStar is preferred and quotes are trimmed; with no name the
                // last URL segment is used, e.g. ".../files/pkg.bin" gives "pkg.bin".
                string fileName = (disposition?.FileNameStar ?? disposition?.FileName)?.Trim('"');
                return new FileDownloadResult
                {
                    Content = content.ToArray(),
                    FileName = string.IsNullOrEmpty(fileName) ? new Uri(url).Segments.Last() : fileName
                };
            }).ConfigureAwait(false);
        }

        public async Task<string> DownloadStringAsync(string url, CancellationToken cancellationToken = default,
            string cookieHeader = null, bool mustSuccess = false)
        {
            return await SendAsync(Get(url, cookieHeader), cancellationToken, mustSuccess, ReadBody).ConfigureAwait(false);
        }

        public async Task UploadFileAsync(string url, Stream data, CancellationToken cancellationToken,
            IDictionary<string, string> headers = null)
        {
            // Disposing the request disposes its StreamContent, which disposes the wrapped stream,
            // so the caller's stream is closed when the call ends.
            await SendAsync(Post(url, new StreamContent(data), headers), cancellationToken, true, ReadBody).ConfigureAwait(false);
        }

        public async Task UploadJsonAsync(string url, string data, CancellationToken cancellationToken,
            IDictionary<string, string> headers = null)
        {
            await SendAsync(Post(url, Json(data), headers), cancellationToken, true, ReadBody).ConfigureAwait(false);
        }

        public async Task<string> UploadBackupAsync(string url, string data, CancellationToken cancellationToken,
            IDictionary<string, string> headers = null)
        {
            // Returns the body even on an error status, so the caller can read the machine's
            // answer.
            return await SendAsync(Post(url, Json(data), headers), cancellationToken, false, ReadBody).ConfigureAwait(false);
        }

        /// <summary>
        /// Multipart fields: "timestamp" and the file as "file".
        /// </summary>
        public async Task<string> UploadFirmwareAsync(string url, int timestamp, string filename, Stream data,
            CancellationToken cancellationToken, IProgress<double> progress = null)
        {
            // Each Read of the wrapped stream reports position over length, e.g. 8192 of 32768
            // gives 0.25; ProgressStream reads inner.Position and inner.Length every time, so the
            // input must support both.
            var file = new ProgressStream(data);
            file.BytesRead += (sender, args) => progress?.Report(args.StreamLength > 0 ? args.StreamPosition / (double) args.StreamLength : 0.0);
            var content = new MultipartFormDataContent
            {
                { new StringContent(timestamp.ToString()), "timestamp" },
                { new StreamContent(file, BufferSize), "file", filename }
            };
            // Success is not required; FirmwareUpdateOperations judges the reply text.
            return await SendAsync(Post(url, content, null), cancellationToken, false, ReadBody).ConfigureAwait(false);
        }

        /// <summary>
        /// Multipart fields: "uploadId", the feature package as "feature" and its licence as
        /// "licence".
        /// </summary>
        public async Task<string> UploadFeatureAsync(string url, string uploadId, string featureFileName, Stream featureData,
            string licenseFileName, Stream licenseData, CancellationToken cancellationToken = default)
        {
            var content = new MultipartFormDataContent
            {
                { new StringContent(uploadId), "uploadId" },
                { new StreamContent(featureData), "feature", featureFileName },
                { new StreamContent(licenseData), "licence", licenseFileName }
            };
            return await SendAsync(Post(url, content, null), cancellationToken, false, ReadBody).ConfigureAwait(false);
        }

        /// <summary>
        /// The cookie is added without validation, so the value goes out exactly as given.
        /// </summary>
        private static HttpRequestMessage Get(string url, string cookieHeader)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            if (!string.IsNullOrEmpty(cookieHeader))
            {
                request.Headers.TryAddWithoutValidation("Cookie", cookieHeader);
            }
            return request;
        }

        /// <summary>
        /// A header the request refuses, such as Content-Type, is a content header and replaces the
        /// content's own value, e.g. the JSON content type set by Json.
        /// </summary>
        private static HttpRequestMessage Post(string url, HttpContent content, IDictionary<string, string> headers)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = content };
            foreach (var header in headers ?? new Dictionary<string, string>())
            {
                if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value))
                {
                    content.Headers.Remove(header.Key);
                    content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            return request;
        }

        private static StringContent Json(string data)
        {
            return new StringContent(data, Encoding.UTF8, "application/json");
        }

        private static Task<string> ReadBody(HttpResponseMessage response)
        {
            return response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// ResponseHeadersRead returns once the headers arrive, so read streams the body itself;
        /// the request and response are disposed when read completes, so read must be done with the
        /// content by then.
        /// </summary>
        private static async Task<T> SendAsync<T>(HttpRequestMessage request, CancellationToken cancellationToken,
            bool mustSuccess, Func<HttpResponseMessage, Task<T>> read)
        {
            string what = $"{request.Method} {request.RequestUri}";
            try
            {
                using (request)
                using (var response = await Client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false))
                {
                    Log.Debug($"{what}: {(int) response.StatusCode}");
                    // The status is checked before reading, so a refused call never reaches the
                    // reader.
                    if (mustSuccess && !response.IsSuccessStatusCode)
                    {
                        throw new HttpException($"{what} failed with status {(int) response.StatusCode} {response.ReasonPhrase}");
                    }
                    return await read(response).ConfigureAwait(false);
                }
            }
            catch (Exception exception) when (exception is HttpRequestException || exception is OperationCanceledException || exception is IOException)
            {
                // Transport errors, cancellation, timeouts and read IOExceptions become
                // HttpException naming the method and URL; the status HttpException and any other
                // exception pass through unchanged.
                throw new HttpException($"{what} failed: {exception.Message}", exception);
            }
        }

        /// <summary>
        /// Reports how far the wrapped stream has been read.
        /// </summary>
        private class ProgressStream : Stream
        {
            /// <summary>
            /// Read-only pass-through; writes and SetLength are refused.
            /// </summary>
            private readonly Stream inner;

            public ProgressStream(Stream inner)
            {
                this.inner = inner;
            }

            public event ProgressStreamReportDelegate BytesRead;

            public override int Read(byte[] buffer, int offset, int count)
            {
                int read = inner.Read(buffer, offset, count);
                // Reports after every read, including the final zero-byte read at the end of the
                // stream, so the last report is at full length.
                BytesRead?.Invoke(this, new ProgressStreamReportEventArgs(inner.Position, inner.Length));
                return read;
            }

            public override bool CanRead => true;
            public override bool CanSeek => inner.CanSeek;
            public override bool CanWrite => false;
            public override long Length => inner.Length;
            /// <summary>
            /// Position and Seek pass through, so the reported position follows any seek on the
            /// wrapped stream.
            /// </summary>
            public override long Position { get => inner.Position; set => inner.Position = value; }
            public override void Flush() => inner.Flush();
            public override long Seek(long offset, SeekOrigin origin) => inner.Seek(offset, origin);
            public override void SetLength(long value) => throw new NotSupportedException();
            public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        }
    }
}
