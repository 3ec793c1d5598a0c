/*
 * Sends the licence endpoint's HTTP requests for feature management: uploading a feature package
 * with its licence, installing an upload by id, listing installed features and removing all
 * licences. Each raw response goes to the response parser for validation or parsing. An
 * HttpException in any method is rewrapped as a FeatureInstallationException, so callers handle
 * one failure type. The URL is rebuilt from the host address on each call, so a changed host
 * applies to the next request.
 */
using System;
using System.Collections.Generic;
using Common.Logging;
using Synovia.Core.Connectivity;
using Synovia.Core.Http;
using System.Threading.Tasks;

namespace Synovia.Core.Features
{
    public class FeatureInstallOperations : IFeatureInstallOperations
    {
        private static readonly ILog Log = LogManager.GetLogger<FeatureInstallOperations>();

        private readonly IHttpOperations httpOperations;
        private readonly IFeatureInstallationResponseParser responseParser;
        private readonly IHostAddress hostAddress;
        private readonly IConnectivity connectivity;

        private string FeatureUploadUrl => hostAddress.HostAddress + "/licence";

        public FeatureInstallOperations(IHttpOperations httpOperations, IHostAddress hostAddress,
            IFeatureInstallationResponseParser responseParser, IConnectivity connectivity)
        {
            this.httpOperations = httpOperations;
            this.hostAddress = hostAddress;
            this.responseParser = responseParser;
            this.connectivity = connectivity;
        }

        public async Task UploadFeatureAsync(IFeature feature, string uploadId)
        {
            Log.Debug("Uploading feature");

            // Both streams taken from the feature are disposed here once the upload finishes or
            // throws.
            using (var featureStream = feature.FeatureData)
            {
                using (var licenseStream = feature.LicenseData)
                {
                    string result;
                    try
                    {
                        result =
                            await
                            httpOperations.UploadFeatureAsync(FeatureUploadUrl, uploadId, feature.FeatureFileName,
                                featureStream, feature.LicenseFileName, licenseStream).ConfigureAwait(false);
                    }
                    catch (HttpException e)
                    {
                        throw new FeatureInstallationException("Feature upload failed: " + e.Message, e);
                    }

                    // Validation sits outside the catch; a rejected upload raises
                    // FeatureInstallationException from the parser itself.
                    responseParser.ValidateUploadResult(result);
                }
            }

            Log.Debug("Upload finished");
        }

        public async Task InstallFeatureAsync(string uploadId, Guid guid)
        {
            Log.Debug("Installing feature, upload ID: " + uploadId);

            try
            {
                // Example: upload id "abc" requests host + "/licence?install=abc", and the parser
                // then expects the reply to name that id and the licence guid.
                string result = await httpOperations.DownloadStringAsync(FeatureUploadUrl + "?install=" + uploadId).ConfigureAwait(false);
                // The parser's FeatureInstallationException passes through untouched, since only
                // HttpException is caught.
                responseParser.ValidateInstallResult(result, uploadId, guid);
            }
            catch (HttpException e)
            {
                throw new FeatureInstallationException("Download operation failed: " + e.Message, e);
            }

            Log.Debug("Installation finished");
        }

        public async Task<IEnumerable<IInstalledFeature>> GetInstalledFeaturesAsync()
        {
            // Without a connected WiFi Direct link this returns an empty list instead of
            // failing.
            IEnumerable<IInstalledFeature> installedFeatures = new IInstalledFeature[0];

            // Only a connected WiFi Direct link queries the server; any other connection type or
            // state skips the request and returns the empty array.
            if (connectivity.ConnectionState == ConnectionState.Connected &&
                connectivity.ConnectionType == ConnectionType.WifiDirect)
            {
                try
                {
                    string installedFeaturesResponse = await httpOperations.DownloadStringAsync(FeatureUploadUrl).ConfigureAwait(false);
                    installedFeatures = responseParser.ParseInstalledFeatures(installedFeaturesResponse);
                }
                catch (HttpException e)
                {
                    throw new FeatureInstallationException("Downloading license listing failed: " + e.Message, e);
                }
            }

            return installedFeatures;
        }

        public async Task RemoveAllLicensesAsync()
        {
            Log.Debug("Removing all installed licenses");

            try
            {
                // Uses the same endpoint with "?remove=all"; whether removal succeeded is judged
                // only from the response text by the parser.
                string result = await httpOperations.DownloadStringAsync(FeatureUploadUrl + "?remove=all").ConfigureAwait(false);
                responseParser.ValidateRemoveAllResult(result);
            }
            catch (HttpException e)
            {
                throw new FeatureInstallationException("Removing installed licenses failed: " + e.Message, e);
            }

            Log.Debug("All licenses removed");
        }
    }
}
