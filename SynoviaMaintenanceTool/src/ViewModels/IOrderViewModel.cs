/*
 * Declares an order view model: a timestamp and its feature view models, plus select and install
 * commands. It is disposable and extends the features-installation contract.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace Synovia.MaintenanceTool.ViewModels
{
    public interface IOrderViewModel : IFeaturesInstallationViewModel, IDisposable
    {
        DateTime Timestamp { get; }
        IEnumerable<IFeatureViewModel> Features { get; }

        ICommand Selected { get; }

        bool IsInstallable { get; }
        ICommand Install { get; }
    }
}
