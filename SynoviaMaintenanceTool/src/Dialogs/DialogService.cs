/*
 * Shows the app's dialogs as native Android AlertDialogs and ProgressDialogs, each shown from the
 * UI thread of the context provider's activity. Builder-made dialogs pass through ShowDialog,
 * which closes the current dialog and spinner and stores the new dialog in the shared dialog
 * field. The typeface helpers then restyle that field, so they must follow ShowDialog in the same
 * UI callback. DisplayDialog, DisplayFeatureInfoDialog and DisplayBackupInfoDialog block their
 * caller until a button press or a dismissal, so they must be called off the UI thread;
 * DisplayTextInputDialog returns a task that completes on a button press.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Common.Logging;
using Synovia.Core;
using Synovia.Core.Connectivity;
using Synovia.Core.Localization;
using Synovia.Core.WifiDirect;
using Synovia.MaintenanceTool.Customization;
using Synovia.MaintenanceTool.ViewModels;
using ReactiveUI;
using Xamarin.Forms.Platform.Android;
using Application = Android.App.Application;
using Color = Xamarin.Forms.Color;
using ProgressDialog = Android.App.ProgressDialog;
using ProgressDialogStyle = Android.App.ProgressDialogStyle;

namespace Synovia.MaintenanceTool.Dialogs
{
    public class DialogService : ReactiveObject, IDialogService
    {
        #region Fields
        private readonly IContextProvider contextProvider;
        private readonly ITranslationProvider translationProvider;

        /// <summary>
        /// Loaded once from the app assets during type initialization, so Forms.Context must
        /// already be set when DialogService is first touched; every instance shares these faces.
        /// </summary>
        public static readonly Typeface SymbolFont = Typeface.CreateFromAsset(Xamarin.Forms.Forms.Context.Assets, "SYNOVIA Symbol.TTF");
        public static readonly Typeface BoldFont = Typeface.CreateFromAsset(Xamarin.Forms.Forms.Context.Assets, "OpenSans-Bold.ttf");
        public static readonly Typeface NormalFont = Typeface.CreateFromAsset(Xamarin.Forms.Forms.Context.Assets, "OpenSans-Regular.ttf");
        /// <summary>
        /// Holds the dialog last shown through ShowDialog. The typeface helpers, Dialog_ShowEvent
        /// and CloseDialog all act on this field, so it must be read on the UI thread right after
        /// ShowDialog.
        /// </summary>
        private AlertDialog dialog;
        /// <summary>
        /// Only DisplaySpinnerDialog sets this field, and CloseDialog clears it.
        /// </summary>
        private ProgressDialog spinnerDialog;
        #endregion

        #region Constructors
        public DialogService(IContextProvider contextProvider, ITranslationProvider translationProvider, IWifiDirectConnection wifiDirectConnection)
        {
            this.contextProvider = contextProvider;
            this.translationProvider = translationProvider;

            // GPS-settings requests from the Wi-Fi Direct connection are answered with a confirm
            // dialog for as long as this service lives.
            wifiDirectConnection.InvokeGpsSettingsPage += WifiDirectConnectionOnInvokeGpsSettingsPage;
        }
        #endregion

        #region Dialogs
        /// <summary>
        /// DisplayDialog blocks until the user answers, so it runs on a pool thread through
        /// Task.Run; calling it straight from the UI thread would wait forever for a click that
        /// this same thread must process. Accepting opens the system location-source settings;
        /// cancelling, or a dismissal without a button, does nothing.
        /// </summary>
        private async void WifiDirectConnectionOnInvokeGpsSettingsPage(object sender, EventArgs e)
        {
            var accepted = await Task.Run(() => DisplayDialog(new DialogSettings
            {
                Title = translationProvider.Translate(nameof(Fi.Synovia.MaintenanceTool.Resources.Language.Info)),
                DialogStyle = DialogStyle.IconAndText,
                Message = translationProvider.Translate(nameof(Fi.Synovia.MaintenanceTool.Resources.Language.MustEnableGPS)),
                PositiveButtonText = translationProvider.Translate(nameof(Fi.Synovia.MaintenanceTool.Resources.Language.TakeMeThere)),
                NegativeButtonText = translationProvider.Translate(nameof(Fi.Synovia.MaintenanceTool.Resources.Language.Cancel)),
                ButtonStyle = DialogButtonStyle.Bold
            }).Accepted);

            if (accepted)
            {
                contextProvider.Context.StartActivity(new Intent(Android.Provider.Settings.ActionLocationSourceSettings));
            }
        }

        public async Task<string> DisplayTextInputDialog(string title)
        {
            var input = string.Empty;
            // The semaphore starts at zero, so WaitAsync waits until either button releases it. If
            // the cancel button is pressed, input is still the empty string it started as.
            var ready = new SemaphoreSlim(0);
            
            var editText = new EditText(contextProvider.Activity) { InputType = InputTypes.ClassText };

            contextProvider.Activity.RunOnUiThread(() =>
            {
                var primaryColor = (Color)Xamarin.Forms.Application.Current.Resources["SynoviaTextColorPrimary"];
            
                editText.SetSingleLine(true);
                editText.Hint = translationProvider.Translate(nameof(Fi.Synovia.MaintenanceTool.Resources.Language.BackupName));
                // Sets 35 px of start and end padding and keeps the current top and bottom
                // padding.
                editText.SetPaddingRelative(35, editText.PaddingTop, 35, editText.PaddingBottom);
                editText.SetTextColor(primaryColor.ToAndroid());

                var builder = new AlertDialog.Builder(contextProvider.Activity)
                .SetTitle(title)
                .SetView(editText)
                .SetCancelable(false)
                .SetPositiveButton(translationProvider.Translate(nameof(Fi.Synovia.MaintenanceTool.Resources.Language.CreateBackup)), (sender, args) =>
                {
                    input = editText.Text;
                    ready.Release();
                })
                .SetNegativeButton(translationProvider.Translate(nameof(Fi.Synovia.MaintenanceTool.Resources.Language.Cancel)), (sender, args) =>
                {
                    ready.Release();
                });

                // The dialog is shown directly rather than through ShowDialog, so it neither
                // replaces nor enters the dialog field, and CloseDialog cannot dismiss it.
                var textInputDialog = builder.Show();

                // Buttons can be fetched only after Show. OK starts disabled and grey so that an
                // empty name cannot be submitted.
                var ok = textInputDialog.GetButton((int)DialogButtonType.Positive);
                ok.Enabled = false;
                ok.SetTextColor(Android.Graphics.Color.Gray);

                // Typing "a" enables OK and gives it the primary text color; deleting back to zero
                // characters disables it and turns it grey again.
                editText.TextChanged += (sender, e) => { ok.Enabled = editText.Length() > 0; };
                editText.TextChanged += (sender, e) => { ok.SetTextColor(editText.Length() > 0 ? contextProvider.Activity.Resources.GetColor(Resource.Color.ColorTextPrimary) : Android.Graphics.Color.Gray); };

                // Keeps the soft keyboard open while the dialog is up.
                textInputDialog.Window.SetSoftInputMode(SoftInput.StateAlwaysVisible);
            });

            // Resumes after either button handler releases the semaphore; the positive handler
            // writes input on the UI thread before that release.
            await ready.WaitAsync();

            return input;
        }

        public DialogResult DisplayDialog(DialogSettings settings)
        {
            // These locals are written by UI-thread handlers and read after the wait; setting and
            // waiting on the event orders those writes before the reads.
            var accepted = false;
            var checkBoxValue = false;
            CheckBox checkBox = null;
            AlertDialog shownDialog = null;
            var selectedEvent = new AutoResetEvent(false);

            // Dismissal ends the wait too: a dialog shown over this one or CloseDialog dismisses it
            // without a button.
            var onDismissed = new EventHandler((sender, args) =>
            {
                selectedEvent.Set();
            });

            // Tracks every change, so the result holds the check box's last state when the dialog
            // ends.
            var onCheckedChange = new EventHandler<CompoundButton.CheckedChangeEventArgs>((sender, args) =>
            {
                checkBoxValue = args.IsChecked;
            });

            contextProvider.Activity.RunOnUiThread(() =>
            {
                var builder = new AlertDialog.Builder(contextProvider.Activity)
                .SetCustomTitle(CreateTitle(settings.Title, settings.DialogStyle))
                .SetCancelable(false)
                .SetPositiveButton(settings.PositiveButtonText, (sender, args) =>
                {
                    accepted = true;
                    selectedEvent.Set();
                })
                .SetMessage(settings.Message);

                // Without negative text only the positive button exists, so the call can return
                // false only through a dismissal.
                if (!string.IsNullOrEmpty(settings.NegativeButtonText))
                {
                    builder.SetNegativeButton(settings.NegativeButtonText, (sender, args) =>
                    {
                        selectedEvent.Set();
                    });
                }

                // The check-box layout is inflated only when check-box text is given; otherwise
                // checkBox stays null and the result's check-box value is false.
                if (!string.IsNullOrEmpty(settings.CheckBoxText))
                {
                    var view = View.Inflate(contextProvider.Activity, Resource.Layout.CheckBoxDialogLayout, null);
                    checkBox = view.FindViewById<CheckBox>(Resource.Id.checkBoxDialog);

                    checkBox.SetText(settings.CheckBoxText, TextView.BufferType.Normal);
                    checkBox.SetTypeface(NormalFont, TypefaceStyle.Normal);
                    checkBox.CheckedChange += onCheckedChange;

                    builder.SetView(view);
                }

                ShowDialog(builder);

                // The dialog is captured now because a later dialog overwrites the shared field
                // before this call unsubscribes.
                shownDialog = dialog;
                shownDialog.DismissEvent += onDismissed;
                // These helpers restyle the dialog field that ShowDialog has just set, so they
                // must stay after it.
                SetMessageTypeface();
                SetButtonTypefaces(settings.ButtonStyle);
            });

            // Blocks the calling thread until the positive button, the negative button or any
            // dismissal sets the event. On the UI thread this would never return, because the
            // click could not be processed.
            selectedEvent.WaitOne();

            // Detaches the handlers, so the dialog and check box no longer hold this call's
            // delegates.
            shownDialog.DismissEvent -= onDismissed;

            if (checkBox != null)
            {
                checkBox.CheckedChange -= onCheckedChange;
            }

            return new DialogResult(accepted, checkBoxValue);
        }

        /// <summary>
        /// Shows a title and message with no buttons and no cancel, so the dialog stays until
        /// CloseDialog or the next dialog replaces it.
        /// </summary>
        public void DisplayProgressDialog(string title, string message)
        {
            contextProvider.Activity.RunOnUiThread(() =>
            {
                var builder = new AlertDialog.Builder(contextProvider.Activity)
                .SetCustomTitle(CreateTitle(title, DialogStyle.IconAndText))
                .SetMessage(message).SetCancelable(false);

                ShowDialog(builder);
                SetMessageTypeface();
            });
        }

        public void DisplayProgressBarDialog(string title, string message, IObservable<int> progress)
        {
            contextProvider.Activity.RunOnUiThread(() =>
            {
                // This dialog is stored in no field and does not pass through ShowDialog, so
                // neither CloseDialog nor a later dialog closes it; only the progress stream does.
                var progressDialog = new ProgressDialog(contextProvider.Activity, Resource.Style.MainDialog)
                {
                    Indeterminate = false
                };
                
                // Null hides the current/max count beside the bar and leaves only the percentage.
                progressDialog.SetProgressNumberFormat(null);
                progressDialog.SetTitle(title);
                progressDialog.SetProgressStyle(ProgressDialogStyle.Horizontal);
                progressDialog.SetMessage(message);
                progressDialog.SetCancelable(false);
                progressDialog.Show();
                // Each value is applied on the main thread; with the default maximum of 100, a
                // value of 40 fills 40 percent of the bar. Completion or an error in the stream
                // dismisses the dialog.
                progress.ObserveOn(RxApp.MainThreadScheduler).Subscribe(x => progressDialog.Progress = x, e => progressDialog.Dismiss(), () => progressDialog.Dismiss());
            });
        }

        public void DisplaySpinnerDialog(string title, string message)
        {
            contextProvider.Activity.RunOnUiThread(() =>
            {
                var progressDialog = new ProgressDialog(contextProvider.Activity, Resource.Style.MainDialog)
                {
                    Indeterminate = false
                };

                progressDialog.SetTitle(title);
                progressDialog.SetProgressStyle(ProgressDialogStyle.Spinner);
                progressDialog.SetMessage(message);
                progressDialog.SetCancelable(false);
                // Kept so that CloseDialog, or the next dialog shown, dismisses it.
                spinnerDialog = progressDialog;
                progressDialog.Show();
            });
        }

        public void DisplayConnectingDialog(string title, string message, int connectionAttempt, string buttonText, Action cancelledAction)
        {
            contextProvider.Activity.RunOnUiThread(() =>
            {
                var builder = new AlertDialog.Builder(contextProvider.Activity)
                .SetCustomTitle(CreateTitle(title, DialogStyle.NoIconAndText)).SetCancelable(false);

                // Without a cancel action there is no button and the dialog is not cancelable, so
                // only CloseDialog or the next dialog ends it. With one, the button runs the
                // action and the AlertDialog then dismisses itself.
                if (cancelledAction != null)
                {
                    builder.SetPositiveButton(buttonText, (sender, args) => { cancelledAction.Invoke(); });
                }

                var dialogLayout = View.Inflate(contextProvider.Activity, Resource.Layout.CirclesLayout, null);

                SetTextViewTextAndFont(dialogLayout, Resource.Id.messageTextView, message, NormalFont);
                // Draws this glyph in the layout's symbol view using the symbol font.
                SetTextViewTextAndFont(dialogLayout, Resource.Id.myWalshFont, "Ø", SymbolFont);

                builder.SetView(dialogLayout);

                ShowDialog(builder);
                SetButtonTypefaces(DialogButtonStyle.Bold);
            });
        }

        public void DisplayErrorDetailsDialog(string title, string description, string reason, string repair,
            string userId, string severity, string device)
        {
            contextProvider.Activity.RunOnUiThread(() =>
            {
                // The builder stays cancelable by default, so the back key also closes this
                // dialog. The Close handler is empty because an AlertDialog dismisses itself on a
                // button click.
                var builder = new AlertDialog.Builder(contextProvider.Activity)
                .SetCustomTitle(CreateTitle(title, DialogStyle.NoIconAndMultilineText))
                .SetPositiveButton(translationProvider.Translate(nameof(Fi.Synovia.MaintenanceTool.Resources.Language.Close)),
                (sender, args) => { });

                var dialogLayout = View.Inflate(contextProvider.Activity, Resource.Layout.NormalDialogErrorLayout, null);

                SetTextViewTextAndFont(dialogLayout, Resource.Id.errorDialogTitleDeviceLabel, translationProvider.Translate(nameof(Fi.Synovia.MaintenanceTool.Resources.Language.Device)), BoldFont);
                SetTextViewTextAndFont(dialogLayout, Resource.Id.errorDialogMessageDevice, device, NormalFont);
                SetTextViewTextAndFont(dialogLayout, Resource.Id.errorDialogTitleUserIdLabel, translationProvider.Translate(nameof(Fi.Synovia.MaintenanceTool.Resources.Language.UserId)), BoldFont);
                SetTextViewTextAndFont(dialogLayout, Resource.Id.errorDialogMessageUserId, userId, NormalFont);
                SetTextViewTextAndFont(dialogLayout, Resource.Id.errorDialogTitleSeverityLabel, translationProvider.Translate(nameof(Fi.Synovia.MaintenanceTool.Resources.Language.Severity)), BoldFont);
                SetTextViewTextAndFont(dialogLayout, Resource.Id.errorDialogMessageSeverity, severity, NormalFont);

                // Device, user id and severity are always filled. Each optional section is filled
                // only when its text is non-empty; otherwise its views keep what the layout
                // defines.
                if (!string.IsNullOrEmpty(description))
                {
                    SetTextViewTextAndFont(dialogLayout, Resource.Id.errorDialogTitleDescriptionLabel, translationProvider.Translate(nameof(Fi.Synovia.MaintenanceTool.Resources.Language.Description)), BoldFont);
                    SetTextViewTextAndFont(dialogLayout, Resource.Id.errorDialogMessageDescription, description, NormalFont);
                }

                if (!string.IsNullOrEmpty(reason))
                {
                    SetTextViewTextAndFont(dialogLayout, Resource.Id.errorDialogTitleReasonLabel, translationProvider.Translate(nameof(Fi.Synovia.MaintenanceTool.Resources.Language.Reason)), BoldFont);
                    SetTextViewTextAndFont(dialogLayout, Resource.Id.errorDialogMessageReason, reason, NormalFont);
                }

                if (!string.IsNullOrEmpty(repair))
                {
                    SetTextViewTextAndFont(dialogLayout, Resource.Id.errorDialogTitleRepairLabel, translationProvider.Translate(nameof(Fi.Synovia.MaintenanceTool.Resources.Language.Repair)), BoldFont);
                    SetTextViewTextAndFont(dialogLayout, Resource.Id.errorDialogMessageRepair, repair, NormalFont);
                }

                builder.SetView(dialogLayout);

                ShowDialog(builder);
                SetButtonTypefaces(DialogButtonStyle.Bold);
            });
        }

        public void DisplayFeatureInfoDialog(IFeatureViewModel feature)
        {
            AlertDialog shownDialog = null;
            // Blocks like DisplayDialog. Close or any dismissal sets this event, including the
            // back key, because the builder stays cancelable.
            var closedEvent = new AutoResetEvent(false);

            var onDismissed = new EventHandler((sender, args) =>
            {
                closedEvent.Set();
            });

            contextProvider.Activity.RunOnUiThread(() =>
            {
                var builder = new AlertDialog.Builder(contextProvider.Activity)
                .SetCustomTitle(CreateTitle(feature.Name, DialogStyle.IconAndText))
                .SetNegativeButton(translationProvider.Translate((nameof(Fi.Synovia.MaintenanceTool.Resources.Language.Close))), (sender, args) =>
                {
                    closedEvent.Set();
                });

                // Empty lists produce no group, so a feature with curves but no timed curves or
                // functions shows a single group.
                var groups = new List<ExpandableListGroup>();

                AddGroupIfNotEmpty(groups, translationProvider.Translate(nameof(Fi.Synovia.MaintenanceTool.Resources.Language.WeldingPrograms)), feature.Curves.ToList());
                AddGroupIfNotEmpty(groups, translationProvider.Translate(nameof(Fi.Synovia.MaintenanceTool.Resources.Language.TimedWeldingPrograms)), feature.TimeCurves.ToList());
                AddGroupIfNotEmpty(groups, translationProvider.Translate(nameof(Fi.Synovia.MaintenanceTool.Resources.Language.WiseMatchFeatures)), feature.Functions.ToList());
                AddGroupIfNotEmpty(groups, translationProvider.Translate(nameof(Fi.Synovia.MaintenanceTool.Resources.Language.TimedWiseMatchFeatures)), feature.TimeFunctions.ToList());

                var dialogLayout = View.Inflate(contextProvider.Activity, Resource.Layout.FeatureInfoDialog, null);
                var viewList = dialogLayout.FindViewById<ExpandableListView>(Resource.Id.licenseWelds);
                 
                var adapter = new ExpandableListAdapter(contextProvider.Activity, groups);
                viewList.SetAdapter(adapter);

                // Every group starts expanded.
                for (var i = 0; i < adapter.GroupCount; i++)
                {
                    viewList.ExpandGroup(i);
                }

                builder.SetView(dialogLayout);

                ShowDialog(builder);

                shownDialog = dialog;
                shownDialog.DismissEvent += onDismissed;

                SetButtonTypefaces(DialogButtonStyle.Bold);
            });

            closedEvent.WaitOne();

            shownDialog.DismissEvent -= onDismissed;
        }

        public UserAction DisplayBackupInfoDialog(BackupData backupData, string title, IConnectivity connectivity, string backupMajorVersion, int powerSourceSize, bool hasRestoreConflict)
        {
            AlertDialog shownDialog = null;
            var closedEvent = new AutoResetEvent(false);

            var onDismissed = new EventHandler((sender, args) =>
            {
                closedEvent.Set();
            });

            // Stays Cancel if the dialog ends without a button, for example through CloseDialog or
            // a newer dialog.
            var userAction = UserAction.Cancel;

            contextProvider.Activity.RunOnUiThread(() =>
            {
                // The neutral button's text comes from an app resource; Dialog_ShowEvent later
                // gives it the symbol font.
                var deleteSymbol = (string)Xamarin.Forms.Application.Current.Resources["DeleteSymbol"];
                var builder = new AlertDialog.Builder(contextProvider.Activity)
                .SetCustomTitle(CreateTitle(title, DialogStyle.IconAndText))
                .SetNegativeButton(translationProvider.Translate(nameof(Fi.Synovia.MaintenanceTool.Resources.Language.Close)), (sender, args) =>
                {
                    userAction = UserAction.Cancel;
                    closedEvent.Set();
                })
                .SetPositiveButton(translationProvider.Translate(nameof(Fi.Synovia.MaintenanceTool.Resources.Language.Restore)), (sender, args) =>
                {
                    userAction = UserAction.Restore;
                    closedEvent.Set();
                })
                .SetNeutralButton(deleteSymbol, (sender, args) =>
                {
                    userAction = UserAction.Delete;
                    closedEvent.Set();
                });

                // Each line is a translated label followed by a value. A power-source size of 350
                // becomes "350A", and a null or empty major version shows the translated Unknown.
                var generalInformation = new List<string>
                {
                    translationProvider.Translate(nameof(Fi.Synovia.MaintenanceTool.Resources.Language.Date)) + ": " + backupData.meta.date,
                    translationProvider.Translate(nameof(Fi.Synovia.MaintenanceTool.Resources.Language.MachineType)) + ": " + backupData.meta.machine,
                    translationProvider.Translate(nameof(Fi.Synovia.MaintenanceTool.Resources.Language.SerialNumber)) + ": " + backupData.meta.frameSerialNumber,
                    translationProvider.Translate(nameof(Fi.Synovia.MaintenanceTool.Resources.Language.MajorVersion)) + ": " + (!string.IsNullOrEmpty(backupMajorVersion) ? backupMajorVersion : translationProvider.Translate(nameof(Fi.Synovia.MaintenanceTool.Resources.Language.Unknown))),
                    translationProvider.Translate(nameof(Fi.Synovia.MaintenanceTool.Resources.Language.PowerSource)) + ": " + powerSourceSize + "A"
                };

                var groups = new List<ExpandableListGroup>();
                AddGroupIfNotEmpty(groups, translationProvider.Translate(nameof(Fi.Synovia.MaintenanceTool.Resources.Language.GeneralInformation)), generalInformation);
                // Lists one entry per device id in the backup metadata.
                AddGroupIfNotEmpty(groups, translationProvider.Translate(nameof(Fi.Synovia.MaintenanceTool.Resources.Language.DevicesPresent)), backupData.meta.devices.Select(func => func.id).ToList());

                var dialogLayout = View.Inflate(contextProvider.Activity, Resource.Layout.FeatureInfoDialog, null);
                var viewList = dialogLayout.FindViewById<ExpandableListView>(Resource.Id.licenseWelds);

                var adapter = new ExpandableListAdapter(contextProvider.Activity, groups);
                viewList.SetAdapter(adapter);

                for (var i = 0; i < adapter.GroupCount; i++)
                {
                    viewList.ExpandGroup(i);
                }

                builder.SetView(dialogLayout);

                ShowDialog(builder);

                // Restore is offered only when the backup's machine name exactly equals this
                // literal, the connection is Connected and there is no restore conflict. In any
                // other case the button stays visible but is disabled and grey.
                var restoreButton = dialog.GetButton((int)DialogButtonType.Positive);

                if (!backupData.meta.machine.Equals("X8 MIG Welder") || connectivity.ConnectionState != ConnectionState.Connected || hasRestoreConflict)
                {
                    restoreButton.Enabled = false;
                    restoreButton.SetTextColor(Android.Graphics.Color.Gray);
                }

                // Set on the created dialog after showing, so the back key and outside taps do not
                // end it; only its three buttons, CloseDialog or a newer dialog do.
                dialog.SetCancelable(false);
                shownDialog = dialog;
                shownDialog.DismissEvent += onDismissed;
                SetButtonTypefaces(DialogButtonStyle.Bold);
            });

            closedEvent.WaitOne();

            shownDialog.DismissEvent -= onDismissed;

            return userAction;
        }
        #endregion

        #region Helper methods
        /// <summary>
        /// Skips empty value lists, so the expandable list never shows a header with no children.
        /// </summary>
        private void AddGroupIfNotEmpty(ICollection<ExpandableListGroup> groups, string title, IList<string> values)
        {
            if (values.Any())
            {
                groups.Add(new ExpandableListGroup(title, values));
            }
        }
        #endregion

        #region Customization methods
        /// <summary>
        /// Fails if the id is not in the layout, because the null view cannot take text, or if the
        /// view is not a TextView, because the cast throws.
        /// </summary>
        public static void SetTextViewTextAndFont(View layout, int id, string content, Typeface font)
        {
            var messageText = (TextView)layout.FindViewById(id);
            messageText.SetText(content, TextView.BufferType.Normal);
            messageText.SetTypeface(font, TypefaceStyle.Normal);
        }

        /// <summary>
        /// Builds the custom title: 20 dp of padding converted to pixels (40 px at a density of
        /// 2.0) and the bold face at 20 sp. The style only chooses the color: light red for
        /// NoIconAndMultilineText, primary for IconAndText, and secondary for anything else.
        /// </summary>
        private TextView CreateTitle(string title, DialogStyle type)
        {
            var customTitle = new TextView(contextProvider.Activity);
            var padding = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 20, contextProvider.Activity.Resources.DisplayMetrics);
            customTitle.SetPadding(padding, padding, padding, padding);
            customTitle.SetText(title, TextView.BufferType.Normal);
            customTitle.SetTypeface(BoldFont, TypefaceStyle.Normal);
            customTitle.SetTextSize(ComplexUnitType.Sp, 20f);

            switch (type)
            {
                case DialogStyle.NoIconAndMultilineText:
                    customTitle.SetTextColor(contextProvider.Activity.Resources.GetColor(Resource.Color.ColorTitleLightRed));
                    break;

                case DialogStyle.IconAndText:
                    customTitle.SetTextColor(contextProvider.Activity.Resources.GetColor(Resource.Color.ColorTextPrimary));
                    break;

                default:
                    customTitle.SetTextColor(contextProvider.Activity.Resources.GetColor(Resource.Color.ColorSecondaryText));
                    break;
            }

            return customTitle;
        }

        private void SetMessageTypeface()
        {
            var messageText = ((TextView)dialog.FindViewById(Android.Resource.Id.Message));
            messageText.SetTypeface(NormalFont, TypefaceStyle.Normal);
        }

        /// <summary>
        /// Every button that GetButton returns gets the regular face with a synthetic style chosen
        /// by buttonStyle; styles that are not matched get Normal. A button is skipped when
        /// GetButton returns null.
        /// </summary>
        private void SetButtonTypefaces(DialogButtonStyle buttonStyle)
        {
            var positiveButton = dialog.GetButton((int)DialogButtonType.Positive);
            var neutralButton = dialog.GetButton((int)DialogButtonType.Neutral);
            var negativeButton = dialog.GetButton((int)DialogButtonType.Negative);

            switch (buttonStyle)
            {
                case DialogButtonStyle.Bold:
                    if (positiveButton != null)
                    {
                        positiveButton.SetTypeface(NormalFont, TypefaceStyle.Bold);
                    }

                    if (neutralButton != null)
                    {
                        neutralButton.SetTypeface(NormalFont, TypefaceStyle.Bold);
                    }

                    if (negativeButton != null)
                    {
                        negativeButton.SetTypeface(NormalFont, TypefaceStyle.Bold);
                    }

                    break;

                case DialogButtonStyle.Italic:
                    if (positiveButton != null)
                    {
                        positiveButton.SetTypeface(NormalFont, TypefaceStyle.Italic);
                    }

                    if (neutralButton != null)
                    {
                        neutralButton.SetTypeface(NormalFont, TypefaceStyle.Italic);
                    }

                    if (negativeButton != null)
                    {
                        negativeButton.SetTypeface(NormalFont, TypefaceStyle.Italic);
                    }

                    break;

                case DialogButtonStyle.BoldItalic:
                    if (positiveButton != null)
                    {
                        positiveButton.SetTypeface(NormalFont, TypefaceStyle.BoldItalic);
                    }

                    if (neutralButton != null)
                    {
                        neutralButton.SetTypeface(NormalFont, TypefaceStyle.BoldItalic);
                    }

                    if (negativeButton != null)
                    {
                        negativeButton.SetTypeface(NormalFont, TypefaceStyle.BoldItalic);
                    }

                    break;

                default:
                    if (positiveButton != null)
                    {
                        positiveButton.SetTypeface(NormalFont, TypefaceStyle.Normal);
                    }

                    if (neutralButton != null)
                    {
                        neutralButton.SetTypeface(NormalFont, TypefaceStyle.Normal);
                    }

                    if (negativeButton != null)
                    {
                        negativeButton.SetTypeface(NormalFont, TypefaceStyle.Normal);
                    }
                    break;
            }
        }

        /// <summary>
        /// Does nothing while the activity is finishing, which leaves the dialog field on its
        /// previous value. Otherwise CloseDialog runs at once, because this is already the UI
        /// thread, and dismisses the old dialog and spinner before the new dialog replaces the
        /// field.
        /// </summary>
        private void ShowDialog(AlertDialog.Builder builder)
        {
            if (contextProvider.Activity.IsFinishing)
            {
                return;
            }

            CloseDialog();

            dialog = builder.Create();
            // The show event is delivered after the current UI callback returns. Dialog_ShowEvent
            // therefore runs after the caller's SetButtonTypefaces, and its neutral-button styling
            // is the one that stays.
            dialog.ShowEvent += Dialog_ShowEvent;

            dialog.Show();
        }

        private void Dialog_ShowEvent(object sender, System.EventArgs e)
        {
            // Set the neutral button's symbol typeface
            Button neutralButton = (Button)dialog.FindViewById(Android.Resource.Id.Button3);

            if (neutralButton != null)
            {
                neutralButton.SetTypeface(SymbolFont, TypefaceStyle.Normal);
                neutralButton.SetTextSize(ComplexUnitType.Dip, 35f);
                neutralButton.SetY(15f);
                neutralButton.SetAllCaps(false);
            }

            // Detached after one run, so the handler fires once per dialog.
            dialog.ShowEvent -= Dialog_ShowEvent;
        }

        /// <summary>
        /// Callable from any thread, since the work is posted to the UI thread. Dismissing the
        /// dialog fires its DismissEvent, which releases a blocked DisplayDialog,
        /// DisplayFeatureInfoDialog or DisplayBackupInfoDialog. Dialogs from DisplayTextInputDialog
        /// and DisplayProgressBarDialog are not held in these fields and stay open.
        /// </summary>
        public void CloseDialog()
        {
            contextProvider.Activity.RunOnUiThread(() =>
            {
                // Only a dialog that is still showing is dismissed; the field keeps its reference.
                if (dialog != null && dialog.IsShowing)
                {
                    dialog.Dismiss();
                }
                spinnerDialog?.Dismiss();
                spinnerDialog = null;
            });
        }
        #endregion
    }
}
