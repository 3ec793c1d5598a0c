/*
 * Builds the list of maintenance actions shown on a tools page, picking them from the current
 * user's privileges and rebuilding the list whenever the language, the connection state or the
 * login changes. Each item pairs a label and button text with a command. Deleting all licences
 * asks for confirmation, shows progress while the feature installer removes them, then reports the
 * outcome. The admin-only items reset WiFi or remove usage privileges directly. Privileges are
 * read from the login utility at each rebuild and are not cached.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Synovia.Core.Connectivity;
using Synovia.Core.Features;
using Synovia.Core.Localization;
using Synovia.Core.Tasks;
using Synovia.Core.USB;
using Synovia.Core.WifiDirect;
using Synovia.Core.Login;
using Common.Logging;
using Xamarin.Forms;

namespace Synovia.MaintenanceTool.ViewModels
{
	public class ToolsViewModel : BaseViewModel
	{
		private static readonly ILog Log = LogManager.GetLogger<ToolsViewModel>();

		private readonly IConnectivity connectivity;
		private readonly IFeatureInstaller featureInstaller;
		private readonly IDialogService dialogService;
		private readonly ITranslationProvider translationProvider;
		private readonly ITaskFactory taskFactory;
		private readonly IWifiDirectConnection wifiDirectConnection;
		private readonly ILoginUtility loginUtility;

		public ToolsViewModel(IConnectivity connectivity, IFeatureInstaller featureInstaller, IDialogService dialogService, ITranslationProvider translationProvider, ITaskFactory taskFactory, IWifiDirectConnection wifiDirectConnection, ILoginUtility loginUtility, ILoginViewModel loginViewModel)
		{
			this.connectivity = connectivity;
			this.featureInstaller = featureInstaller;
			this.dialogService = dialogService;
			this.translationProvider = translationProvider;
			this.taskFactory = taskFactory;
			this.wifiDirectConnection = wifiDirectConnection;
			this.loginUtility = loginUtility;

			// The list is built once here so the page has items before any of the subscribed
			// events fires.
			ToolsPageItems = CreateToolsPageItems();

			// All three events share one handler, which replaces the whole list rather than
			// editing the existing one.
			translationProvider.LanguageChanged += UpdateToolsPageItems;
			connectivity.ConnectionStateChanged += UpdateToolsPageItems;
			loginViewModel.LoginSuccessful += UpdateToolsPageItems;
		}

		/// <summary>
		/// The auto-property's private setter raises no notification itself, so the explicit
		/// OnPropertyChanged call is what makes a bound view re-read the new list.
		/// </summary>
		private void UpdateToolsPageItems(object sender, EventArgs args)
		{
			ToolsPageItems = CreateToolsPageItems();
			OnPropertyChanged(nameof(ToolsPageItems));
		}

		public IEnumerable<ToolsPageItem> ToolsPageItems { get; private set; }

		/// <summary>
		/// Item order is fixed: licence deletion first, then the two reset entries. Example: a
		/// non-guest admin gets all three items, while a guest without admin rights gets an empty
		/// list.
		/// </summary>
		private IEnumerable<ToolsPageItem> CreateToolsPageItems()
		{
			var toolsPageItems = new List<ToolsPageItem>();
			if (!GuestPrivilege)
			{
				toolsPageItems.Add(
					new ToolsPageItem(translationProvider.Translate("DeleteAllLicensesLabel"),
						translationProvider.Translate("Delete"), DeleteAllLicensesCommand));
			}

			// This check is independent of the guest check, so a user who is both guest and admin
			// gets only the two reset items.
			if (AdminPrivilege)
			{
				toolsPageItems.Add(new ToolsPageItem("Reset wi-fi", "Reset", ResetWifiCommand));
				toolsPageItems.Add(new ToolsPageItem("Reset usage rights", "Reset", ResetPrivilegeCommand));
			}
			
			return toolsPageItems;
		}

		/// <summary>
		/// A new Command is created on every read, and the list is rebuilt on connection changes,
		/// so each rebuilt item gets a command whose CanExecute sees the current state. Deletion is
		/// enabled only when connected over WiFi Direct, the link the machine's licence API is on.
		/// </summary>
		private ICommand DeleteAllLicensesCommand => new Command(DeleteAllLicenses,
				() => (connectivity.ConnectionState == ConnectionState.Connected) && (connectivity.ConnectionType == ConnectionType.WifiDirect));
		private ICommand ResetWifiCommand => new Command(ResetWifi);
		private ICommand ResetPrivilegeCommand => new Command(ResetPrivilege);

		/// <summary>
		/// Raised whenever the deletion flow returns, including when the user cancels the
		/// confirmation or removal fails, so handlers cannot take it as proof that the licences are
		/// gone.
		/// </summary>
		public event EventHandler<EventArgs> LicensesDeleted;
		public bool AdminPrivilege { get { return loginUtility.CheckAdminPrivileges(); } }

		private bool GuestPrivilege { get { return loginUtility.CheckGuestPrivileges(); } }
		
		private void DeleteAllLicenses()
		{
			// The dialog calls in the flow return their results synchronously, so the whole flow
			// is started on a task from the injected factory instead of running inside the command
			// handler.
			taskFactory.StartNew(async () =>
			{
				await DeleteAllLicensesAsync().RethrowExceptions().ConfigureAwait(false);
				// Because of ConfigureAwait(false) above, this invocation is not marshalled back
				// to a captured synchronization context, so handlers may run on a background
				// thread.
				LicensesDeleted?.Invoke(this, EventArgs.Empty);
			});
		}

		private async Task DeleteAllLicensesAsync()
		{
			// If the user does not accept, nothing further happens, not even the progress dialog.
			if (DisplayConfirmationDialog())
			{
				DisplayProgressDialog();
				// Stays false unless RemoveAllLicensesAsync completes. Only
				// FeatureInstallationException is caught and logged, and that failure still
				// reaches the result dialog as a failed operation.
				bool success = false;
				try
				{
					await featureInstaller.RemoveAllLicensesAsync().ConfigureAwait(false);
					success = true;
				}
				catch (FeatureInstallationException e)
				{
					Log.Warn("Failed to remove installed licenses: " + e.Message);
				}

				// Runs after both a success and a caught failure, so the progress dialog is gone
				// before the result dialog opens.
				CloseProgressDialog();

				DisplayResultDialog(success);
			}
		}

		/// <summary>
		/// Success and failure differ in title, message and style, with failure using the orange
		/// style. Both offer only a Close button.
		/// </summary>
		private void DisplayResultDialog(bool success)
		{
			var settings = new DialogSettings
			{
				Title = translationProvider.Translate(success ? "OperationReady" : "OperationFailed"),
				Message = translationProvider.Translate(success ? "LicensesHaveBeenRemoved" : "ErrorRemovingLicenses"),
				PositiveButtonText = translationProvider.Translate("Close"),
				DialogStyle = success ? DialogStyle.Normal : DialogStyle.Orange
			};
			dialogService.DisplayDialog(settings);
		}

		private void CloseProgressDialog()
		{
			dialogService.CloseDialog();
		}

		private void DisplayProgressDialog()
		{
			dialogService.DisplayProgressDialog(translationProvider.Translate("RemovingLicenses"), translationProvider.Translate("OperationOngoing"));
		}

		private bool DisplayConfirmationDialog()
		{
			var settings = new DialogSettings
			{
				Title = translationProvider.Translate("DeleteAllLicensesDialogTitle"),
				Message = translationProvider.Translate("DeleteAllLicensesDialogMessage"),
				PositiveButtonText = translationProvider.Translate("Delete"),
				NegativeButtonText = translationProvider.Translate("Cancel")
			};
			return dialogService.DisplayDialog(settings).Accepted;
		}

		private void ResetWifi()
		{
			wifiDirectConnection.ResetWifi();
		}

		private void ResetPrivilege()
		{
			loginUtility.RemoveUsagePrivileges();
		}

	}
}
