/*
 * Stand-in for the Android host: the WebView. LoadUrl starts a page on the UI thread
 * (OnPageStarted), fetches it with an HttpClient that goes through the device's proxy, hands a
 * redirect to ShouldOverrideUrlLoading, and ends in OnPageFinished, or OnReceivedError when the
 * network fails. A tapped link (Follow) asks ShouldOverrideUrlLoading first; a LoadUrl that the
 * client makes itself replaces that navigation. A view whose activity has finished stops working.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.RegularExpressions;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using AndroidHost;

namespace Android.Webkit
{
    public enum ClientError { Unknown = -1, HostLookup = -2, Connect = -6 }

    public interface IValueCallback { void OnReceiveValue(object value); }

    public class PermissionRequest { }

    public class WebSettings
    {
        public bool JavaScriptEnabled { get; set; }
        public bool DatabaseEnabled { get; set; }
        public bool DomStorageEnabled { get; set; }
        public bool JavaScriptCanOpenWindowsAutomatically { get; set; }
    }

    public class CookieManager
    {
        public static CookieManager Instance { get; } = new CookieManager();
        public void SetAcceptThirdPartyCookies(WebView webview, bool accept) { }
    }

    public class WebViewClient
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
        public virtual void OnPageStarted(WebView view, string url, Bitmap favicon) { }
        public virtual void OnPageFinished(WebView view, string url) { }
        public virtual void OnReceivedError(WebView view, [GeneratedEnum] ClientError errorCode, string description, string failingUrl) { }
    }

    public class WebChromeClient
    {
        public class FileChooserParams { }
        public virtual bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams) => false;
        public virtual void OnPermissionRequest(PermissionRequest request) { }
    }

    public class WebView : View
    {
        static readonly HttpClient http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        WebViewClient client = new WebViewClient();
        WebChromeClient chrome = new WebChromeClient();
        readonly List<string> history = new List<string>();
        int navigation, loads;
        string started;

        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }
        public string Title { get; private set; }

        public static void SetWebContentsDebuggingEnabled(bool enabled) { }
        public void SetWebViewClient(WebViewClient client) => this.client = client;
        public void SetWebChromeClient(WebChromeClient client) => chrome = client;
        /// <summary>
        /// Nothing is cleared here; the shared HttpClient keeps no response cache, so every load
        /// fetches the page again anyway.
        /// </summary>
        public void ClearCache(bool includeDiskFiles) { }
        public void ClearHistory() => history.Clear();
        public bool CanGoBack() => history.Count > 1;

        public void GoBack()
        {
            history.RemoveAt(history.Count - 1);
            LoadUrl(history[^1]);
        }

        public void LoadUrl(string url)
        {
            int id = ++navigation;
            loads++;
            Device.Post(() => Start(url, id));
        }

        /// <summary>Cancels the page being loaded; a started page then finishes, as on a phone.</summary>
        public void StopLoading()
        {
            navigation++;
            var url = started;
            started = null;
            if (url != null) Device.Post(() => { if (!Owner.IsFinishing) client.OnPageFinished(this, url); });
        }

        bool Current(int id) => id == navigation && !Owner.IsFinishing;

        void Start(string url, int id)
        {
            if (!Current(id)) return;
            started = url;
            client.OnPageStarted(this, url, null);
            if (Current(id)) Fetch(url, id);
        }

        async void Fetch(string url, int id)
        {
            HttpResponseMessage response = null;
            string page = null, error = null;
            try
            {
                if (!Device.Online) throw new HttpRequestException("net::ERR_INTERNET_DISCONNECTED");
                response = await http.GetAsync(url);
                page = await response.Content.ReadAsStringAsync();
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            if (!Current(id)) return;
            started = null;
            // Every failure, going offline included, is reported here as HostLookup with the
            // exception's message, whereas a real WebView picks the error code from the kind of
            // failure.
            if (error != null)
                client.OnReceivedError(this, ClientError.HostLookup, error, url);
            else if (response.Headers.Location != null)
                Follow(new Uri(new Uri(url), response.Headers.Location).ToString());
            else
            {
                Url = url;
                // The title is taken from the first title tag of the raw HTML; no script runs
                // here, so the JavaScript settings above change nothing.
                Title = Regex.Match(page, "<title>(.*?)</title>").Groups[1].Value;
                if (history.Count == 0 || history[^1] != url) history.Add(url);
                client.OnPageFinished(this, url);
            }
        }

        /// <summary>A link or a redirect: loaded unless the client overrides it.</summary>
        internal void Follow(string url)
        {
            int before = loads;
            if (!client.ShouldOverrideUrlLoading(this, url) && loads == before && !Owner.IsFinishing) LoadUrl(url);
        }

        /// <summary>The page's file input; the callback records what it receives.</summary>
        internal bool ChooseFile() => chrome.OnShowFileChooser(this, new Callback(), new WebChromeClient.FileChooserParams());

        class Callback : IValueCallback
        {
            public void OnReceiveValue(object value) =>
                Device.FileInput = value is Net.Uri[] uris ? string.Join(" ", (object[])uris) : "null";
        }
    }
}
