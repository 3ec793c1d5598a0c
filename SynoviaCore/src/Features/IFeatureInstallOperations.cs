/*
 * Machine steps for features: upload under an id, install that upload with a guid, list the
 * installed features and remove all licenses.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Synovia.Core.Features
{
    public interface IFeatureInstallOperations
    {
        Task UploadFeatureAsync(IFeature feature, string uploadId);
        Task InstallFeatureAsync(String uploadId, Guid guid);
        Task<IEnumerable<IInstalledFeature>> GetInstalledFeaturesAsync();
        Task RemoveAllLicensesAsync();
    }
}
