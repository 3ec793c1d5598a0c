/*
 * Exercises the phone-side dialog service and the cookie-passing web view renderer directly,
 * without a PhoneSession. The constructor gives each test a new data folder, starts Xamarin.Forms
 * on a new activity and builds the dialog service. Tests then read the shown dialog through
 * Dialog.Current and press its views and buttons as a user would.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Widget;
using Synovia.Core.Storage;
using Synovia.Core.WifiDirect;
using Synovia.MaintenanceTool.Controls;
using Synovia.MaintenanceTool.Dialogs;
using Synovia.MaintenanceTool.Localization;
using Synovia.MaintenanceTool.ViewModels;
using Xamarin.Forms.Platform.Android;
using Synovia.Core.Tests;
using Xunit;

namespace Synovia.MaintenanceTool.Tests
{
    public class PhoneHeadTests
    {
        private readonly ContextProvider contextProvider;
        private readonly DialogService dialogService;

        public PhoneHeadTests()
        {
            // A unique folder per test instance keeps settings from earlier tests out of the
            // translation provider.
            Application.DataDirectory = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "app-tests", Guid.NewGuid().ToString());
            var activity = new Activity();
            Xamarin.Forms.Forms.Init(activity, null);
            contextProvider = new ContextProvider(activity);
            var translations = new TranslationProvider(new SettingsStorage(new InternalStorage(contextProvider)));
            dialogService = new DialogService(contextProvider, translations,
                new WifiDirectConnection(contextProvider, new WifiBroadcastReceiver()));
        }

        /// <summary>
        /// Polls every 20 ms for up to 2 seconds until a dialog is shown, and returns null if none
        /// appears in that time.
        /// </summary>
        private static async Task<Dialog> ShownDialog()
        {
            for (int i = 0; i < 100 && Dialog.Current == null; i++)
            {
                await Task.Delay(20);
            }
            return Dialog.Current;
        }

        private static Button ButtonOf(Dialog dialog, DialogButtonType type)
        {
            // The cast expects the shown dialog to be an AlertDialog, and the button type is
            // passed as the int GetButton takes.
            return ((Android.Support.V7.App.AlertDialog) dialog).GetButton((int) type);
        }

        [Fact]
        public async Task DialogWithCheckBoxReturnsButtonAndBox()
        {
            // DisplayDialog only completes once the dialog is answered, so it runs on another task
            // while this one finds and presses the dialog's views.
            var result = Task.Run(() => dialogService.DisplayDialog(new DialogSettings
            {
                Title = "Delete", Message = "Sure?", PositiveButtonText = "Yes", NegativeButtonText = "No", CheckBoxText = "Remember"
            }));
            var dialog = await ShownDialog();
            Assert.Equal("Delete", dialog.Title);
            var checkBox = dialog.Views.Select(v => v.FindViewById(Resource.Id.checkBoxDialog)).OfType<CheckBox>().Single();
            Assert.Equal("Remember", checkBox.Text);

            dialog.Press(checkBox);
            dialog.Press(ButtonOf(dialog, DialogButtonType.Positive));

            var answer = await result;
            Assert.True(answer.Accepted);
            // The answer carries both the pressed button and the check box state, and the dialog
            // is gone afterwards.
            Assert.True(answer.CheckBox);
            Assert.Null(Dialog.Current);
        }

        [Fact]
        public async Task DialogsClosedWithoutAButtonEndTheirWait()
        {
            var result = Task.Run(() => dialogService.DisplayDialog(new DialogSettings { Title = "Delete", PositiveButtonText = "Yes" }));
            await ShownDialog();
            // Closing from code must end the waiting call as not accepted; the 5-second limit
            // keeps a hung wait from blocking the test.
            dialogService.CloseDialog();
            Assert.False((await result.WaitAsync(TimeSpan.FromSeconds(5))).Accepted);

            dialogService.DisplaySpinnerDialog("Wait", "Working");
            Assert.Equal("Wait", (await ShownDialog()).Title);
            dialogService.CloseDialog();
            // The spinner call returns at once, and the short delay lets the close take effect
            // before checking.
            await Task.Delay(100);
            Assert.Null(Dialog.Current);
        }

        [Fact]
        public async Task CookieWebViewRendererPassesCookiesAndOrderLinks()
        {
            string authorization = null;
            // The server answers a request without credentials with a Basic challenge. It sets the
            // session cookie and serves the order link only once an Authorization header arrives.
            using var server = new LocalHttpServer(context =>
            {
                authorization = context.Request.Headers["Authorization"];
                if (authorization == null)
                {
                    context.Response.StatusCode = 401;
                    context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"store\"");
                    return;
                }
                context.Response.AppendCookie(new System.Net.Cookie("session", "s1"));
                var page = System.Text.Encoding.UTF8.GetBytes("<html><a href=\"/orders/1_order.json\">Order 1</a></html>");
                context.Response.OutputStream.Write(page);
            });
            var webView = new CookieWebView();
            string cookies = null, overridden = null;
            webView.Navigated += (s, e) => cookies = e.CookieHeader;
            // Returning true for order JSON links takes them over from the web view, which is why
            // following the link below leaves the view's URL at /store.
            webView.ShouldOverrideUrlLoading = url => (overridden = url).Contains("_order.json");

            var renderer = (WebViewRenderer) Platform.CreateRendererWithContext(webView, contextProvider.Context);
            webView.Source = server.Url + "store";
            await Task.Delay(100);

            Assert.NotNull(authorization);
            // The renderer reports the loaded page's cookie header through Navigated as
            // name=value.
            Assert.Equal("session=s1", cookies);
            var link = Assert.Single(renderer.Control.Links);
            Assert.Equal("Order 1", link.Key);
            renderer.Control.FollowLink(link.Value);
            Assert.EndsWith("/orders/1_order.json", overridden);
            Assert.EndsWith("/store", renderer.Control.Url);
        }
    }
}
