/*
 * Hosts one sensor web page in an embedded WebView2 browser and logs in to it automatically. On
 * load the form builds the WebView2 environment and attaches its handlers, then navigates, so the
 * handlers are in place before the first page arrives. Each DOM load puts the credentials on the
 * page and runs a script that fills and submits a login form, recording the attempt in
 * sessionStorage. Each completed navigation checks that record and, after a login, sends the
 * browser back to the page first requested. Buttons whose text mentions update and reset or
 * restart device post a message that can close the form.
 */
using Microsoft.Web.WebView2.Core;
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ZentaTec
{
    public partial class WebPanelForm : Form
    {
        private readonly string _baseIp;
        private readonly SensorWebPage _page;
        /// <summary>
        /// When false, close-after-submit messages from the page are ignored and the form stays
        /// open.
        /// </summary>
        private readonly bool _closeAfterSubmit;
        /// <summary>
        /// Used both to answer HTTP basic auth challenges and to fill the page's login form; a null
        /// password is sent as an empty string.
        /// </summary>
        private readonly string _username;
        private readonly string _password;

        /// <summary>
        /// Holds the first resolved page URL; after a detected login the browser is sent back here
        /// unless it is already on it.
        /// </summary>
        private string _desiredUrlAfterLogin; // (optional) remember which page we want after login

        // simple zoom state
        private double _zoom = 1.0;

        public WebPanelForm(string sensorIp, SensorWebPage page, bool closeAfterSubmit = true, string username = null, string password = null)
        {
            if (string.IsNullOrWhiteSpace(sensorIp)) throw new ArgumentNullException(nameof(sensorIp));

            _baseIp = sensorIp.Trim();
            _page = page;
            _closeAfterSubmit = closeAfterSubmit;
            _username = username;
            _password = password;

            InitializeComponent(); // extra controls for zoom (no WebBrowser deps)

            ShowInTaskbar = false;
            MinimizeBox = false;
            MaximizeBox = true;
            StartPosition = FormStartPosition.CenterParent;
            WindowState = FormWindowState.Maximized;
            Text = $"Sensor {_baseIp}";
        }

        /// <summary>
        /// The setup must finish before navigation so the DOM, navigation and message handlers see
        /// the first page; any failure in either step shows a message box and closes the form.
        /// </summary>
        private async void WebPanelForm_Load(object sender, EventArgs e)
        {
            try
            {
                await EnsureWebView2Async();
                await NavigateAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Failed to initialize embedded browser:\r\n" + ex.Message,
                    "Web Panel", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Close();
            }
        }

        /// <summary>
        /// Returns at once if the control already has a core; otherwise creates an environment
        /// whose user data folder sits under the roaming application data directory, so cookies and
        /// cache live there between runs.
        /// </summary>
        private async Task EnsureWebView2Async()
        {
            if (webView.CoreWebView2 != null) return;

            var userData = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "Dorberen", "Nexus", "WebView2");

            // Create the WebView2 environment first, then initialize the control
            var env = await CoreWebView2Environment.CreateAsync(userDataFolder: userData);
            // Passing the environment makes the control use that user data folder instead of a
            // default one.
            await webView.EnsureCoreWebView2Async(env);

            // Inject postMessage + allow client-side custom logic on all loads
            await webView.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(@"
(function(){
  window.__nexusWireCloseAfterSubmit = function(){
    try{
      var btns = document.querySelectorAll('button, input[type=button], input[type=submit]');
      btns.forEach(function(b){
        var t = (b.value || b.innerText || '').trim().toLowerCase();
        if (!t) return;
        if (t.indexOf('update & reset') !== -1 ||
            t.indexOf('update and reset') !== -1 ||
            t.indexOf('restart device') !== -1){
          b.addEventListener('click', function(){
            try { window.chrome.webview.postMessage('close-after-submit'); } catch(_){}
          });
        }
      });
    }catch(e){}
  };
})();");

            // DOM loads do the credential stash and auto-login, completed navigations handle the
            // post-login redirect, and web messages carry the close request from wired buttons.
            webView.CoreWebView2.DOMContentLoaded += CoreWebView2_DOMLoaded;
            webView.CoreWebView2.NavigationCompleted += CoreWebView2_NavigationCompleted;
            webView.CoreWebView2.WebMessageReceived += CoreWebView2_WebMessageReceived;

            // Basic auth if some pages require it
            webView.CoreWebView2.BasicAuthenticationRequested += (s, a) =>
            {
                // Credentials are supplied only when a username is set and the challenge comes
                // from the sensor's own scheme and host; otherwise the response is left untouched.
                if (!string.IsNullOrEmpty(_username) && IsSensorAddress(a.Uri))
                {
                    a.Response.UserName = _username;
                    a.Response.Password = _password ?? string.Empty;
                }
            };

            // Basic settings
            webView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = true;
            webView.CoreWebView2.Settings.AreDevToolsEnabled = false; // set true during debugging
            webView.CoreWebView2.Settings.IsZoomControlEnabled = true; // allow ctrl+wheel zoom too
        }

        /// <summary>
        /// Setting Source starts navigation without waiting for it to finish; the awaited completed
        /// task only satisfies the Task signature.
        /// </summary>
        private async Task NavigateAsync()
        {
            string url = SensorWebRoutes.ResolveUrl(_baseIp, _page);

            // The label shows only the base address, not the page file, and the open-in-browser
            // button reuses it.
            lblUrl.Text = "http://" + _baseIp;

            // Because of ??=, only the first target is kept if this runs again.
            _desiredUrlAfterLogin ??= url; // remember target after login
            webView.Source = new Uri(url);

            await Task.CompletedTask;
        }

        /// <summary>
        /// Runs on every DOM load, then wires the close buttons and reapplies the stored zoom; all
        /// errors are swallowed so a failing script never reaches the UI.
        /// </summary>
        private async void CoreWebView2_DOMLoaded(object sender, CoreWebView2DOMContentLoadedEventArgs e)
        {
            try
            {
                // Credentials are put on the page only for the sensor's own host, and the login
                // script requires window.__nexusU to be defined, so on other hosts it fills
                // nothing.
                if (!string.IsNullOrEmpty(_username) && IsSensorAddress(webView.CoreWebView2.Source))
                {
                    // Escape quotes for JS
                    string u = _username.Replace("\\", "\\\\").Replace("\"", "\\\"");
                    // Backslashes are doubled before quotes are escaped, so a"b becomes a\"b in
                    // the JS literal; the reverse order would double the backslash added for the
                    // quote.
                    string p = (_password ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"");

                    // Stash creds on the page
                    await webView.CoreWebView2.ExecuteScriptAsync(
                        $"window.__nexusU=\"{u}\"; window.__nexusP=\"{p}\";");
                }

                // Auto-login sequence (no function defs); sessionStorage takes the flag to the next
                // page, and a form is not sent again until a page without one shows.
                await webView.CoreWebView2.ExecuteScriptAsync(@"
(function(){
  try{
    var user = document.querySelector('input[name=""username""], input[type=""text""], input#username');
    var pass = document.querySelector('input[type=""password""], input#password, input[name=""password""]');
    var btn  = document.querySelector('button[type=""submit""], input[type=""submit""], button');
    if (user && pass && btn && window.__nexusU !== undefined && !sessionStorage.__nexusLoginTried){
      user.value = window.__nexusU || '';
      pass.value = window.__nexusP || '';
      setTimeout(function(){ try{ btn.click(); }catch(e){} }, 50);
      window.__nexusJustLoggedIn = true;
      sessionStorage.__nexusLoginTried = sessionStorage.__nexusJustLoggedIn = '1';
    } else {
      window.__nexusJustLoggedIn = false;
      if (!pass) sessionStorage.removeItem('__nexusLoginTried');
    }
  }catch(e){}
})();");

                // Wire buttons
                await webView.CoreWebView2.ExecuteScriptAsync(
                    "window.__nexusWireCloseAfterSubmit && window.__nexusWireCloseAfterSubmit();");

                webView.ZoomFactor = _zoom;
            }
            catch { }
        }

        /// <summary>
        /// Asks the page whether a login just happened; the answer is true only when sessionStorage
        /// holds the flag and this page is not the one that submitted the form, and the flag is
        /// removed as it is read so the redirect fires once.
        /// </summary>
        private async void CoreWebView2_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            try
            {
                var got = webView.Source?.ToString() ?? string.Empty;

                // ExecuteScriptAsync returns JSON, so the string arrives wrapped in quotes, hence
                // the Trim. The login form's own page, marked by its window flag, leaves the flag.
                var justLogged = await webView.CoreWebView2.ExecuteScriptAsync(
                    "(function(){ var f = sessionStorage.__nexusJustLoggedIn && !window.__nexusJustLoggedIn; if (f) sessionStorage.removeItem('__nexusJustLoggedIn'); return f ? '1' : '0'; })()");
                if (justLogged.Trim('"') == "1" &&
                    !string.IsNullOrEmpty(_desiredUrlAfterLogin) &&
                    !got.Equals(_desiredUrlAfterLogin, StringComparison.OrdinalIgnoreCase))
                {
                    // Not awaited; the new navigation starts right away.
                    _ = webView.CoreWebView2.ExecuteScriptAsync("window.__nexusJustLoggedIn = false;");
                    webView.Source = new Uri(_desiredUrlAfterLogin);
                    return;
                }

                // Wiring runs again once navigation completes, picking up buttons present at this
                // point.
                await webView.CoreWebView2.ExecuteScriptAsync(
                    "window.__nexusWireCloseAfterSubmit && window.__nexusWireCloseAfterSubmit();");
            }
            catch { }
        }

        /// <summary>
        /// TryGetWebMessageAsString throws for non-string messages, and the catch discards them.
        /// </summary>
        private void CoreWebView2_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            try
            {
                // message is a JS string primitive in 'e.WebMessageAsJson'
                var msg = e.TryGetWebMessageAsString();
                // Close is queued with BeginInvoke, so it runs after this WebView2 callback
                // returns.
                if (_closeAfterSubmit && string.Equals(msg, "close-after-submit", StringComparison.OrdinalIgnoreCase))
                {
                    // Thanks to single-form flow: let HTML submit, then close.
                    BeginInvoke(new Action(Close));
                }
            }
            catch { }
        }

        private bool IsSensorAddress(string address)
        {
            return Uri.TryCreate(address, UriKind.Absolute, out var uri)
                && Uri.TryCreate("http://" + _baseIp, UriKind.Absolute, out var sensor)
                && Uri.Compare(uri, sensor, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0;
        }

        private void btnReload_Click(object sender, EventArgs e)
        {
            // Reload is skipped until the core exists.
            if (webView?.CoreWebView2 != null) webView.Reload();
        }

        private void btnOpenExternal_Click(object sender, EventArgs e)
        {
            try
            {
                // Open the sensor's address in the default browser
                var target = lblUrl.Text; // you’re already displaying it there
                // UseShellExecute hands the base address to the default browser; any failure is
                // ignored.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(target) { UseShellExecute = true });
            }
            catch { }
        }

        private void btnZoomIn_Click(object sender, EventArgs e)
        {
            // Adds 0.1 per click and clamps at 3.0, so twenty clicks from 1.0 reach the cap; the
            // DOM load handler reapplies this value on each page.
            _zoom = Math.Min(3.0, _zoom + 0.1);
            if (webView != null) webView.ZoomFactor = _zoom;
        }

        private void btnZoomOut_Click(object sender, EventArgs e)
        {
            // Subtracts 0.1 per click with a floor of 0.5, reached after five clicks from 1.0.
            _zoom = Math.Max(0.5, _zoom - 0.1);
            if (webView != null) webView.ZoomFactor = _zoom;
        }
    }
}
