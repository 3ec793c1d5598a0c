/*
 * Contract exposing the installable features, whether an installation is running, and the
 * INavigation for the page.
 */
using Synovia.Core.Features;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Synovia.MaintenanceTool.ViewModels
{
    public interface IFeaturesInstallationViewModel
    {
        IEnumerable<IFeatureViewModel> InstallableFeatures { get; }
        bool IsInstalling { get; }
        INavigation Navigation { get; }
    }
}
