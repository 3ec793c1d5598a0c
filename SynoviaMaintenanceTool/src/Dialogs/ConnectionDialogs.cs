/*
 * Shows the dialogs of a connection in response to connectivity events. It subscribes in the
 * constructor, so dialogs appear from the moment an instance exists. A request shows attempt 1,
 * and each attempt change redraws the connecting dialog with its new number. Failures, failed
 * reconnects and lost connections first close whatever dialog is open, then show an error dialog
 * with a single Close button. The Cancel button of the connecting dialog calls ReleaseConnection
 * directly.
 */
using System;
using Synovia.Core.Connectivity;
using Synovia.Core.Localization;
using Synovia.Core.Tasks;

namespace Synovia.MaintenanceTool.Dialogs
{
    /// <summary>
    /// The dialogs of a WiFi Direct connection: connecting (with its attempt; cancel releases the
    /// connection), failed, failed to reconnect after an update, and lost.
    /// </summary>
    public class ConnectionDialogs : IConnectionDialogs
    {
        private readonly IConnectivity connectivity;
        private readonly IDialogService dialogService;
        private readonly ITranslationProvider translationProvider;
        private readonly ITaskFactory taskFactory;

        public ConnectionDialogs(IConnectivity connectivity, IDialogService dialogService, ITranslationProvider translationProvider,
            ITaskFactory taskFactory)
        {
            this.connectivity = connectivity;
            this.dialogService = dialogService;
            this.translationProvider = translationProvider;
            this.taskFactory = taskFactory;
            // A new request always starts counting at 1; later numbers come from
            // ConnectionAttemptChanged.
            connectivity.ConnectionRequested += (sender, args) => ShowConnecting(1);
            connectivity.ConnectionAttemptChanged += (sender, args) => ShowConnecting(args.ConnectionAttempt);
            connectivity.ConnectionFailed += (sender, args) =>
                ShowFailure("ConnectionFailed", translationProvider.Translate("ConnectionFailedMessage"));
            connectivity.ConnectionReconnectFailed += (sender, args) =>
                ShowFailure("ConnectionFailed", translationProvider.Translate("ReconnectFailedMessage", args.Reason));
            connectivity.ConnectionLost += OnConnectionLost;
        }

        /// <summary>
        /// Lets callers dismiss the connecting dialog when no failure event will close it.
        /// </summary>
        public void CloseConnectingDialog()
        {
            dialogService.CloseDialog();
        }

        /// <summary>
        /// Public with the EventHandler signature, so it can be attached to other events or called
        /// directly.
        /// </summary>
        public void OnConnectionLost(object sender, EventArgs eventArgs)
        {
            ShowFailure("ConnectionLost", translationProvider.Translate("ConnectionLostMessage"));
        }

        private void ShowConnecting(int attempt)
        {
            // The device name is null while no device is set, and it is formatted into the message
            // as is.
            dialogService.DisplayConnectingDialog(translationProvider.Translate("Connecting"),
                translationProvider.Translate("ConnectingAttempt", connectivity.ConnectedDevice?.Name, attempt),
                attempt, translationProvider.Translate("Cancel"), connectivity.ReleaseConnection);
        }

        private void ShowFailure(string titleKey, string message)
        {
            // Closing first keeps the error dialog from stacking on the connecting dialog.
            dialogService.CloseDialog();
            // Runs through the task factory rather than inline, so the event handler returns
            // without waiting on the dialog.
            taskFactory.StartNew(() => dialogService.DisplayDialog(new DialogSettings
            {
                Title = translationProvider.Translate(titleKey),
                Message = message,
                PositiveButtonText = translationProvider.Translate("Close"),
                DialogStyle = DialogStyle.Error
            }));
        }
    }
}
