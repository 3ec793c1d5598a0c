/*
 * Delegate signatures for web view navigation events, carrying CookieNavigatedEventArgs after
 * navigation and CookieNavigationEventArgs while navigating.
 */
using Synovia.Core.Logging;
using Xamarin.Forms;

namespace Synovia.MaintenanceTool.Controls
{
    public delegate void WebViewNavigatedHandler(object sender, CookieNavigatedEventArgs args);

    public delegate void WebViewNavigatingHandler(object sender, CookieNavigationEventArgs args);
}
