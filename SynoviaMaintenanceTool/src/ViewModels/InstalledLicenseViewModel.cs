/*
 * Shows an already installed license through ILicenseViewModel, where only the name passed to the
 * constructor varies and every other member returns a fixed value marking it installed, not
 * installable, unselected and without info.
 */
namespace Synovia.MaintenanceTool.ViewModels
{
    using System.Windows.Input;
    using Xamarin.Forms;

    public class InstalledLicenseViewModel : ILicenseViewModel
    {
        public InstalledLicenseViewModel(string licenseName) => Name = licenseName;

        public string Name { get; }

        public string Description => string.Empty;

        public int LicenseCount => 0;

        /// <summary>
        /// Each read builds a new Command with an empty action, so executing either command does
        /// nothing.
        /// </summary>
        public ICommand SelectedCommand => new Command(() => { });

        public ICommand InfoCommand => new Command(() => { });

        public bool IsInstalled => true;

        public bool IsInstallable => false;

        public bool IsSelected => false;

        public bool InfoAvailable => false;
    }
}
