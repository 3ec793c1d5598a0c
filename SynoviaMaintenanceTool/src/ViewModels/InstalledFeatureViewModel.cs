/*
 * Presents a feature already installed on the machine through the same IFeatureViewModel interface
 * as installable ones, but fixed as installed, never installable and never selected. It exposes
 * the installed feature's name, description and item names along with a given license count, and
 * shows its info dialog on request.
 */
using Synovia.Core.Features;
using Synovia.Core.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Synovia.MaintenanceTool.ViewModels
{
    public class InstalledFeatureViewModel : BaseViewModel, IFeatureViewModel
    {
        private readonly IInstalledFeature feature;

        public InstalledFeatureViewModel(IInstalledFeature feature, IDialogService dialogService, ITaskFactory taskFactory, int licenseCount)
        {
            this.feature = feature;
            DialogService = dialogService;
            TaskFactory = taskFactory;
            LicenseCount = licenseCount;
        }

        public IDialogService DialogService { get; }

        /// <summary>
        /// An installed feature is on the machine, not a stored one.
        /// </summary>
        public IFeature Feature => null;

        public string Name => feature.FeatureName;

        public string Description => feature.Description;

        public int LicenseCount { get; }

        /// <summary>
        /// Selection has no effect for installed features, so the command does nothing.
        /// </summary>
        public ICommand SelectedCommand =>
            new Command(() =>
            {
                // noop
            });

        public ICommand InfoCommand =>
            new Command(DisplayInfoDialog);

        public bool IsInstalled => true;

        public bool IsInstallable => false;

        public bool IsSelected => false;

        public bool InfoAvailable => true;

        private void DisplayInfoDialog()
        {
            // Started through the task factory so the command returns without waiting for the
            // dialog.
            TaskFactory.StartNew(() => { DialogService.DisplayFeatureInfoDialog(this); });
        }

        public ITaskFactory TaskFactory { get; }

        /// <summary>
        /// Item names are projected lazily from the installed feature.
        /// </summary>
        public IEnumerable<string> TimeCurves => feature.TimeCurves.Select(x => x.Name);

        public IEnumerable<string> Curves => feature.Curves.Select(x => x.Name);

        public IEnumerable<string> Functions => feature.Functions.Select(x => x.Name);

        public IEnumerable<string> TimeFunctions => feature.TimeFunctions.Select(x => x.Name);

        /// <summary>
        /// Nothing to clear and nothing to release, as selection is fixed and no subscriptions are
        /// held.
        /// </summary>
        public void Unselect() { }

        public event EventHandler<EventArgs> IsSelectedChanged;
        public event EventHandler<EventArgs> IsInstallableChanged;
        public void Dispose() { }
    }
}
