// Stand-in for Android dialogs (Android.App.Dialog, ProgressDialog and the support library's
// AlertDialog): only the members the project calls. Dialog.Current is the hook through which the
// host reads the shown dialog and presses its buttons.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android.Content
{
    public enum DialogButtonType
    {
        Positive = -1,
        Negative = -2,
        Neutral = -3
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }
}

namespace Android.App
{
    public abstract class Dialog : Java.Lang.Object
    {
        private static readonly List<Dialog> Showing = new List<Dialog>();

        protected Dialog(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        /// <summary>
        /// Hook: the dialog on top of the running activity, or null.
        /// </summary>
        public static Dialog Current
        {
            get
            {
                lock (Showing)
                {
                    return Showing.LastOrDefault(dialog => dialog.Context == Application.Context);
                }
            }
        }

        public string Title { get; protected set; }

        public string Message { get; protected set; }

        public bool IsShowing { get; private set; }

        public Window Window { get; } = new Window();

        /// <summary>
        /// Raised when a shown dialog is dismissed: by a button, by Dismiss or by a cancel.
        /// </summary>
        public event EventHandler DismissEvent;

        public event EventHandler ShowEvent;

        /// <summary>
        /// Hook: the dialog's buttons, positive, negative, neutral, as far as it has them.
        /// </summary>
        public virtual IEnumerable<Button> Buttons => Enumerable.Empty<Button>();

        /// <summary>
        /// Hook: the views the dialog shows besides its title, message and buttons.
        /// </summary>
        public virtual IEnumerable<View> Views => Enumerable.Empty<View>();

        public void Show()
        {
            lock (Showing)
            {
                // Showing an already shown dialog adds it again and raises ShowEvent again;
                // Android's show returns early in that case.
                Showing.Add(this);
            }
            IsShowing = true;
            ShowEvent?.Invoke(this, EventArgs.Empty);
        }

        public void Dismiss()
        {
            bool wasShowing;
            lock (Showing)
            {
                wasShowing = Showing.Remove(this);
            }
            IsShowing = false;
            if (wasShowing)
            {
                DismissEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Ignored in this stub; on Android it decides whether the back key cancels the dialog.
        /// </summary>
        public void SetCancelable(bool cancelable)
        {
        }

        public void SetTitle(string title)
        {
            Title = title;
        }

        public void SetMessage(string message)
        {
            Message = message;
        }

        /// <summary>
        /// Hook: a touch on an enabled button, run on the UI thread as Android does.
        /// </summary>
        public void Press(Button button)
        {
            ((Activity) Context).RunOnUiThread(() =>
            {
                if (button.Enabled && IsShowing)
                {
                    button.Click?.Invoke();
                }
            });
        }
    }

    public enum ProgressDialogStyle
    {
        Spinner = 0,
        Horizontal = 1
    }

    public class ProgressDialog : Dialog
    {
        /// <summary>
        /// The theme is ignored here; Android styles the dialog with it.
        /// </summary>
        public ProgressDialog(Context context, int theme) : base(context)
        {
        }

        public bool Indeterminate { get; set; }

        public int Progress { get; set; }

        public ProgressDialogStyle Style { get; private set; }

        /// <summary>
        /// Ignored; on Android the format sets how the progress numbers are shown.
        /// </summary>
        public void SetProgressNumberFormat(string format)
        {
        }

        public void SetProgressStyle(ProgressDialogStyle style)
        {
            Style = style;
        }
    }
}

namespace Android.Support.V7.App
{
    public class AlertDialog : Android.App.Dialog
    {
        private readonly Dictionary<DialogButtonType, Button> buttons = new Dictionary<DialogButtonType, Button>();
        private readonly TextView messageView;
        private View customTitle;
        private View view;

        private AlertDialog(Context context) : base(context)
        {
            messageView = new TextView(context) { Id = Android.Resource.Id.Message };
        }

        public override IEnumerable<Button> Buttons =>
            new[] { DialogButtonType.Positive, DialogButtonType.Negative, DialogButtonType.Neutral }.Where(buttons.ContainsKey).Select(b => buttons[b]);

        public override IEnumerable<View> Views => new[] { customTitle, view }.Where(v => v != null);

        public Button GetButton(int whichButton)
        {
            return buttons.TryGetValue((DialogButtonType) whichButton, out var button) ? button : null;
        }

        public View FindViewById(int id)
        {
            return new View[] { messageView, customTitle, view }.Concat(buttons.Values)
                .Where(v => v != null).Select(v => v.FindViewById(id)).FirstOrDefault(v => v != null);
        }

        public class Builder
        {
            private readonly Context context;
            private readonly List<Action<AlertDialog>> steps = new List<Action<AlertDialog>>();

            public Builder(Context context)
            {
                this.context = context;
            }

            public Builder SetTitle(string title) => Add(d => d.Title = title);

            public Builder SetCustomTitle(View title) => Add(d =>
            {
                d.customTitle = title;
                d.Title = (title as TextView)?.Text;
            });

            public Builder SetMessage(string message) => Add(d =>
            {
                d.Message = message;
                d.messageView.Text = message;
            });

            public Builder SetView(View contentView) => Add(d => d.view = contentView);

            /// <summary>
            /// Ignored, unlike Android, where it controls whether the built dialog can be
            /// cancelled.
            /// </summary>
            public Builder SetCancelable(bool cancelable) => this;

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) =>
                AddButton(DialogButtonType.Positive, Android.Resource.Id.Button1, text, handler);

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) =>
                AddButton(DialogButtonType.Negative, Android.Resource.Id.Button2, text, handler);

            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) =>
                AddButton(DialogButtonType.Neutral, Android.Resource.Id.Button3, text, handler);

            public AlertDialog Create()
            {
                var dialog = new AlertDialog(context);
                foreach (var step in steps)
                {
                    step(dialog);
                }
                return dialog;
            }

            public AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }

            private Builder AddButton(DialogButtonType type, int id, string text, EventHandler<DialogClickEventArgs> handler)
            {
                return Add(d =>
                {
                    var button = new Button(context) { Id = id, Text = text };
                    // As on Android, the click handler runs first, then the dialog is dismissed.
                    button.Click = () =>
                    {
                        handler?.Invoke(d, new DialogClickEventArgs((int) type));
                        d.Dismiss();
                    };
                    d.buttons[type] = button;
                });
            }

            private Builder Add(Action<AlertDialog> step)
            {
                steps.Add(step);
                return this;
            }
        }
    }
}

namespace Android.Support.V7.Widget
{
    public class AppCompatButton : Android.Widget.Button
    {
        public AppCompatButton(Context context) : base(context)
        {
        }
    }
}
