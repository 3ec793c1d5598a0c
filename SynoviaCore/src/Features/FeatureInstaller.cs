/*
 * Installs feature packages in two server steps: an upload under a fresh GUID, then an install by
 * that id. Progress goes to an optional listener. On success the feature is removed from local
 * storage and FeatureInstallationComplete is raised; a FeatureInstallationException is reported as
 * Failed and turned into a false result. The batch method installs features one after another and
 * returns those that succeeded, while listing and removing licences pass straight through to the
 * operations.
 */
using Autofac;
using Common.Logging;
using Synovia.Core.Http;
using Synovia.Core.Storage;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Synovia.Core.Features
{   
    public class FeatureInstaller : IFeatureInstaller
    {
        private static readonly ILog Log = LogManager.GetLogger<FeatureInstaller>();

        public event EventHandler<EventArgs> FeatureInstallationComplete;

        private readonly IFeatureInstallOperations operations;
        private readonly IFeatureStorage featureStorage;

        public FeatureInstaller(IFeatureInstallOperations operations, IFeatureStorage featureStorage)
        {
            this.operations = operations;
            this.featureStorage = featureStorage;
        }

        public async Task<bool> InstallFeatureAsync(IFeature feature, IFeatureInstallationProgressListener listener)
        {
            var success = false;

            // A fresh id for each attempt ties the install request to this upload; the same string
            // goes to both calls.
            var uploadId = Guid.NewGuid();

            Log.Debug(
                $"Feature installation requested: {feature.FeatureFileName}, upload ID: {uploadId}");

            try
            {
                listener?.Report(FeatureInstallationState.Uploading);
                await operations.UploadFeatureAsync(feature, uploadId.ToString()).ConfigureAwait(false);
                listener?.Report(FeatureInstallationState.Installing);
                await operations.InstallFeatureAsync(uploadId.ToString(), feature.InstallLicense.Uuid).ConfigureAwait(false);
                listener?.Report(FeatureInstallationState.Ready);				
				// The feature leaves storage only after the server has confirmed installation, so
				// a failure at any earlier step leaves it stored.
				featureStorage.RemoveFeature(feature);
                Log.Debug("Feature installation complete");

                FeatureInstallationComplete?.Invoke(this, EventArgs.Empty);
                success = true;
            }
            catch (FeatureInstallationException e)
            {
                Log.Warn($"Feature installation failed: {e.Message}");
                listener?.Report(FeatureInstallationState.Failed, e.Message);
            }

            return success;
        }

        public async Task<IList<IFeature>> InstallFeaturesAsync(IEnumerable<Tuple<IFeature, IFeatureInstallationProgressListener>> features)
        {
            var installedFeatures = new List<IFeature>();

            foreach (var featureAndListener in features)
            {
                var feature = featureAndListener.Item1;
                var listener = featureAndListener.Item2;

                // Installs run sequentially, and a failed feature is left out of the result
                // without stopping the rest of the batch.
                if (await InstallFeatureAsync(feature, listener))
                {
                    installedFeatures.Add(feature);
                }
            }

            return installedFeatures;
        }

        public async Task<IEnumerable<IInstalledFeature>> GetInstalledFeaturesAsync()
        {
            return await operations.GetInstalledFeaturesAsync().ConfigureAwait(false);
        }

        public async Task RemoveAllLicensesAsync()
        {
            await operations.RemoveAllLicensesAsync().ConfigureAwait(false);
        }
    }
}
