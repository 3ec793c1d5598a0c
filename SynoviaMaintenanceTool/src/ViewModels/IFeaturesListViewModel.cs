/*
 * Declares the view model for a features list. It exposes licenses grouped by a string key, the
 * installed features, an installable license count, a serial number, an install flag and commands,
 * and inherits property-change notification.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using DynamicData;
using DynamicData.Binding;
using Synovia.Core.Features;

namespace Synovia.MaintenanceTool.ViewModels
{
    public interface IFeaturesListViewModel : IFeaturesInstallationViewModel, INotifyPropertyChanged
    {
        ObservableCollection<Group<string, ILicenseViewModel>> LicensesGrouped { get; }
        /// <summary>
        /// An IObservableList from DynamicData, so consumers can subscribe to its changes as well
        /// as read the current items.
        /// </summary>
        IObservableList<IInstalledFeature> InstalledFeatures { get; }

        int InstallableLicenseCount { get; }
        string SerialNumber { get; }
        bool CanInstall { get; }

        void UnselectAll();

        ICommand CancelCommand { get; }
        ICommand InstallCommand { get; }
    }
}
