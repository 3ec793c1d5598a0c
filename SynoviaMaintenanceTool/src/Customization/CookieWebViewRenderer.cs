/*
 * Hooks a custom Android WebViewClient into the Forms CookieWebView so that the shared view learns
 * about native navigation. The renderer installs the client once. The client passes each
 * URL-loading decision to the view's ShouldOverrideUrlLoading delegate, refreshes CanGoBack when a
 * page starts and when it finishes, and raises the view's navigating and navigated callbacks. The
 * navigated callback carries the cookie header that Android's CookieManager holds for the finished
 * URL, and HTTP authentication challenges from any host or realm are answered with fixed
 * credentials.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Webkit;
using Synovia.MaintenanceTool.Controls;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(CookieWebView), typeof(Synovia.MaintenanceTool.Customization.CookieWebViewRenderer))]

namespace Synovia.MaintenanceTool.Customization
{
    public class CookieWebViewRenderer : WebViewRenderer
    {
        public CookieWebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            // The client is installed only on first attachment to an element, and it keeps the
            // CookieWebView it is given here.
            if (e.OldElement == null)
            {
                Control.SetWebViewClient(new CookieWebViewClient(CookieWebView));
            }
        }

        public CookieWebView CookieWebView => Element as CookieWebView;
    }

    internal class CookieWebViewClient : WebViewClient
    {
        private readonly CookieWebView cookieWebView;

        internal CookieWebViewClient(CookieWebView cookieWebView) => this.cookieWebView = cookieWebView;

        public override void OnReceivedHttpAuthRequest(global::Android.Webkit.WebView view, HttpAuthHandler handler, string host, string realm)
        {
            handler.Proceed("MaintenanceTool", "<PASSWORD_PLACEHOLDER>");
        }
        
        [Obsolete("deprecated")]
        public override bool ShouldOverrideUrlLoading(global::Android.Webkit.WebView view, string url)
        {
            // Older API levels call this string overload instead. With no delegate set, false lets
            // the WebView load the URL itself.
            return cookieWebView.ShouldOverrideUrlLoading?.Invoke(url) ?? false;
        }

        public override bool ShouldOverrideUrlLoading(global::Android.Webkit.WebView view, IWebResourceRequest request)
        {
            return cookieWebView.ShouldOverrideUrlLoading?.Invoke(request.Url.ToString()) ?? false;
        }

        public override void OnPageStarted(global::Android.Webkit.WebView view, string url, Bitmap favicon)
        {
            base.OnPageStarted(view, url, favicon);

            cookieWebView.CanGoBack = view.CanGoBack();
            cookieWebView.OnNavigating(new CookieNavigationEventArgs {Url = url});
        }

        public override void OnPageFinished(global::Android.Webkit.WebView view, string url)
        {
            // The cookies are read before OnNavigated is raised, so subscribers get them as stored
            // once the page finished; the header is null when none are held for the URL.
            var cookieHeader = CookieManager.Instance.GetCookie(url);
            cookieWebView.CanGoBack = view.CanGoBack();
            cookieWebView.OnNavigated(new CookieNavigatedEventArgs {CookieHeader = cookieHeader, Url = url});
        }
    }
}
