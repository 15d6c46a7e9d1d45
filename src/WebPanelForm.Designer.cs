using Microsoft.Web.WebView2.WinForms;
using System.Drawing;
using System.Windows.Forms;
namespace ZentaTec
{
    partial class WebPanelForm
    {
        private System.ComponentModel.IContainer components = null;
        private WebView2 webView;
        private ToolStrip toolStrip1;
        private ToolStripButton btnReload;
        private ToolStripButton btnZoomIn;
        private ToolStripButton btnZoomOut;
        private ToolStripButton btnOpenExternal;
        private ToolStripLabel lblUrl;
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            toolStrip1 = new ToolStrip();
            btnReload = new ToolStripButton();
            btnZoomIn = new ToolStripButton();
            btnZoomOut = new ToolStripButton();
            btnOpenExternal = new ToolStripButton();
            lblUrl = new ToolStripLabel();

            webView = new WebView2();


            toolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.webView)).BeginInit();
            this.SuspendLayout();

            // toolStrip1
            this.toolStrip1.GripStyle = ToolStripGripStyle.Hidden;
            this.toolStrip1.ImageScalingSize = new Size(20, 20);
            this.toolStrip1.Items.AddRange(new ToolStripItem[] {
            this.btnReload, this.btnZoomIn, this.btnZoomOut, this.btnOpenExternal, this.lblUrl});
            this.toolStrip1.Location = new Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Padding = new Padding(4, 2, 4, 2);
            this.toolStrip1.Size = new Size(980, 31);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";

            // btnReload
            this.btnReload.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.btnReload.Image = global::ZentaTec.Properties.Resources.refresh;
            this.btnReload.Name = "btnReload";
            this.btnReload.Size = new Size(24, 24);
            this.btnReload.Text = "Reload";
            this.btnReload.Click += new EventHandler(this.btnReload_Click);

            // btnZoomIn
            this.btnZoomIn.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.btnZoomIn.Image = global::ZentaTec.Properties.Resources.ZoomIn;
            this.btnZoomIn.Name = "btnZoomIn";
            this.btnZoomIn.Size = new Size(24, 24);
            this.btnZoomIn.Text = "+";
            this.btnZoomIn.ToolTipText = "Zoom In";
            this.btnZoomIn.Click += new EventHandler(this.btnZoomIn_Click);
            // btnZoomOut
            this.btnZoomOut.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.btnZoomOut.Image = global::ZentaTec.Properties.Resources.ZoomOut;
            this.btnZoomOut.Name = "btnZoomOut";
            this.btnZoomOut.Size = new Size(24, 24);
            this.btnZoomOut.Text = "−";
            this.btnZoomOut.ToolTipText = "Zoom Out";
            this.btnZoomOut.Click += new EventHandler(this.btnZoomOut_Click);


            // btnOpenExternal
            this.btnOpenExternal.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.btnOpenExternal.Name = "btnOpenExternal";
            this.btnOpenExternal.Size = new Size(98, 24);
            this.btnOpenExternal.Text = "Open in browser";
            this.btnOpenExternal.Click += new EventHandler(this.btnOpenExternal_Click);

            // lblUrl
            this.lblUrl.Alignment = ToolStripItemAlignment.Right;
            this.lblUrl.Name = "lblUrl";
            this.lblUrl.Size = new Size(0, 24);


            // webView
            this.webView.AllowExternalDrop = false;
            this.webView.CreationProperties = null;
            this.webView.DefaultBackgroundColor = Color.White;
            this.webView.Dock = DockStyle.Fill;
            this.webView.Location = new Point(0, 31);
            this.webView.Name = "webView";
            this.webView.Size = new Size(980, 609);
            this.webView.TabIndex = 1;
            this.webView.ZoomFactor = 1.0;

            // Form
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(980, 640);
            this.Controls.Add(this.webView);
            this.Controls.Add(this.toolStrip1);
            this.Name = "WebPanelForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Web Panel";
            this.Load += new EventHandler(this.WebPanelForm_Load);

            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.webView)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
