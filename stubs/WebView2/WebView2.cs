// Stand-in for the Edge WebView2 control (Microsoft.Web.WebView2.WinForms and .Core): the Edge runtime does not run
// here. Navigate does a plain HTTP GET; no script runs, so ExecuteScriptAsync answers "null" and no page posts a message.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control, ISupportInitialize
    {
        private readonly TaskCompletionSource<bool> _created = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        public CoreWebView2 CoreWebView2 { get; private set; }
        public Uri Source { get; internal set; }
        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;

        public void BeginInit() { }
        public void EndInit() { }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            _created.TrySetResult(true);
        }

        /// <summary>
        /// The environment argument is ignored, so a browser folder or user data folder given to
        /// CreateAsync has no effect here, unlike WebView2.
        /// </summary>
        public async Task EnsureCoreWebView2Async(CoreWebView2Environment environment = null)
        {
            await _created.Task;
            if (CoreWebView2 == null)
                CoreWebView2 = new CoreWebView2(this);
        }

        public Task<string> ExecuteScriptAsync(string script) => Task.FromResult("null");

        internal void OnNavigationCompleted() => NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs());
    }
}

namespace Microsoft.Web.WebView2.Core
{
    public enum CoreWebView2WebResourceContext { All = 0 }

    public class CoreWebView2Environment
    {
        /// <summary>As in WebView2, the task completes through the calling thread's message loop, so blocking that thread on it never ends.</summary>
        public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder = null, string userDataFolder = null)
        {
            var created = new TaskCompletionSource<CoreWebView2Environment>();
            SynchronizationContext caller = SynchronizationContext.Current ?? new SynchronizationContext();
            caller.Post(state => created.SetResult(new CoreWebView2Environment()), null);
            return created.Task;
        }

        /// <summary>
        /// This gives this assembly's version, whereas WebView2 reports the version of the
        /// installed Edge runtime.
        /// </summary>
        public static string GetAvailableBrowserVersionString() => typeof(CoreWebView2Environment).Assembly.GetName().Version.ToString();
    }

    public class CoreWebView2Cookie { internal string Name, Value, Domain, Path; }

    public class CoreWebView2CookieManager
    {
        internal readonly List<CoreWebView2Cookie> Cookies = new List<CoreWebView2Cookie>();

        public CoreWebView2Cookie CreateCookie(string name, string value, string domain, string path) =>
            new CoreWebView2Cookie { Name = name, Value = value, Domain = domain, Path = path };

        public void AddOrUpdateCookie(CoreWebView2Cookie cookie)
        {
            Cookies.RemoveAll(c => c.Name == cookie.Name && c.Domain == cookie.Domain && c.Path == cookie.Path);
            Cookies.Add(cookie);
        }
    }

    public class CoreWebView2HttpRequestHeaders
    {
        internal WebHeaderCollection Headers;
        public void SetHeader(string name, string value) => Headers[name] = value;
    }

    public class CoreWebView2WebResourceRequest { public CoreWebView2HttpRequestHeaders Headers { get; internal set; } }
    public class CoreWebView2WebResourceRequestedEventArgs : EventArgs { public CoreWebView2WebResourceRequest Request { get; internal set; } }
    public class CoreWebView2DOMContentLoadedEventArgs : EventArgs { }
    public class CoreWebView2NavigationCompletedEventArgs : EventArgs { }
    public class CoreWebView2WebMessageReceivedEventArgs : EventArgs
    {
        private string _message;
        public string TryGetWebMessageAsString() => _message;
    }

    public class CoreWebView2
    {
        private readonly WinForms.WebView2 _view;
        private readonly List<Regex> _filters = new List<Regex>();

        internal CoreWebView2(WinForms.WebView2 view) { _view = view; }

        public CoreWebView2CookieManager CookieManager { get; } = new CoreWebView2CookieManager();
        public event EventHandler<CoreWebView2DOMContentLoadedEventArgs> DOMContentLoaded;
        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived { add { } remove { } } // no page posts one
        public event EventHandler<CoreWebView2WebResourceRequestedEventArgs> WebResourceRequested;

        /// <summary>
        /// resourceContext is ignored, so every request whose URI matches the pattern is reported,
        /// whatever its kind. The * of the pattern becomes a match of any characters.
        /// </summary>
        public void AddWebResourceRequestedFilter(string uri, CoreWebView2WebResourceContext resourceContext) =>
            _filters.Add(new Regex("^" + Regex.Escape(uri).Replace("\\*", ".*") + "$"));

        public void Navigate(string uri)
        {
            CoreWebView2Cookie[] jar = CookieManager.Cookies.ToArray();
            Regex[] filters = _filters.ToArray();
            new Thread(() => Load(new Uri(uri), jar, filters)) { IsBackground = true }.Start();
        }

        private void Load(Uri uri, CoreWebView2Cookie[] jar, Regex[] filters)
        {
            try
            {
                // Redirects are followed here, so each hop gets its own cookies and filtered headers.
                for (int hop = 0; hop < 20; hop++)
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
                    request.AllowAutoRedirect = false;
                    // Only cookies added through the cookie manager before Navigate are sent.
                    // Set-Cookie headers of responses are never stored, whereas WebView2 keeps
                    // them as a browser does.
                    string[] cookies = jar.Where(c => ("." + uri.Host).EndsWith("." + c.Domain.TrimStart('.')) && uri.AbsolutePath.StartsWith(c.Path))
                        .Select(c => c.Name + "=" + c.Value).ToArray();
                    if (cookies.Length > 0)
                        request.Headers["Cookie"] = string.Join("; ", cookies);
                    if (filters.Any(f => f.IsMatch(uri.AbsoluteUri)))
                    {
                        var args = new CoreWebView2WebResourceRequestedEventArgs { Request = new CoreWebView2WebResourceRequest { Headers = new CoreWebView2HttpRequestHeaders { Headers = request.Headers } } };
                        _view.Invoke((Action)(() => WebResourceRequested?.Invoke(this, args)));
                    }
                    HttpWebResponse response;
                    try { response = (HttpWebResponse)request.GetResponse(); }
                    catch (WebException e) when (e.Response != null) { response = (HttpWebResponse)e.Response; }
                    using (response)
                    {
                        string location = response.Headers["Location"];
                        if ((int)response.StatusCode / 100 != 3 || location == null)
                            break;
                        uri = new Uri(uri, location);
                    }
                }
            }
            catch (Exception) { } // an unreachable page still completes its navigation

            try
            {
                _view.BeginInvoke((Action)(() =>
                {
                    _view.Source = uri;
                    DOMContentLoaded?.Invoke(this, new CoreWebView2DOMContentLoadedEventArgs());
                    _view.OnNavigationCompleted();
                }));
            }
            catch (InvalidOperationException) { } // the view was closed meanwhile
        }
    }
}
