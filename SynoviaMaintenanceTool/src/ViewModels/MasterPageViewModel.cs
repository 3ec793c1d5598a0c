/*
 * Builds the side-menu entries from the user's privileges and the device's ICT version, and raises
 * menu navigation and log-out requests. The list is rebuilt from scratch whenever the language,
 * the ICT version or the login result changes. Each rebuild also refreshes LogOutText. Selecting
 * an item raises NavigationRequested with that item's target. Logging out removes the stored
 * privileges, and the menu reflects the new rights on the next rebuild.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Synovia.Core.DeviceInfo;
using Synovia.Core.Localization;
using Synovia.Core.Login;
using Xamarin.Forms;

namespace Synovia.MaintenanceTool.ViewModels
{
    public class MasterPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Version comparison treats an unset revision as lower than 0. So a three-part value such
        /// as 1.25.22 counts as below this minimum.
        /// </summary>
        private static readonly Version MinimumIctVersionForLicenseRemoval = new Version("1.25.22.0");
        private readonly ITranslationProvider translationProvider;
        private readonly ILoginUtility loginUtility;
        private readonly IIctInfo ictInfo;

        public event EventHandler<MasterDetailNavigationRequestedEventArgs> NavigationRequested; 
        public event EventHandler<EventArgs> LogOutRequested;

        public IEnumerable<MasterPageItemViewModel> MasterPageItems { get; private set; }

        public string LogOutText { get; private set; }

        private bool AdminPrivilege => loginUtility.CheckAdminPrivileges();

        private bool GuestPrivilege => loginUtility.CheckGuestPrivileges();

        private Version IctVersion => ictInfo.IctVersion;

        private bool AllowDeleteLicenses => 
            IctVersion != null && IctVersion >= MinimumIctVersionForLicenseRemoval;

        /// <summary>
        /// Returns an empty string when there is no current application or it has no resources. A
        /// value that is not a string comes back as null.
        /// </summary>
        private string GetStringResource (string key)
        {
            var resources = Xamarin.Forms.Application.Current?.Resources;
            if (resources == null)
            {
                return string.Empty;
            }
            return resources[key] as string;
        }

        public ICommand LogOutCommand => new Command(LogOut);

        public MasterPageViewModel(
            ITranslationProvider translationProvider,
            ILoginUtility loginUtility,
            IIctInfo ictInfo,
            ILoginViewModel loginViewModel)
        {
            this.translationProvider = translationProvider;
            this.loginUtility = loginUtility;
            this.ictInfo = ictInfo;

            // Built once at construction using the privileges stored at that time.
            MasterPageItems = CreateItemViewModels();

            translationProvider.LanguageChanged += UpdateMasterPageItems;
            ictInfo.IctVersionChanged += UpdateMasterPageItems;
            // The login view model is used only for this subscription. Guest logins also raise
            // LoginSuccessful, so they rebuild the menu too.
            loginViewModel.LoginSuccessful += UpdateMasterPageItems;
        }

        /// <summary>
        /// Replaces the whole list rather than editing it, so bindings must re-read
        /// MasterPageItems.
        /// </summary>
        private void UpdateMasterPageItems(object sender, EventArgs eventArgs)
        {
            MasterPageItems = CreateItemViewModels();
            OnPropertyChanged(nameof(MasterPageItems));
            OnPropertyChanged(nameof(LogOutText));
        }

        private IEnumerable<MasterPageItemViewModel> CreateItemViewModels()
        {
            // A side effect of the rebuild. This is why UpdateMasterPageItems raises LogOutText
            // after calling this method.
            LogOutText = translationProvider.Translate("LogOut").ToUpper();

            List<MasterPageItemViewModel> items = new List<MasterPageItemViewModel>
            {
                new MasterPageItemViewModel
                {
                    Title = translationProvider.Translate("Language"),
                    Symbol = GetStringResource("LanguageSymbol"),
                    Target = MasterDetailNavigationTarget.LanguagePage
                }
            };

            // Checked before admin rights, so a guest gets only Language even when the admin flag
            // is also set.
            if (GuestPrivilege)
            {
                return items;
            }

            // Inserted at index 0, which gives admins the order Settings, Language, Tools.
            if (AdminPrivilege)
            {
                items.Insert(0, new MasterPageItemViewModel
                {
                    Title = translationProvider.Translate("Settings"),
                    Symbol = GetStringResource("SettingsSymbol"),
                    Target = MasterDetailNavigationTarget.SettingsPage
                });
            }

            // Non-admins get Tools only when the ICT version is high enough. Their menu is then
            // Language, Tools.
            if (AdminPrivilege || AllowDeleteLicenses)
            {
                items.Add(new MasterPageItemViewModel
                {
                    Title = translationProvider.Translate("Tools"),
                    Symbol = GetStringResource("ToolsSymbol"),
                    Target = MasterDetailNavigationTarget.ToolsPage
                });
            }

            return items;
        }

        /// <summary>
        /// A null selection raises no event.
        /// </summary>
        public void OnItemSelected(MasterPageItemViewModel itemViewModel)
        {
            if (itemViewModel != null)
            {
                NavigationRequested?.Invoke(this, new MasterDetailNavigationRequestedEventArgs(itemViewModel.Target));
            }
        }

        /// <summary>
        /// The menu is not rebuilt here. It keeps its entries until the next rebuild event.
        /// </summary>
        private void LogOut() 
        {
            loginUtility?.RemoveUsagePrivileges();
            LogOutRequested?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// A plain data holder for one menu row. Its properties raise no change notifications.
    /// </summary>
    public class MasterPageItemViewModel : BaseViewModel
    {
        public string Title { get; set; }
        public string Symbol { get; set; }

        public MasterDetailNavigationTarget Target { get; set; }

        public MasterPageItemViewModel()
        {
        }
    }

    public class MasterDetailNavigationRequestedEventArgs
    {
        public MasterDetailNavigationRequestedEventArgs(MasterDetailNavigationTarget target)
        {
            Target = target;
        }

        public MasterDetailNavigationTarget Target { get; }
    }
}
