/*
 * Main window that opens a sensor's web panel. Open first checks for the embedded browser runtime,
 * then builds a WebPanelForm from the fields and shows it as a modal dialog; an
 * ArgumentNullException from that constructor becomes a prompt for the address.
 */
using System;
using System.Windows.Forms;

namespace ZentaTec
{
    public partial class Form1 : Form
    {
        public Form1()
        {
            InitializeComponent();
            // Binding the array fills the list with each SensorWebPage value, so SelectedItem is a
            // boxed SensorWebPage that btnOpen_Click casts back.
            cmbPage.DataSource = Enum.GetValues(typeof(SensorWebPage));
        }

        private void btnOpen_Click(object sender, EventArgs e)
        {
            // The panel needs the embedded browser's runtime; without it no panel is opened.
            if (!WebView2Helper.IsRuntimeAvailable())
            {
                MessageBox.Show(this, "The embedded browser runtime (WebView2) is missing.",
                    "Web Panel", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            WebPanelForm panel;
            try
            {
                // Any ArgumentNullException is read as a missing address; other exceptions from
                // the constructor are not caught.
                panel = new WebPanelForm(txtAddress.Text, (SensorWebPage)cmbPage.SelectedItem,
                    chkCloseAfterSubmit.Checked, txtUser.Text, txtPassword.Text);
            }
            catch (ArgumentNullException)
            {
                MessageBox.Show(this, "Enter the sensor's address.",
                    "Web Panel", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            using (panel) panel.ShowDialog(this);
        }
    }
}
