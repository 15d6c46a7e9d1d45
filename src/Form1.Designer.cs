using System.Drawing;
using System.Windows.Forms;
namespace ZentaTec
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;
        private Label lblAddress;
        private TextBox txtAddress;
        private Label lblPage;
        private ComboBox cmbPage;
        private Label lblUser;
        private TextBox txtUser;
        private Label lblPassword;
        private TextBox txtPassword;
        private CheckBox chkCloseAfterSubmit;
        private Button btnOpen;
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            lblAddress = new Label();
            txtAddress = new TextBox();
            lblPage = new Label();
            cmbPage = new ComboBox();
            lblUser = new Label();
            txtUser = new TextBox();
            lblPassword = new Label();
            txtPassword = new TextBox();
            chkCloseAfterSubmit = new CheckBox();
            btnOpen = new Button();
            this.SuspendLayout();

            // lblAddress
            this.lblAddress.AutoSize = true;
            this.lblAddress.Location = new Point(12, 15);
            this.lblAddress.Name = "lblAddress";
            this.lblAddress.Text = "Sensor address";
            // txtAddress
            this.txtAddress.Location = new Point(110, 12);
            this.txtAddress.Name = "txtAddress";
            this.txtAddress.Size = new Size(200, 20);
            this.txtAddress.TabIndex = 0;

            // lblPage
            this.lblPage.AutoSize = true;
            this.lblPage.Location = new Point(12, 42);
            this.lblPage.Name = "lblPage";
            this.lblPage.Text = "Page";
            // cmbPage
            this.cmbPage.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbPage.Location = new Point(110, 39);
            this.cmbPage.Name = "cmbPage";
            this.cmbPage.Size = new Size(200, 21);
            this.cmbPage.TabIndex = 1;

            // lblUser
            this.lblUser.AutoSize = true;
            this.lblUser.Location = new Point(12, 69);
            this.lblUser.Name = "lblUser";
            this.lblUser.Text = "User name";
            // txtUser
            this.txtUser.Location = new Point(110, 66);
            this.txtUser.Name = "txtUser";
            this.txtUser.Size = new Size(200, 20);
            this.txtUser.TabIndex = 2;

            // lblPassword
            this.lblPassword.AutoSize = true;
            this.lblPassword.Location = new Point(12, 96);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Text = "Password";
            // txtPassword
            this.txtPassword.Location = new Point(110, 93);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.Size = new Size(200, 20);
            this.txtPassword.TabIndex = 3;
            this.txtPassword.UseSystemPasswordChar = true;

            // chkCloseAfterSubmit
            this.chkCloseAfterSubmit.AutoSize = true;
            this.chkCloseAfterSubmit.Checked = true;
            this.chkCloseAfterSubmit.Location = new Point(110, 120);
            this.chkCloseAfterSubmit.Name = "chkCloseAfterSubmit";
            this.chkCloseAfterSubmit.TabIndex = 4;
            this.chkCloseAfterSubmit.Text = "Close after submit";

            // btnOpen
            this.btnOpen.Location = new Point(235, 146);
            this.btnOpen.Name = "btnOpen";
            this.btnOpen.Size = new Size(75, 23);
            this.btnOpen.TabIndex = 5;
            this.btnOpen.Text = "Open";
            this.btnOpen.Click += new EventHandler(this.btnOpen_Click);

            // Form
            this.AcceptButton = this.btnOpen;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(324, 181);
            this.Controls.AddRange(new Control[] {
            this.lblAddress, this.txtAddress, this.lblPage, this.cmbPage, this.lblUser, this.txtUser,
            this.lblPassword, this.txtPassword, this.chkCloseAfterSubmit, this.btnOpen});
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Sensor Web Panel";

            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
