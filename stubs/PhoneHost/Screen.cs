// Part of the phone host: the phone's screen. It prints the shown dialog or the current page (title,
// texts, entries, buttons, list rows, the side menu, a web page's links) with a number on each thing
// that can be touched, and carries out the typed commands.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CheckBox = Android.Widget.CheckBox;
using EditText = Android.Widget.EditText;
using TextView = Android.Widget.TextView;
using Button = Xamarin.Forms.Button;
using Synovia.MaintenanceTool.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AndroidDialog = Android.App.Dialog;

namespace PhoneHost
{
    public class Screen
    {
        public const string Help = "Commands: tap N, type N text, pick N item, back, menu, refresh, usb in, usb out, sleep, resume, restart, quit; an empty line shows the screen again.";

        private readonly Phone phone;
        private readonly List<Touchable> touchables = new List<Touchable>();
        private readonly Dictionary<CookieWebView, WebViewRenderer> webViews = new Dictionary<CookieWebView, WebViewRenderer>();
        private StringBuilder text;
        private int activitiesShown;
        private int toastsShown;
        private int mailsShown;

        public Screen(Phone phone)
        {
            this.phone = phone;
            MarkPhoneEventsSeen();
        }

        private enum Kind
        {
            Tap,
            Type,
            Pick
        }

        private class Touchable
        {
            public Kind Kind;
            public Action<string> Act;
        }

        /// <summary>
        /// What the screen shows now.
        /// </summary>
        public string Render()
        {
            return Forms.RunOnMainThread(() =>
            {
                touchables.Clear();
                text = new StringBuilder();
                RenderPhoneEvents();
                if (AndroidDialog.Current is AndroidDialog dialog)
                {
                    RenderDialog(dialog);
                }
                else if (phone.Root.IsPresented)
                {
                    Line(0, "=== MENU ===");
                    Walk(phone.Root.Master, 0);
                }
                else
                {
                    var page = phone.CurrentPage;
                    Line(0, $"=== {page.Title} ===");
                    Walk(page, 0);
                }
                return text.ToString();
            });
        }

        /// <summary>
        /// Carries out one command; returns what went wrong, or null.
        /// </summary>
        public string Execute(string command)
        {
            MarkPhoneEventsSeen();
            string[] words = command.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return null;
            }
            switch (words[0].ToLowerInvariant())
            {
                case "tap":
                    return Touch(words, Kind.Tap);
                case "type":
                    return Touch(words, Kind.Type);
                case "pick":
                    return Touch(words, Kind.Pick);
                case "back":
                    return OnMain(Back);
                case "menu":
                    return OnMain(() => phone.Root.IsPresented = !phone.Root.IsPresented);
                case "refresh":
                    return OnMain(Refresh);
                case "usb" when words.Length > 1 && words[1] == "in":
                    phone.PlugUsbIn();
                    return null;
                case "usb" when words.Length > 1 && words[1] == "out":
                    phone.UnplugUsb();
                    return null;
                case "sleep":
                    phone.Sleep();
                    return null;
                case "resume":
                    phone.Resume();
                    return null;
                case "restart":
                    phone.Restart();
                    return null;
                default:
                    return "Unknown command. " + Help;
            }
        }

        private string Touch(string[] words, Kind kind)
        {
            if (words.Length < 2 || !int.TryParse(words[1], out int number) || number < 1 || number > touchables.Count)
            {
                return "No such number on the screen.";
            }
            var touchable = touchables[number - 1];
            if (touchable.Kind != kind)
            {
                return $"[{number}] takes '{touchable.Kind.ToString().ToLowerInvariant()}'.";
            }
            string argument = words.Length > 2 ? words[2] : string.Empty;
            return OnMain(() => touchable.Act(argument));
        }

        private static string OnMain(Action action)
        {
            return Forms.RunOnMainThread(() =>
            {
                try
                {
                    action();
                    return null;
                }
                catch (Exception exception)
                {
                    return "The app failed: " + exception.Message;
                }
            });
        }

        private void Back()
        {
            var modal = phone.Navigation.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed())
                {
                    phone.Navigation.PopModalAsync();
                }
            }
            else
            {
                // Unlike a Xamarin.Forms app on Android, where the back key goes to the root page
                // first and the activity closes when no page handles it, this stub hands the key
                // straight to the detail page and ignores whether it was handled. A back press on
                // the first page therefore never leaves the app and never reaches a back-key
                // override on the root page.
                phone.Root.Detail.SendBackButtonPressed();
            }
        }

        private void Refresh()
        {
            foreach (var list in Descendants(phone.CurrentPage).OfType<ListView>().Where(l => l.IsPullToRefreshEnabled))
            {
                // A real pull-to-refresh refreshes the one list it is made on, but this command
                // starts a refresh on every list of the current page that allows pull-to-refresh.
                list.IsRefreshing = true;
                ((IListViewController) list).SendRefreshing();
            }
        }

        private int Add(Kind kind, Action<string> act)
        {
            touchables.Add(new Touchable { Kind = kind, Act = act });
            return touchables.Count;
        }

        private void Line(int indent, string line)
        {
            text.Append(new string(' ', indent * 2)).AppendLine(line);
        }

        private static IEnumerable<Element> Children(Element element)
        {
            return ((IElementController) element).LogicalChildren;
        }

        private static IEnumerable<Element> Descendants(Element element)
        {
            return Children(element).SelectMany(child => new[] { child }.Concat(Descendants(child)));
        }

        private void Walk(Element element, int indent)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer tap)
            {
                int number = Add(Kind.Tap, a => tap.SendTapped(view));
                Line(indent, $"[{number}] (touch)");
                indent++;
            }
            switch (element)
            {
                case SymbolButton symbolButton:
                    bool enabled = symbolButton.IsClickable && symbolButton.Command?.CanExecute(null) != false;
                    int button = Add(Kind.Tap, a => { if (enabled) symbolButton.Command?.Execute(null); });
                    Line(indent, $"[{button}] <{symbolButton.Text}>{(enabled ? "" : " (disabled)")}" +
                                 (string.IsNullOrEmpty(symbolButton.Description) ? "" : " " + symbolButton.Description) +
                                 (symbolButton.DisplayCount ? $" ({symbolButton.Count})" : ""));
                    return;
                case Button plainButton:
                    int pressed = Add(Kind.Tap, a => { if (plainButton.IsEnabled) ((IButtonController) plainButton).SendClicked(); });
                    Line(indent, $"[{pressed}] <{plainButton.Text}>{(plainButton.IsEnabled ? "" : " (disabled)")}");
                    return;
                case Entry entry:
                    // This sets the whole text at once, so TextChanged fires a single time. Unlike
                    // typing on a phone keyboard and pressing its done key, it never raises
                    // Entry.Completed, so any handler on Completed does not run here.
                    int typed = Add(Kind.Type, a => entry.Text = a);
                    Line(indent, $"[{typed}] {entry.Placeholder}: {(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)}");
                    return;
                case Picker picker:
                    int picked = Add(Kind.Pick, a => picker.SelectedIndex = int.TryParse(a, out int index) ? index - 1 : picker.Items.IndexOf(a));
                    Line(indent, $"[{picked}] {picker.Title}: {picker.SelectedItem} (choices: {string.Join(", ", picker.Items.Select((item, i) => $"{i + 1} {item}"))})");
                    return;
                case SynoviaSymbol _:
                    return;
                case Label label:
                    if (!string.IsNullOrWhiteSpace(label.Text))
                    {
                        Line(indent, label.Text);
                    }
                    return;
                case ProgressBar progressBar:
                    Line(indent, $"progress {progressBar.Progress:P0}");
                    return;
                case ListView list:
                    RenderList(list, indent);
                    return;
                case CookieWebView webView:
                    RenderWebView(webView, indent);
                    return;
            }
            foreach (var child in Children(element))
            {
                Walk(child, indent);
            }
        }

        private void RenderList(ListView list, int indent)
        {
            if (list.IsRefreshing)
            {
                Line(indent, "(refreshing)");
            }
            foreach (var entry in list.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>())
            {
                if (list.IsGroupingEnabled)
                {
                    if (list.GroupHeaderTemplate != null)
                    {
                        Walk(Create(list.GroupHeaderTemplate, entry, list), indent);
                    }
                    foreach (var item in (IEnumerable) entry)
                    {
                        RenderRow(list, item, indent + 1);
                    }
                }
                else
                {
                    RenderRow(list, entry, indent);
                }
            }
        }

        private void RenderRow(ListView list, object item, int indent)
        {
            // A tap here only sets SelectedItem, which raises ItemSelected. Unlike a touch on a
            // Xamarin.Forms ListView, it raises no ItemTapped. Tapping the row that is already
            // selected changes nothing and raises no event at all, where a real touch would raise
            // ItemTapped again.
            int row = Add(Kind.Tap, a => list.SelectedItem = item);
            var cell = Create(list.ItemTemplate, item, list);
            var outer = text;
            text = new StringBuilder();
            if (cell is TextCell textCell)
            {
                Line(0, textCell.Text + (string.IsNullOrEmpty(textCell.Detail) ? "" : " " + textCell.Detail));
            }
            else
            {
                Walk(cell, 0);
            }
            string rowText = string.Join(" | ", text.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
            text = outer;
            Line(indent, $"[{row}] row: {rowText}");
            foreach (var menuItem in cell.ContextActions)
            {
                // This runs only the menu item's Command with its parameter. Xamarin.Forms also
                // raises the MenuItem's Clicked event when a context action is chosen, but this
                // stub skips that, so handlers on Clicked never run.
                int menu = Add(Kind.Tap, a => menuItem.Command?.Execute(menuItem.CommandParameter));
                Line(indent + 1, $"[{menu}] (hold) <{menuItem.Text}>");
            }
        }

        private static Cell Create(DataTemplate template, object item, ListView list)
        {
            if (template is DataTemplateSelector selector)
            {
                template = selector.SelectTemplate(item, list);
            }
            var content = template?.CreateContent();
            var cell = content as Cell ?? new ViewCell { View = content as View ?? new Label { Text = item?.ToString() } };
            cell.Parent = list;
            cell.BindingContext = item;
            return cell;
        }

        private void RenderWebView(CookieWebView webView, int indent)
        {
            if (!webViews.TryGetValue(webView, out var renderer))
            {
                renderer = (WebViewRenderer) Platform.CreateRendererWithContext(webView, phone.Activity);
                webViews[webView] = renderer;
            }
            Line(indent, $"web page {renderer.Control.Url}");
            string body = System.Text.RegularExpressions.Regex.Replace(renderer.Control.Html, "<a [^>]*>.*?</a>|<[^>]+>", " ");
            if (!string.IsNullOrWhiteSpace(body))
            {
                Line(indent, System.Text.RegularExpressions.Regex.Replace(body, "\\s+", " ").Trim());
            }
            foreach (var link in renderer.Control.Links)
            {
                int number = Add(Kind.Tap, a => renderer.Control.FollowLink(link.Value));
                Line(indent, $"[{number}] (link) {link.Key}");
            }
        }

        /// <summary>
        /// What happened outside the app since the last command: activities it started (an
        /// e-mail), toasts, and mails the sign-in service sent.
        /// </summary>
        private void RenderPhoneEvents()
        {
            foreach (var intent in Snapshot(Android.App.Application.StartedActivities).Skip(activitiesShown))
            {
                Line(0, $"(Android opens {intent.Action}{(intent.Type == null ? "" : " " + intent.Type)}" +
                        $"{(intent.Extras.GetStringArray(Android.Content.Intent.ExtraEmail) is string[] to ? " to " + string.Join(", ", to) : "")}" +
                        $"{(intent.Data == null ? "" : " " + intent.Data)})");
            }
            foreach (var toast in Snapshot(Android.App.Application.Toasts).Skip(toastsShown))
            {
                Line(0, $"(toast: {toast})");
            }
            foreach (var mail in Snapshot(phone.Cloud.RecoveryRequests).Skip(mailsShown))
            {
                Line(0, $"(the sign-in service mails a password reset to {mail})");
            }
        }

        private void MarkPhoneEventsSeen()
        {
            activitiesShown = Snapshot(Android.App.Application.StartedActivities).Count;
            toastsShown = Snapshot(Android.App.Application.Toasts).Count;
            mailsShown = Snapshot(phone.Cloud.RecoveryRequests).Count;
        }

        private static List<T> Snapshot<T>(List<T> list)
        {
            lock (list)
            {
                return list.ToList();
            }
        }

        private void RenderDialog(AndroidDialog dialog)
        {
            Line(0, $"=== DIALOG: {dialog.Title} ===");
            if (!string.IsNullOrEmpty(dialog.Message))
            {
                Line(0, dialog.Message);
            }
            if (dialog is Android.App.ProgressDialog progress && progress.Style == Android.App.ProgressDialogStyle.Horizontal)
            {
                Line(0, $"progress {progress.Progress}%");
            }
            foreach (var view in dialog.Views.Skip(dialog.Views.FirstOrDefault() is TextView title && title.Text == dialog.Title ? 1 : 0))
            {
                WalkAndroid(dialog, view);
            }
            foreach (var button in dialog.Buttons)
            {
                int number = Add(Kind.Tap, a => dialog.Press(button));
                Line(0, $"[{number}] <{button.Text}>{(button.Enabled ? "" : " (disabled)")}");
            }
        }

        private void WalkAndroid(AndroidDialog dialog, Android.Views.View view)
        {
            switch (view)
            {
                case CheckBox checkBox:
                    int box = Add(Kind.Tap, a => dialog.Press(checkBox));
                    Line(0, $"[{box}] [{(checkBox.Checked ? "x" : " ")}] {checkBox.Text}");
                    return;
                case EditText editText:
                    int typed = Add(Kind.Type, a => editText.Text = a);
                    Line(0, $"[{typed}] {editText.Hint}: {editText.Text}");
                    return;
                case TextView textView:
                    if (!string.IsNullOrWhiteSpace(textView.Text) && textView.Typeface?.Asset?.Contains("Symbol") != true)
                    {
                        Line(0, textView.Text);
                    }
                    return;
            }
            foreach (var child in view.Children)
            {
                WalkAndroid(dialog, child);
            }
        }
    }
}
