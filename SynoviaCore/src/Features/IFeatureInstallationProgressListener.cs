/*
 * Receives installation state changes, with an optional error message.
 */
namespace Synovia.Core.Features
{
    public interface IFeatureInstallationProgressListener
    {
        void Report(FeatureInstallationState state, string errorMessage = null);
    }
}
