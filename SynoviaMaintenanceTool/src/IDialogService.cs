/*
 * Types and a contract for showing the app's dialogs. The enums cover button and dialog styles and
 * the user's choice from a backup dialog. IDialogService has one method per dialog kind plus
 * CloseDialog. Most display methods return nothing. DisplayDialog returns a DialogResult,
 * DisplayBackupInfoDialog returns a UserAction, and DisplayTextInputDialog returns a string
 * asynchronously.
 */
using System;
using System.Threading.Tasks;
using Synovia.Core.Connectivity;
using Synovia.MaintenanceTool.ViewModels;

namespace Synovia.MaintenanceTool
{
    public enum DialogButtonStyle
    {
        Normal,
        Bold,
        Italic,
        BoldItalic
    }

    public enum DialogStyle
    {
        Normal,
        Error,
        Orange,
        IconAndText,
        NoIconAndText,
        NoIconAndMultilineText
    }

    public enum UserAction
    {
        /// <summary>
        /// Cancel is zero, so a default-initialized UserAction is Cancel; Delete sits below it and
        /// Restore above it.
        /// </summary>
        Delete = -1,
        Cancel = 0,
        Restore = 1
    }

    public interface IDialogService
    {
        DialogResult DisplayDialog(DialogSettings settings);
        void DisplayProgressDialog(string title, string message);
        void DisplayConnectingDialog(string title, string message, int connectionAttempt, string buttonText, Action cancelledAction);
        void DisplayErrorDetailsDialog(string title, string description, string reason, string repair, string userId, string severity, string device);
        void DisplayFeatureInfoDialog(IFeatureViewModel feature);
        UserAction DisplayBackupInfoDialog(BackupData backupData, string title, IConnectivity connectivity, string majorVersion, int powerSourceSize, bool hasRestoreConflict);
        /// <summary>
        /// Progress arrives as an IObservable&lt;int&gt;, so the dialog can update as values are
        /// pushed to it rather than polling for them.
        /// </summary>
        void DisplayProgressBarDialog(string title, string message, IObservable<int> progress);
        void DisplaySpinnerDialog(string title, string message);
        Task<string> DisplayTextInputDialog(string title);

        void CloseDialog();
    }
}
