// Stand-in for Android.Webkit of Mono.Android: a web view that loads pages over HTTP, asks its
// client for HTTP auth, keeps cookies in CookieManager, lists the page's links and follows one
// through its client's ShouldOverrideUrlLoading.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Graphics;

namespace Android.Webkit
{
    public interface IWebResourceRequest
    {
        Android.Net.Uri Url { get; }
    }

    public interface IValueCallback
    {
    }

    public class HttpAuthHandler : Java.Lang.Object
    {
        internal string User { get; private set; }

        internal string Password { get; private set; }

        public void Proceed(string username, string password)
        {
            User = username;
            Password = password;
        }

        public void Cancel()
        {
        }
    }

    public class CookieManager : Java.Lang.Object
    {
        private CookieContainer cookies = new CookieContainer();

        public static CookieManager Instance { get; } = new CookieManager();

        internal CookieContainer Container => cookies;

        public string GetCookie(string url)
        {
            string header = cookies.GetCookieHeader(new Uri(url));
            return string.IsNullOrEmpty(header) ? null : header;
        }

        public void SetCookie(string url, string value)
        {
            cookies.SetCookies(new Uri(url), value);
        }

        public void RemoveAllCookies(IValueCallback callback)
        {
            // The callback is never called here; Android passes it whether any cookies were
            // removed.
            cookies = new CookieContainer();
        }

        public void Flush()
        {
        }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnReceivedHttpAuthRequest(WebView view, HttpAuthHandler handler, string host, string realm)
        {
            handler.Cancel();
        }

        public virtual bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            return false;
        }

        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
        {
            return ShouldOverrideUrlLoading(view, request.Url.ToString());
        }

        public virtual void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
        }

        public virtual void OnPageFinished(WebView view, string url)
        {
        }
    }

    public class WebView : Android.Views.View
    {
        private readonly List<string> history = new List<string>();
        private WebViewClient client = new WebViewClient();

        public WebView(Context context) : base(context)
        {
        }

        public string Url => history.LastOrDefault();

        /// <summary>
        /// Hook: the loaded page's HTML.
        /// </summary>
        public string Html { get; private set; } = string.Empty;

        /// <summary>
        /// Hook: the loaded page's links as (text, absolute URL).
        /// </summary>
        public IList<KeyValuePair<string, string>> Links { get; private set; } = new List<KeyValuePair<string, string>>();

        public void SetWebViewClient(WebViewClient webViewClient)
        {
            client = webViewClient;
        }

        public void LoadUrl(string url)
        {
            // Loads synchronously: OnPageStarted, the HTTP fetch and OnPageFinished all run before
            // LoadUrl returns, whereas Android loads in the background.
            client.OnPageStarted(this, url, null);
            Load(url);
            history.Add(url);
            client.OnPageFinished(this, url);
        }

        /// <summary>
        /// Hook: a touch on a link; the client may take it over, else the page loads.
        /// </summary>
        public void FollowLink(string url)
        {
            if (!client.ShouldOverrideUrlLoading(this, new Request(Android.Net.Uri.Parse(url))))
            {
                LoadUrl(url);
            }
        }

        public bool CanGoBack()
        {
            return history.Count > 1;
        }

        public void GoBack()
        {
            if (CanGoBack())
            {
                history.RemoveAt(history.Count - 1);
                string url = history.Last();
                history.RemoveAt(history.Count - 1);
                LoadUrl(url);
            }
        }

        public void ClearCache(bool includeDiskFiles)
        {
            Html = string.Empty;
        }

        private void Load(string url)
        {
            using (var handler = new HttpClientHandler { CookieContainer = CookieManager.Instance.Container })
            using (var http = new HttpClient(handler))
            {
                try
                {
                    var response = http.GetAsync(url).GetAwaiter().GetResult();
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        var uri = new Uri(url);
                        var auth = new HttpAuthHandler();
                        // The realm passed here is the raw parameter text of the first
                        // WWW-Authenticate header, so Basic realm="x" gives realm="x" with its
                        // quotes, not the bare realm Android passes.
                        client.OnReceivedHttpAuthRequest(this, auth, uri.Host, response.Headers.WwwAuthenticate.FirstOrDefault()?.Parameter);
                        if (auth.User != null)
                        {
                            var request = new HttpRequestMessage(HttpMethod.Get, url);
                            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic",
                                Convert.ToBase64String(Encoding.UTF8.GetBytes(auth.User + ":" + auth.Password)));
                            response = http.SendAsync(request).GetAwaiter().GetResult();
                        }
                    }
                    Html = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                }
                catch (HttpRequestException exception)
                {
                    // A failed request leaves this text as the page, and no error callback reaches
                    // the client, unlike Android, which calls the client's OnReceivedError.
                    Html = "<html><body>Web page not available: " + WebUtility.HtmlEncode(exception.Message) + "</body></html>";
                }
            }
            Links = Regex.Matches(Html, "<a [^>]*href=\"([^\"]+)\"[^>]*>(.*?)</a>", RegexOptions.Singleline | RegexOptions.IgnoreCase)
                .Cast<Match>()
                .Select(m => new KeyValuePair<string, string>(Regex.Replace(m.Groups[2].Value, "<[^>]+>", string.Empty).Trim(),
                    new Uri(new Uri(url), WebUtility.HtmlDecode(m.Groups[1].Value)).ToString()))
                .ToList();
        }

        private class Request : IWebResourceRequest
        {
            public Request(Android.Net.Uri url)
            {
                Url = url;
            }

            public Android.Net.Uri Url { get; }
        }
    }
}
