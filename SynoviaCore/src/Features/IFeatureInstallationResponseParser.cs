/*
 * Checks the machine's replies to upload, install and remove-all requests, with the install check
 * using the upload id and guid. It also parses lists of installed features.
 */
using System.Collections.Generic;

namespace Synovia.Core.Features
{
    public interface IFeatureInstallationResponseParser
    {
        void ValidateUploadResult(string response);
        void ValidateInstallResult(string response, string uploadId, System.Guid guid);
        void ValidateRemoveAllResult(string response);
        IEnumerable<IInstalledFeature> ParseInstalledFeatures(string response);
    }
}
