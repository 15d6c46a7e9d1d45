// Stand-in for WebView2's core API on machines other than Windows. It renders nothing itself: it
// starts Debian's Chromium headless and drives the page over the DevTools protocol, so that pages,
// injected scripts, cookies and forms run for real. Only the members the program calls are here.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2Environment
    {
        private const string Flags = "--headless --no-sandbox --disable-gpu --no-first-run --disable-background-networking " +
            "--disable-component-update --disable-sync --disable-quic --remote-debugging-port=0";
        /// <summary>
        /// Set only by CreateAsync, whose one parameter is this folder; in WebView2, CreateAsync's
        /// first parameter is the browser executable folder and the user data folder is its second.
        /// </summary>
        private string _userDataFolder;

        /// <summary>Chromium's version; throws when Chromium can't be run.</summary>
        public static string GetAvailableBrowserVersionString()
        {
            // When chromium can't be found, Process.Start's own exception comes out here, not the
            // WebView2RuntimeNotFoundException that WebView2 throws when no runtime is installed.
            using (var p = Process.Start(new ProcessStartInfo("chromium", "--version") { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                string line = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return line.Split(' ')[1];
            }
        }

        /// <summary>The folder is Chromium's profile, so cookies are kept between runs.</summary>
        public static Task<CoreWebView2Environment> CreateAsync(string userDataFolder = null)
            => Task.FromResult(new CoreWebView2Environment { _userDataFolder = userDataFolder });

        internal async Task<CoreWebView2> StartAsync(Control owner)
        {
            var browser = Process.Start(new ProcessStartInfo("chromium", $"{Flags} \"--user-data-dir={_userDataFolder}\" about:blank")
            { UseShellExecute = false, RedirectStandardError = true });
            string line;
            do line = await browser.StandardError.ReadLineAsync();
            while (line != null && !line.StartsWith("DevTools listening on "));
            if (line == null) throw new InvalidOperationException("Chromium did not start.");
            _ = browser.StandardError.ReadToEndAsync();

            var port = new Uri(line.Substring(22)).Port;
            var targets = JArray.Parse(await new WebClient { Proxy = null }.DownloadStringTaskAsync($"http://127.0.0.1:{port}/json/list"));
            var socket = new ClientWebSocket();
            await socket.ConnectAsync(new Uri((string)targets.First(t => (string)t["type"] == "page")["webSocketDebuggerUrl"]), CancellationToken.None);
            var core = new CoreWebView2(owner, browser, socket);
            await core.Send("Page.enable");
            await core.Send("Runtime.enable");
            await core.Send("Fetch.enable", new { handleAuthRequests = true, patterns = new[] { new { resourceType = "Document" } } });
            // window.chrome.webview.postMessage arrives as Runtime.bindingCalled.
            await core.Send("Runtime.addBinding", new { name = "__webviewPostMessage" });
            await core.AddScriptToExecuteOnDocumentCreatedAsync("window.chrome = window.chrome || {}; window.chrome.webview = " +
                "{ postMessage: function (m) { __webviewPostMessage(JSON.stringify(m)); } };");
            return core;
        }
    }

    public class CoreWebView2
    {
        private readonly Control _owner;
        private readonly Process _browser;
        private readonly ClientWebSocket _socket;
        private readonly SemaphoreSlim _sending = new SemaphoreSlim(1);
        private readonly ConcurrentDictionary<int, TaskCompletionSource<JObject>> _pending = new ConcurrentDictionary<int, TaskCompletionSource<JObject>>();
        private readonly BlockingCollection<Action> _events = new BlockingCollection<Action>();
        private int _lastId;

        internal CoreWebView2(Control owner, Process browser, ClientWebSocket socket)
        {
            _owner = owner;
            _browser = browser;
            _socket = socket;
            Task.Run(ReceiveAsync);
            // Events are raised on the UI thread, as the real control raises them. Mono's BeginInvoke
            // waits while the UI thread is busy, so it is called from this thread, not the receiving one.
            new Thread(() => { try { foreach (var raise in _events.GetConsumingEnumerable()) _owner.BeginInvoke(raise); } catch { } }) { IsBackground = true }.Start();
        }

        public string Source { get; private set; } = "about:blank";
        public CoreWebView2Settings Settings { get; } = new CoreWebView2Settings();

        public event EventHandler<CoreWebView2DOMContentLoadedEventArgs> DOMContentLoaded;
        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;
        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;
        public event EventHandler<CoreWebView2BasicAuthenticationRequestedEventArgs> BasicAuthenticationRequested;
        internal event Action<JObject> ScreencastFrame;

        public async Task<string> AddScriptToExecuteOnDocumentCreatedAsync(string javaScript)
            => (string)(await Send("Page.addScriptToEvaluateOnNewDocument", new { source = javaScript }))["identifier"];

        /// <summary>The result as JSON text; "null" for undefined.</summary>
        public async Task<string> ExecuteScriptAsync(string javaScript)
        {
            var value = (await Send("Runtime.evaluate", new { expression = javaScript, returnByValue = true }))["result"]["value"];
            return value == null ? "null" : value.ToString(Formatting.None);
        }

        internal async Task<JObject> Send(string method, object parameters = null)
        {
            int id = Interlocked.Increment(ref _lastId);
            var reply = _pending[id] = new TaskCompletionSource<JObject>(TaskCreationOptions.RunContinuationsAsynchronously);
            var message = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { id, method, @params = parameters ?? new { } }));
            await _sending.WaitAsync();
            try { await _socket.SendAsync(new ArraySegment<byte>(message), WebSocketMessageType.Text, true, CancellationToken.None); }
            finally { _sending.Release(); }
            return await reply.Task;
        }

        private async Task ReceiveAsync()
        {
            var buffer = new byte[1 << 16];
            var message = new MemoryStream();
            try
            {
                while (true)
                {
                    var part = await _socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (part.MessageType == WebSocketMessageType.Close) return;
                    message.Write(buffer, 0, part.Count);
                    if (!part.EndOfMessage) continue;
                    var m = JObject.Parse(Encoding.UTF8.GetString(message.ToArray()));
                    message.SetLength(0);
                    if (m["id"] != null && _pending.TryRemove((int)m["id"], out var reply))
                    {
                        if (m["error"] != null) reply.SetException(new InvalidOperationException((string)m["error"]["message"]));
                        else reply.SetResult((JObject)m["result"]);
                    }
                    // Paused requests go on at once, even while the UI thread is busy.
                    else if ((string)m["method"] == "Fetch.requestPaused")
                        _ = Send("Fetch.continueRequest", new { requestId = (string)m["params"]["requestId"] });
                    else if (m["method"] != null) _events.Add(() => OnEvent((string)m["method"], (JObject)m["params"]));
                }
            }
            catch { } // the socket closes when the control is disposed
        }

        private void OnEvent(string method, JObject e)
        {
            switch (method)
            {
                case "Page.frameNavigated" when e["frame"]["parentId"] == null:
                    Source = (string)e["frame"]["url"];
                    break;
                case "Page.domContentEventFired":
                    DOMContentLoaded?.Invoke(this, new CoreWebView2DOMContentLoadedEventArgs());
                    break;
                case "Page.loadEventFired":
                    NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs());
                    break;
                case "Runtime.bindingCalled":
                    WebMessageReceived?.Invoke(this, new CoreWebView2WebMessageReceivedEventArgs((string)e["payload"]));
                    break;
                case "Page.screencastFrame":
                    ScreencastFrame?.Invoke(e);
                    break;
                case "Fetch.authRequired":
                    // Credentials set by the handler answer the challenge; none cancel it.
                    var args = new CoreWebView2BasicAuthenticationRequestedEventArgs { Uri = (string)e["request"]["url"] };
                    BasicAuthenticationRequested?.Invoke(this, args);
                    bool answer = !string.IsNullOrEmpty(args.Response.UserName);
                    _ = Send("Fetch.continueWithAuth", new
                    {
                        requestId = (string)e["requestId"],
                        authChallengeResponse = new { response = answer ? "ProvideCredentials" : "CancelAuth", username = args.Response.UserName ?? "", password = args.Response.Password ?? "" }
                    });
                    break;
            }
        }

        internal void Close()
        {
            // As the real runtime does, a form the page has just submitted still goes out; then
            // Chromium closes cleanly, so that it drops the session's cookies as a browser does.
            Thread.Sleep(300);
            _ = Send("Browser.close");
            if (!_browser.WaitForExit(5000)) _browser.Kill();
            _socket.Dispose();
            _events.CompleteAdding();
        }
    }

    public class CoreWebView2Settings
    {
        public bool AreDefaultContextMenusEnabled { get; set; } = true;
        public bool AreDevToolsEnabled { get; set; } = true;
        public bool IsZoomControlEnabled { get; set; } = true;
    }

    public class CoreWebView2CreationProperties { }

    public class CoreWebView2DOMContentLoadedEventArgs : EventArgs { }

    /// <summary>
    /// Carries no IsSuccess or WebErrorStatus, unlike WebView2's args, and is raised here on the
    /// page's load event.
    /// </summary>
    public class CoreWebView2NavigationCompletedEventArgs : EventArgs { }

    /// <summary>
    /// Offers only TryGetWebMessageAsString; WebView2's args also have WebMessageAsJson and Source.
    /// </summary>
    public class CoreWebView2WebMessageReceivedEventArgs : EventArgs
    {
        private readonly string _json;
        internal CoreWebView2WebMessageReceivedEventArgs(string json) => _json = json;

        /// <summary>The message when it is a string; otherwise throws, as WebView2 does.</summary>
        public string TryGetWebMessageAsString()
        {
            var message = JToken.Parse(_json);
            if (message.Type != JTokenType.String) throw new ArgumentException("The message is not a string.");
            return (string)message;
        }
    }

    /// <summary>
    /// Has no Cancel, Challenge or GetDeferral, unlike WebView2's args.
    /// </summary>
    public class CoreWebView2BasicAuthenticationRequestedEventArgs : EventArgs
    {
        public string Uri { get; internal set; }
        public CoreWebView2BasicAuthenticationResponse Response { get; } = new CoreWebView2BasicAuthenticationResponse();
    }

    public class CoreWebView2BasicAuthenticationResponse
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
