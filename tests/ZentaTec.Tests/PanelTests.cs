/*
 * End-to-end tests that drive the main window the way a user does, against a Python sensor stub
 * started for each test on a free loopback port. Every control is made and used on one background
 * thread, fed through the static UiWork queue, and each test thread blocks until its work there is
 * done. Open queues a check before pressing Open, so the check runs inside the dialog's modal
 * loop; afterwards it closes the dialog, which lets the click return. Until and Wait poll while
 * pumping window messages, because the stub raises page events and completes script results
 * through that thread's message queue.
 */
using Microsoft.Web.WebView2.WinForms;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ZentaTec.Tests
{
    /// <summary>
    /// The panel's jobs as a user does them: the main window filled in and Open pressed, against
    /// stubs/sensor on a free loopback port. One class, so they run one at a time: they share the
    /// browser profile.
    /// </summary>
    public class PanelTests : IDisposable
    {
        /// <summary>
        /// Work for the one thread that makes every control; the static constructor starts that
        /// thread, and OnUiThread adds work to the queue and waits for it.
        /// </summary>
        private static readonly BlockingCollection<Action> UiWork = new BlockingCollection<Action>();
        private readonly Process _sensor;
        private readonly string _address;

        public PanelTests()
        {
            // Port 0 lets the system pick a free port; the listener is stopped at once so that the
            // sensor can bind to that port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            _address = "127.0.0.1:" + port;
            // The relative path climbs five folders from the test's working directory to reach
            // stubs/sensor.
            _sensor = Process.Start(new ProcessStartInfo("python3", $"../../../../../stubs/sensor/sensor.py --port {port}") { UseShellExecute = false });
            // Blocks until the sensor accepts a connection, or gives up after Until's 20 seconds.
            Until(() => { try { new TcpClient("127.0.0.1", port).Close(); return true; } catch { return false; } });
        }

        /// <summary>
        /// A single background thread runs each queued action in turn for the life of the test
        /// process.
        /// </summary>
        static PanelTests() => new Thread(() => { foreach (var work in UiWork.GetConsumingEnumerable()) work(); }) { IsBackground = true }.Start();

        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own sensor, which is
        /// killed here.
        /// </summary>
        public void Dispose() => _sensor.Kill();

        [Fact]
        public void OpenShowsTheChosenPageLoggedIn()
        {
            Open(SensorWebPage.Network, "admin", panel =>
            {
                Until(() => Page(panel).Contains("Port: " + _address.Split(':')[1]));
                Assert.Equal("Sensor " + _address, panel.Text);
                Assert.Equal("http://" + _address, ((ToolStrip)panel.Controls["toolStrip1"]).Items["lblUrl"].Text);
            });
        }

        [Fact]
        public void WithoutTheRightUserNameThePanelStaysOnTheLoginForm()
        {
            // An empty user name and a wrong one each get a panel; Assert.Single then requires
            // exactly one "failed login" across both attempts.
            foreach (string user in new[] { "", "x" })
                Open(SensorWebPage.Configuration, user, panel =>
                {
                    Until(() => Page(panel).Contains("Configuration"));
                    // The pause gives any login the page submits time to run before the test looks
                    // for the password field.
                    Wait(1500);
                    Assert.Equal("true", Eval(panel, "!!document.querySelector('input[type=password]')"));
                });
            // Logs.html needs Basic credentials, which WebClient sends here.
            var log = new WebClient { Credentials = new NetworkCredential("admin", "admin") }.DownloadString($"http://{_address}/Logs.html");
            Assert.Single(Regex.Matches(log, "failed login"));
        }

        [Fact]
        public void LogsOpenWithBasicCredentialsOnly()
        {
            // ExecuteScriptAsync returns the title JSON-encoded, hence the escaped quotes.
            Open(SensorWebPage.Logs, "admin", panel => Until(() => Eval(panel, "document.title") == "\"Logs.html\""));
            Open(SensorWebPage.Logs, "", panel => Until(() => Page(panel).Contains("Unauthorized")));
        }

        [Fact]
        public void SubmittingAResetClosesThePanelUnlessCloseAfterSubmitIsOff()
        {
            // Selects the input whose value begins with "Update".
            const string Button = "document.querySelector('input[value^=Update]')";
            foreach (bool close in new[] { true, false })
                Open(SensorWebPage.Actions, "admin", panel =>
                {
                    Until(() => Eval(panel, "!!" + Button) == "true");
                    Wait(1000);
                    Eval(panel, Button + ".click()");
                    Wait(2000);
                    // With close on, the panel must be hidden after the submit; with it off, it
                    // must still be visible.
                    Assert.Equal(!close, panel.Visible);
                }, close);
        }

        [Fact]
        public void ZoomStepsByATenthBetweenHalfAndThree()
        {
            Open(SensorWebPage.Network, "", panel =>
            {
                Until(() => Page(panel).Contains("Network"));
                var tools = ((ToolStrip)panel.Controls["toolStrip1"]).Items;
                var view = (WebView2)panel.Controls["webView"];
                tools["btnZoomIn"].PerformClick();
                // Each click steps by 0.1, so one click takes 1.0 to 1.1; 30 more would reach 4.1,
                // so 3.0 shows the upper limit, and 30 down from 3.0 would reach 0.0, so 0.5 shows
                // the lower one.
                Assert.Equal(1.1, view.ZoomFactor, 6);
                for (int i = 0; i < 30; i++) tools["btnZoomIn"].PerformClick();
                Assert.Equal(3.0, view.ZoomFactor, 6);
                for (int i = 0; i < 30; i++) tools["btnZoomOut"].PerformClick();
                Assert.Equal(0.5, view.ZoomFactor, 6);
            });
        }

        [Fact]
        public void ReloadFetchesThePageAgain()
        {
            Open(SensorWebPage.Sensor, "admin", panel =>
            {
                Until(() => Page(panel).Contains("Reading"));
                // The test passes only once the page again contains "Reading" and its text differs
                // from this first load's.
                string first = Page(panel);
                ((ToolStrip)panel.Controls["toolStrip1"]).Items["btnReload"].PerformClick();
                Until(() => Page(panel).Contains("Reading") && Page(panel) != first);
            });
        }

        [Fact]
        public void WithNoChromiumOpenSaysTheRuntimeIsMissing()
        {
            string path = Environment.GetEnvironmentVariable("PATH");
            // With an empty PATH, Process.Start can't find chromium, so the runtime check is
            // expected to fail; Form1's error box is then the dialog that the check receives.
            Environment.SetEnvironmentVariable("PATH", "");
            try
            {
                Open(SensorWebPage.Network, "", dialog =>
                {
                    Assert.Equal("Web Panel", dialog.Text);
                    // No panel may have been opened alongside the error box.
                    Assert.Empty(Application.OpenForms.OfType<WebPanelForm>());
                });
            }
            finally { Environment.SetEnvironmentVariable("PATH", path); }
        }

        /// <summary>Fills the main window, presses Open and checks the dialog that it shows, then closes it.</summary>
        private void Open(SensorWebPage page, string user, Action<Form> check, bool closeAfterSubmit = true) => OnUiThread(() =>
        {
            using (var main = new Form1())
            {
                main.Show();
                main.Controls["txtAddress"].Text = _address;
                ((ComboBox)main.Controls["cmbPage"]).SelectedItem = page;
                main.Controls["txtUser"].Text = user;
                main.Controls["txtPassword"].Text = "admin";
                ((CheckBox)main.Controls["chkCloseAfterSubmit"]).Checked = closeAfterSubmit;
                // Starts out non-null, so a check that never runs still fails the test.
                Exception error = new Exception("No dialog opened.");
                // Posted before Open is pressed, so it runs only once ShowDialog's modal loop
                // pumps messages; by then the dialog is the last open form.
                main.BeginInvoke(new Action(() =>
                {
                    var dialog = Application.OpenForms.Cast<Form>().Last();
                    try { check(dialog); error = null; }
                    catch (Exception e) { error = e; }
                    dialog.Close();
                }));
                ((Button)main.Controls["btnOpen"]).PerformClick();
                // PerformClick returns only after the dialog has closed, so error is final here.
                if (error != null) throw error;
            }
        });

        /// <summary>
        /// Runs the action on the one thread that makes every control, as the program does: Mono posts
        /// the window's work to the thread of the first control made.
        /// </summary>
        internal static void OnUiThread(Action action)
        {
            // The test thread blocks until the action has run, and the action's exception is
            // rethrown on the test thread so that xUnit reports it.
            Exception error = null;
            var done = new ManualResetEventSlim();
            UiWork.Add(() =>
            {
                // Continuations of the program's awaits run on the window's thread, as in the program.
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                try { action(); }
                catch (Exception e) { error = e; }
                done.Set();
            });
            done.Wait();
            if (error != null) throw error;
        }

        private static string Page(Form panel) => Eval(panel, "document.body.innerText");

        /// <summary>Runs a script in the panel's page, the window's messages handled meanwhile.</summary>
        private static string Eval(Form panel, string script)
        {
            var view = (WebView2)panel.Controls["webView"];
            // CoreWebView2 stays null until the panel's EnsureCoreWebView2Async has finished.
            Until(() => view.CoreWebView2 != null);
            var result = view.CoreWebView2.ExecuteScriptAsync(script);
            // ExecuteScriptAsync resumes through this thread's synchronization context, so
            // blocking on Result would wait for itself; polling with Until keeps messages pumped
            // until it completes.
            Until(() => result.IsCompleted);
            return result.Result;
        }

        private static void Until(Func<bool> done)
        {
            // Polls every 50 ms and throws TimeoutException after 20 seconds.
            var end = DateTime.Now.AddSeconds(20);
            while (!done())
            {
                if (DateTime.Now > end) throw new TimeoutException();
                Wait(50);
            }
        }

        private static void Wait(int milliseconds)
        {
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            // DoEvents runs at least once, even for 0 ms, handling the posted events while the
            // test waits.
            do { Application.DoEvents(); Thread.Sleep(10); } while (DateTime.Now < end);
        }
    }
}
