/*
 * Declares a factory that creates a feature view model from its owning features list, a core
 * feature and a license count.
 */
using Synovia.Core.Features;

namespace Synovia.MaintenanceTool.ViewModels
{
    public interface IViewModelFactory
    {
        IFeatureViewModel CreateFeatureViewModel(IFeaturesListViewModel featuresListViewModel, IFeature feature, int licenseCount);
    }
}
