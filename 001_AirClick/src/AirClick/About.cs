/*
 * Shows an about dialog with software and hardware version labels, an image and a read-only
 * credits box, and closes when OK is clicked. Each constructor builds the controls first and then
 * sets the three properties, whose setters store the value and rewrite the matching control.
 */
using System;
using System.Windows.Forms;
using System.Runtime;
using System.Drawing;

namespace AirClick
{
    class About : Form
    {
        private string SWVersion, HWVersion;

        #region Designer Code
        private System.ComponentModel.IContainer components = null;
        private PictureBox AboutImage;
        private Label HWVer_lbl;
        private Label SWVer_lbl;
        private Label Title;
        private TextBox Credits_txtbox;
        private System.Windows.Forms.Button AboutOK;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AirClick.About));
            this.AboutImage = new System.Windows.Forms.PictureBox();
            this.HWVer_lbl = new System.Windows.Forms.Label();
            this.SWVer_lbl = new System.Windows.Forms.Label();
            this.Title = new System.Windows.Forms.Label();
            this.Credits_txtbox = new System.Windows.Forms.TextBox();
            this.AboutOK = new System.Windows.Forms.Button();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this.AboutImage)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // AboutImage
            // 
            this.AboutImage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.AboutImage.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.AboutImage.Image = ((System.Drawing.Image)(resources.GetObject("AboutImage.Image")));
            this.AboutImage.Location = new System.Drawing.Point(0, 0);
            this.AboutImage.Name = "AboutImage";
            this.AboutImage.Size = new System.Drawing.Size(290, 136);
            this.AboutImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.AboutImage.TabIndex = 2;
            this.AboutImage.TabStop = false;
            // 
            // HWVer_lbl
            // 
            this.HWVer_lbl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.HWVer_lbl.AutoSize = true;
            this.HWVer_lbl.Location = new System.Drawing.Point(3, 16);
            this.HWVer_lbl.Name = "HWVer_lbl";
            this.HWVer_lbl.Size = new System.Drawing.Size(260, 13);
            this.HWVer_lbl.TabIndex = 5;
            this.HWVer_lbl.Text = "Hardware Version :";
            this.HWVer_lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // SWVer_lbl
            // 
            this.SWVer_lbl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.SWVer_lbl.AutoSize = true;
            this.SWVer_lbl.Location = new System.Drawing.Point(3, 1);
            this.SWVer_lbl.Name = "SWVer_lbl";
            this.SWVer_lbl.Size = new System.Drawing.Size(260, 13);
            this.SWVer_lbl.TabIndex = 4;
            this.SWVer_lbl.Text = "Software Version :";
            this.SWVer_lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // Title
            // 
            this.Title.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.Title.AutoSize = true;
            this.Title.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Title.Location = new System.Drawing.Point(115, 141);
            this.Title.Name = "Title";
            this.Title.Size = new System.Drawing.Size(61, 16);
            this.Title.TabIndex = 3;
            this.Title.Text = "AirClick";
            this.Title.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // Credits_txtbox
            // 
            this.Credits_txtbox.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.Credits_txtbox.Location = new System.Drawing.Point(12, 196);
            this.Credits_txtbox.Multiline = true;
            this.Credits_txtbox.Name = "Credits_txtbox";
            this.Credits_txtbox.ReadOnly = true;
            this.Credits_txtbox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.Credits_txtbox.Size = new System.Drawing.Size(266, 128);
            this.Credits_txtbox.TabIndex = 6;
            this.Credits_txtbox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // AboutOK
            // 
            this.AboutOK.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.AboutOK.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.AboutOK.Location = new System.Drawing.Point(108, 332);
            this.AboutOK.Name = "AboutOK";
            this.AboutOK.Size = new System.Drawing.Size(75, 23);
            this.AboutOK.TabIndex = 0;
            this.AboutOK.Text = "OK";
            this.AboutOK.UseVisualStyleBackColor = true;
            this.AboutOK.Click += new System.EventHandler(this.AboutOK_Click);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Controls.Add(this.SWVer_lbl, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.HWVer_lbl, 0, 1);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(12, 160);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(266, 30);
            this.tableLayoutPanel1.TabIndex = 7;
            // 
            // About
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(290, 362);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.AboutOK);
            this.Controls.Add(this.AboutImage);
            this.Controls.Add(this.Credits_txtbox);
            this.Controls.Add(this.Title);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "About";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "About AirClick";
            ((System.ComponentModel.ISupportInitialize)(this.AboutImage)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        public string SoftwareVersion
        {
            set
            {
                //sets the software
                SWVersion = value;
                // Concatenating a null value yields "Software Version : " with nothing after it.
                SWVer_lbl.Text = "Software Version : " + value;
            }
            get
            {
                return SWVersion;
            }
        }

        public string HardwareVersion
        {
            set
            {
                HWVersion = value;
                // Only null gets the not-connected text; an empty string still shows the prefix
                // with no version.
                if (value != null)
                {
                    HWVer_lbl.Text = "Hardware Version : " + value;
                }
                else //not connected
                {
                    HWVer_lbl.Text = "AirClick USB not connected";
                }
            }
            get
            {
                return HWVersion;
            }
        }

        public string TextBox
        {
            set { Credits_txtbox.Text = value; }
            get { return Credits_txtbox.Text; }
        }

        /// <summary>
        /// Empty strings, not null, so the hardware label reads "Hardware Version : " rather than
        /// the not-connected message.
        /// </summary>
        public About() :
            this("", "", "")
        {
        }

        public About(string swVersion, string hwVersion) :
            this(swVersion, hwVersion, "")
        {
        }

        public About(string swVersion, string hwVersion, string textBox)
        {
            // Must run before the property setters, which write to labels created here.
            InitializeComponent();
            SoftwareVersion = swVersion;
            HardwareVersion = hwVersion;
            TextBox = textBox;
        }

        private void AboutOK_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
