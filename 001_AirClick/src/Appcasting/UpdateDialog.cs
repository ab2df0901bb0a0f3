using System;
using System.Windows.Forms;

namespace Appcasting
{
    /// <summary>
    /// Asks the user whether to download an available update.
    /// </summary>
    internal class UpdateDialog : Form
    {
        private bool myDownloadNow = false;

        #region Designer Code
        private System.ComponentModel.IContainer components = null;
        private Label DialogText_lbl;
        private TextBox Info_txtbox;
        public CheckBox NoUpdateCheck;
        private Button Download_btn;
        private Button Later_btn;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.DialogText_lbl = new System.Windows.Forms.Label();
            this.Info_txtbox = new System.Windows.Forms.TextBox();
            this.NoUpdateCheck = new System.Windows.Forms.CheckBox();
            this.Download_btn = new System.Windows.Forms.Button();
            this.Later_btn = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // DialogText_lbl
            // 
            this.DialogText_lbl.Location = new System.Drawing.Point(12, 9);
            this.DialogText_lbl.Name = "DialogText_lbl";
            this.DialogText_lbl.Size = new System.Drawing.Size(376, 45);
            this.DialogText_lbl.TabIndex = 0;
            // 
            // Info_txtbox
            // 
            this.Info_txtbox.Location = new System.Drawing.Point(12, 57);
            this.Info_txtbox.Multiline = true;
            this.Info_txtbox.Name = "Info_txtbox";
            this.Info_txtbox.ReadOnly = true;
            this.Info_txtbox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.Info_txtbox.Size = new System.Drawing.Size(376, 160);
            this.Info_txtbox.TabIndex = 1;
            // 
            // NoUpdateCheck
            // 
            this.NoUpdateCheck.AutoSize = true;
            this.NoUpdateCheck.Location = new System.Drawing.Point(12, 227);
            this.NoUpdateCheck.Name = "NoUpdateCheck";
            this.NoUpdateCheck.Size = new System.Drawing.Size(183, 17);
            this.NoUpdateCheck.TabIndex = 2;
            this.NoUpdateCheck.Text = "Don't check for updates at startup";
            this.NoUpdateCheck.UseVisualStyleBackColor = true;
            // 
            // Download_btn
            // 
            this.Download_btn.Location = new System.Drawing.Point(232, 252);
            this.Download_btn.Name = "Download_btn";
            this.Download_btn.Size = new System.Drawing.Size(75, 23);
            this.Download_btn.TabIndex = 3;
            this.Download_btn.Text = "Download";
            this.Download_btn.UseVisualStyleBackColor = true;
            this.Download_btn.Click += new System.EventHandler(this.Download_btn_Click);
            // 
            // Later_btn
            // 
            this.Later_btn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Later_btn.Location = new System.Drawing.Point(313, 252);
            this.Later_btn.Name = "Later_btn";
            this.Later_btn.Size = new System.Drawing.Size(75, 23);
            this.Later_btn.TabIndex = 4;
            this.Later_btn.Text = "Later";
            this.Later_btn.UseVisualStyleBackColor = true;
            // 
            // UpdateDialog
            // 
            this.AcceptButton = this.Download_btn;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.Later_btn;
            this.ClientSize = new System.Drawing.Size(400, 287);
            this.Controls.Add(this.DialogText_lbl);
            this.Controls.Add(this.Info_txtbox);
            this.Controls.Add(this.NoUpdateCheck);
            this.Controls.Add(this.Download_btn);
            this.Controls.Add(this.Later_btn);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UpdateDialog";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Software Update";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        public UpdateDialog()
        {
            InitializeComponent();
        }

        public string DialogText
        {
            set { DialogText_lbl.Text = value; }
            get { return DialogText_lbl.Text; }
        }

        public string Info
        {
            set { Info_txtbox.Text = value; }
            get { return Info_txtbox.Text; }
        }

        /// <summary>True once the user chose to download the update.</summary>
        public bool DownloadNow
        {
            get { return myDownloadNow; }
        }

        /// <summary>Shows the dialog and returns once the user has answered.</summary>
        public new void Show()
        {
            ShowDialog();
        }

        private void Download_btn_Click(object sender, EventArgs e)
        {
            myDownloadNow = true;
            this.Close();
        }
    }
}
