using Android.Webkit;
using Synovia.Core;

namespace Synovia.MaintenanceTool.Services
{
    /// <summary>
    /// Clears what the data store's web view keeps: its cache and the cookies.
    /// </summary>
    public class PlatformService : IPlatformService
    {
        private readonly IContextProvider contextProvider;

        public PlatformService(IContextProvider contextProvider)
        {
            this.contextProvider = contextProvider;
        }

        public void ClearWebViewCache()
        {
            new WebView(contextProvider.Context).ClearCache(true);
        }

        public void ClearCookies()
        {
            CookieManager.Instance.RemoveAllCookies(null);
            CookieManager.Instance.Flush();
        }
    }
}
