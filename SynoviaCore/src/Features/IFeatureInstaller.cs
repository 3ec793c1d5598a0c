/*
 * High-level feature installation with a progress listener for each feature. It installs one
 * feature or a batch, where a batch returns a list of features. It also lists installed features,
 * removes licenses and signals completion.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Synovia.Core.Features
{
    public interface IFeatureInstaller
    {
        Task<bool> InstallFeatureAsync(IFeature feature, IFeatureInstallationProgressListener listener);
        Task<IList<IFeature>> InstallFeaturesAsync(IEnumerable<System.Tuple<IFeature, IFeatureInstallationProgressListener>> features);
        Task<IEnumerable<IInstalledFeature>> GetInstalledFeaturesAsync();
        Task RemoveAllLicensesAsync();
        event System.EventHandler<System.EventArgs> FeatureInstallationComplete;
    }
}
