using System;
using Xamarin.Forms;

namespace Synovia.MaintenanceTool.Controls
{
    public class CookieNavigationEventArgs : EventArgs
    {
        public string Url { get; set; }
    }

    public class CookieNavigatedEventArgs : EventArgs
    {
        public string Url { get; set; }

        /// <summary>
        /// The page's cookies as a Cookie header.
        /// </summary>
        public string CookieHeader { get; set; }
    }

    /// <summary>
    /// A web view that tells its page's cookies and lets the app take over links
    /// (ShouldOverrideUrlLoading returns true for a link the app handles). The platform renderer
    /// raises the navigation events.
    /// </summary>
    public class CookieWebView : WebView
    {
        public Func<string, bool> ShouldOverrideUrlLoading { get; set; }

        public new bool CanGoBack { get; set; }

        public new event WebViewNavigatingHandler Navigating;

        public new event WebViewNavigatedHandler Navigated;

        public void OnNavigating(CookieNavigationEventArgs args)
        {
            Navigating?.Invoke(this, args);
        }

        public void OnNavigated(CookieNavigatedEventArgs args)
        {
            Navigated?.Invoke(this, args);
        }
    }
}
