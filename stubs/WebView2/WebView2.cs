// Stand-in for WebView2's WinForms control on machines other than Windows. It shows the page that
// Chromium renders (screencast frames, sized to the control) and hands clicks and keys on to it.
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control, ISupportInitialize
    {
        private double _zoom = 1.0;
        private Image _frame;

        /// <summary>Null until EnsureCoreWebView2Async has completed.</summary>
        public CoreWebView2 CoreWebView2 { get; private set; }
        public bool AllowExternalDrop { get; set; }
        public CoreWebView2CreationProperties CreationProperties { get; set; }
        public Color DefaultBackgroundColor { get; set; } = Color.White;

        /// <summary>Setting it navigates; reading it gives the page's address now.</summary>
        public Uri Source
        {
            get => CoreWebView2 == null ? null : new Uri(CoreWebView2.Source);
            set => _ = CoreWebView2.Send("Page.navigate", new { url = value.AbsoluteUri });
        }

        /// <summary>The page's zoom: its CSS pixels are this many of the control's pixels.</summary>
        public double ZoomFactor
        {
            get => _zoom;
            set { _zoom = value; ApplyViewport(); }
        }

        public void BeginInit() { }
        public void EndInit() { }

        public async Task EnsureCoreWebView2Async(CoreWebView2Environment environment)
        {
            if (CoreWebView2 != null) return;
            var core = await environment.StartAsync(this);
            // Disposed while Chromium started: it ends here, as Dispose would have ended it.
            if (IsDisposed) core.Close();
            core.ScreencastFrame += ShowFrame;
            CoreWebView2 = core;
            ApplyViewport();
        }

        public void Reload() => _ = CoreWebView2.Send("Page.reload");

        private void ApplyViewport()
        {
            if (CoreWebView2 == null || Width < 1 || Height < 1) return;
            _ = CoreWebView2.Send("Emulation.setDeviceMetricsOverride",
                new { width = (int)(Width / _zoom), height = (int)(Height / _zoom), deviceScaleFactor = _zoom, mobile = false });
            _ = CoreWebView2.Send("Page.startScreencast", new { format = "png", maxWidth = Width, maxHeight = Height });
        }

        private void ShowFrame(JObject e)
        {
            _ = CoreWebView2.Send("Page.screencastFrameAck", new { sessionId = (int)e["sessionId"] });
            var old = _frame;
            _frame = Image.FromStream(new MemoryStream(Convert.FromBase64String((string)e["data"])));
            old?.Dispose();
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(DefaultBackgroundColor);
            // Frames are in the page's CSS pixels, so drawn over the whole control they show the zoom.
            if (_frame != null) e.Graphics.DrawImage(_frame, ClientRectangle);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            ApplyViewport();
        }

        // Mouse positions are in the control's pixels, the page's in CSS pixels.
        protected override void OnMouseDown(MouseEventArgs e) { Focus(); Mouse("mousePressed", e); }
        protected override void OnMouseUp(MouseEventArgs e) => Mouse("mouseReleased", e);
        private void Mouse(string type, MouseEventArgs e)
            => CoreWebView2?.Send("Input.dispatchMouseEvent", new { type, x = e.X / _zoom, y = e.Y / _zoom, button = "left", clickCount = 1 });

        protected override void OnKeyDown(KeyEventArgs e) => Key(new { type = "rawKeyDown", windowsVirtualKeyCode = e.KeyValue });
        protected override void OnKeyUp(KeyEventArgs e) => Key(new { type = "keyUp", windowsVirtualKeyCode = e.KeyValue });
        protected override void OnKeyPress(KeyPressEventArgs e) => Key(new { type = "char", text = e.KeyChar.ToString() });
        private void Key(object key) => CoreWebView2?.Send("Input.dispatchKeyEvent", key);

        /// <summary>Disposing the control ends its Chromium.</summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing) CoreWebView2?.Close();
            base.Dispose(disposing);
        }
    }
}
