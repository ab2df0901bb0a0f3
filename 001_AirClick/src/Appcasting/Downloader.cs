/*
 * Downloads one URL to a local file on a background thread while the form shows progress, rate and
 * time remaining. Start without arguments asks for a destination; the overload taking a path fills
 * the labels and runs BeginDownload on a new thread. That thread streams the response to disk in
 * chunks and publishes the byte count. BeginDownload raises DownloadBegin, DownloadComplete or a
 * queued Cancel on the UI thread; the first starts a 200 ms timer that redraws from the shared
 * counters, and the others stop it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using System.IO;

namespace Appcasting
{
    /// <summary>
    /// Runs at most one download at a time; a new Start either cancels the current one or is
    /// ignored, depending on Ignore.
    /// </summary>
    internal class Downloader : Form
    {
        public delegate void DownloadEventHandler(Object sender, EventArgs e);
        public event DownloadEventHandler DownloadBegin;
        public event DownloadEventHandler DownloadComplete;
        public event DownloadEventHandler DownloadCanceled;

        // variables used in calculating ETA and progress
        private long TotalBytes;
        /// <summary>
        /// Written by the worker thread and read by the timer on the UI thread; TotalBytes holds
        /// the response ContentLength, which is -1 when the server sends none.
        /// </summary>
        private long BytesRead;
        private System.Threading.Thread DownloadThread; // the thread doing download
        private System.Windows.Forms.Timer ProgressTimer;
        /// <summary>
        /// Milliseconds since DownloadBegin, counted by adding the timer interval on each tick
        /// rather than read from a clock.
        /// </summary>
        private uint DownloadTime;

        // variables used by the download.
        private Stream ReadStream;
        private Stream WriteStream;
        /// <summary>
        /// This request and response are used only for ContentLength; the bytes themselves come
        /// from a second request opened by WebClient.
        /// </summary>
        private HttpWebRequest webRequest;
        private HttpWebResponse webResponse;

        #region "Properties"
        public string URL = "http:\\";
        public string Destination { get { return myDestination; } }
        private string myDestination;
        public string Title;
        private int BufferSize = 2048;
        /// <summary>
        /// Starts true so a new downloader counts as idle; BeginDownload sets it false, and both
        /// normal completion and Cancel set it back.
        /// </summary>
        private bool Completed = true;
        public bool Downloading { get { return !Completed; } }
        public bool Ignore; //if true this downloader will ignore requests to start this URL again.
        public bool HideWhenDone = true;
        #endregion

        #region "Constructors"
        public Downloader()
        {
            InitializeComponent();
            // manually add the event handlers. E.g. in the initializeComponents() will create all the visualstudio/winform stuff
            // we manually add our other stuff here
            this.DownloadBegin += new DownloadEventHandler(Downloader_DownloadBegin);
            this.DownloadComplete += new DownloadEventHandler(Downloader_DownloadComplete);
            this.DownloadCanceled += new DownloadEventHandler(Downloader_DownloadCanceled);

            this.ProgressTimer = new System.Windows.Forms.Timer();
            this.ProgressTimer.Interval = 200;
            ProgressTimer.Tick += new EventHandler(UpdateProgress);
        }

        public Downloader(string url)
            : this()
        {
            URL = url;
        }

        #endregion

        #region "Start"
        public string Start()
        {
            // With Ignore set, a request made during an active download returns null before any
            // dialog opens.
            if (Downloading && Ignore)
                return null;
            else
            {
                var save = new SaveFileDialog();
                save.DefaultExt = "exe";
                save.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                save.OverwritePrompt = true;
                save.RestoreDirectory = true;
                //get a default file name
                save.FileName = URL.Substring(URL.LastIndexOf('/') + 1, (URL.Length - (URL.LastIndexOf('/') + 1)));
                if (save.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    Start(save.FileName);
                    return save.FileName;
                }
                else
                {
                    // Dismissing the dialog raises DownloadCanceled, whose handler stops the
                    // progress timer, and reports null to the caller.
                    if (DownloadCanceled != null)
                        DownloadCanceled(this, null);
                    return null;
                }
            }
        }

        public void Start(string destination)
        {
            // if we are already downloading something and ignore is false then cancel the first download
            if (Downloading)
            {
                // Without Ignore, the running download is aborted and its streams closed through
                // Cancel before the shared fields below are reset for the new one.
                if (!Ignore)
                    Cancel();
                else
                    return; //otherwise ignore the new one
            }
            
            myDestination = destination;
            DownloadTime = 0;
            BytesRead = 0;
            if (Title == null)
                Downloading_lbl.Text = "Downloading " + URL.Substring(URL.LastIndexOf('/') + 1);
            else
                Downloading_lbl.Text = "Downloading " + Title;
            URL_lbl.Text = "From " + URL.Substring(7);//strip off the http://
            Destination_lbl.Text = "To " + myDestination;
            Time_lbl.Text = "Starting Download...";

            // Each call creates a new thread; the field keeps only the latest one, which Cancel
            // aborts.
            DownloadThread = new Thread(new ThreadStart(BeginDownload));
            DownloadThread.Start();
        }
        #endregion

        
        private void BeginDownload()
        {
            lock (this)
                Completed = false;
            WebClient reqs = null;
            try
            {
                reqs = new WebClient();

                webRequest = (HttpWebRequest)System.Net.WebRequest.Create(URL);
                webRequest.Credentials = System.Net.CredentialCache.DefaultCredentials;
                webResponse = (HttpWebResponse)webRequest.GetResponse();
                TotalBytes = webResponse.ContentLength;

                ReadStream = reqs.OpenRead(URL);
                WriteStream = new FileStream(myDestination, FileMode.Create, FileAccess.Write, FileShare.None);

                byte[] bytesread = new byte[BufferSize];
                int readbytes = ReadStream.Read(bytesread, 0, bytesread.Length);

                // DownloadBegin is raised only after the first chunk has been read, and Invoke
                // waits for the UI thread to run it, so the progress timer starts once data is
                // flowing.
                if (DownloadBegin != null)
                    this.Invoke(new DownloadEventHandler(DownloadBegin), new object[] { this, null });

                while (readbytes > 0)
                {
                    WriteStream.Write(bytesread, 0, readbytes);
                    lock (this)
                        BytesRead = WriteStream.Length;
                    readbytes = ReadStream.Read(bytesread, 0, bytesread.Length);
                }
                lock (this)
                    Completed = true;
            }
            catch
            {
                // A failed download ends as a canceled one (the user's Cancel has already ended it).
                if (!Completed)
                {
                    // Cancel touches controls, so it is queued on the UI thread with BeginInvoke;
                    // the return skips the completion event, while finally still closes the
                    // streams.
                    this.BeginInvoke(new MethodInvoker(Cancel));
                    return;
                }
            }
            finally
            {
                CloseResources();
                if (reqs != null)
                    reqs.Dispose();
            }
            if (Completed)
            {
                if (DownloadComplete != null)
                    this.Invoke(new DownloadEventHandler(DownloadComplete), new object[] { this, null });
            }
        }

        private void UpdateProgress(Object sender, EventArgs e)
        {
            DownloadTime += (uint)ProgressTimer.Interval;
            if (TotalBytes > 0)
                ProgressBar.Value = (int)(BytesRead * 100 / TotalBytes);
            Rate_lbl.Text = FormatBytes(BytesRead, 2) + " of " + FormatBytes(TotalBytes, 2);
            uint rate = 0;
            if (DownloadTime >= 1000)
                rate = (uint)BytesRead / (DownloadTime / 1000);
            else
                return;
            Rate_lbl.Text += " (" + FormatBytes(rate, 0) + "/sec)";
            if (rate == 0 || TotalBytes <= 0)
                return;

            // Example: 3,000,000 bytes read after 2,000 ms gives a rate of 1,500,000; with a total
            // of 100,000,000, 97,000,000 bytes remain, which is 64 seconds, so minutes is 1 and
            // the label reads 1 minutes remaining.
            uint minutes = (uint)(((TotalBytes - BytesRead) / (long)rate) / 60);
            if (minutes > 60)
                Time_lbl.Text = minutes / 60 + " hours and " + minutes % 60 + " minutes remaining";
            else if (minutes > 0)
                Time_lbl.Text = minutes + " minutes remaining";
            else
                Time_lbl.Text = "Less than 1 minute remaining";
        }

        /// <summary>
        /// Divides by 1024 until the value is at most 1024, then cuts the decimal text after decNum
        /// digits without rounding: 1,536,000 is 1.46484375 after two steps, cut to 1.46 MB.
        /// Exactly 1024 stays 1024 bytes, and anything needing more than four steps gets the (?)
        /// suffix.
        /// </summary>
        public static string FormatBytes(long fileSize, int decNum)
        {
            float file_Size = fileSize;
            int pow = 0;
            while (file_Size > 1024)
            {
                pow++;
                file_Size = (float)(fileSize / Math.Pow(1024, pow));
            }
            string rsize = file_Size + "";
            // Length counts the characters up to and including the decimal point, plus decNum
            // digits; with decNum 0 the point itself is cut off too.
            int Length = rsize.IndexOf('.') + decNum;
            if (decNum > 0)
                Length++;
            if (rsize.IndexOf('.') > 0 && rsize.Length > Length)
                rsize = rsize.Substring(0, Length);

            switch (pow)
            {
                case 0: return rsize + " bytes";
                case 1: return rsize + " KB";
                case 2: return rsize + " MB";
                case 3: return rsize + " GB";
                case 4: return rsize + " TB";
                default: return rsize + " (?)";
            }
        }

        private void Cancel_btn_Click(object sender, EventArgs e)
        {
            Cancel();
        }

        public void Cancel()
        {
            // Completed is set before the abort so the worker's catch block sees the download as
            // already ended and does not queue a second Cancel.
            Completed = true; // mark so that it wont be considered "complete" if it was just downloading before
            if (DownloadThread != null)
                DownloadThread.Abort();
            CloseResources();
            Time_lbl.Text = "Download Cancelled";
            if (DownloadCanceled != null)
                DownloadCanceled(this, null);
        }

        private bool IsClosing = false;
        private void Downloader_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (Downloading)
            {
                var result = MessageBox.Show("Closing this window will cancel the current download.", "Cancel Download", MessageBoxButtons.OKCancel);
                if (result == DialogResult.OK)
                {
                    IsClosing = true;
                    this.Cancel();
                }
                else
                {
                    e.Cancel = true;
                    IsClosing = false;
                }
            }
        }

        private void Downloader_DownloadBegin(object sender, EventArgs e)
        {
            ProgressTimer.Start();
        }

        private void Downloader_DownloadComplete(object sender, EventArgs e)
        {
            ProgressTimer.Stop();
            if (HideWhenDone)
                this.Hide();
        }
        private void Downloader_DownloadCanceled(object sender, EventArgs e)
        {
            ProgressTimer.Stop();
        }

        private void CloseResources()
        {
            // Each object may still be null if the worker failed early; this runs from the worker,
            // Cancel and Dispose, so it can be called more than once per download.
            if (webResponse != null)
                webResponse.Close();
            if (ReadStream != null)
                ReadStream.Close();
            if (WriteStream != null)
                WriteStream.Close();
        }

        public new void Close()
        {
            // The IsClosing guard turns repeated calls into no-ops; because the method is declared
            // new, it applies only when called through a Downloader reference.
            if (!this.IsClosing)
            {
                this.IsClosing = true;
                base.Close();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                CloseResources();
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        
        private System.ComponentModel.IContainer components;
        private ProgressBar ProgressBar;
        private Button Cancel_btn;
        private Label Rate_lbl;
        private Label Downloading_lbl;
        private Label Destination_lbl;
        private Label Time_lbl;
        private Label URL_lbl;

        private void InitializeComponent()
        {
            this.ProgressBar = new System.Windows.Forms.ProgressBar();
            this.Cancel_btn = new System.Windows.Forms.Button();
            this.Rate_lbl = new System.Windows.Forms.Label();
            this.Downloading_lbl = new System.Windows.Forms.Label();
            this.Destination_lbl = new System.Windows.Forms.Label();
            this.Time_lbl = new System.Windows.Forms.Label();
            this.URL_lbl = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // ProgressBar
            // 
            this.ProgressBar.Location = new System.Drawing.Point(12, 90);
            this.ProgressBar.Name = "ProgressBar";
            this.ProgressBar.Size = new System.Drawing.Size(471, 23);
            this.ProgressBar.TabIndex = 0;
            // 
            // Cancel_btn
            // 
            this.Cancel_btn.Location = new System.Drawing.Point(408, 119);
            this.Cancel_btn.Name = "Cancel_btn";
            this.Cancel_btn.Size = new System.Drawing.Size(75, 23);
            this.Cancel_btn.TabIndex = 1;
            this.Cancel_btn.Text = "Cancel";
            this.Cancel_btn.UseVisualStyleBackColor = true;
            this.Cancel_btn.Click += new System.EventHandler(this.Cancel_btn_Click);
            //
            // Rate_lbl
            //
            this.Rate_lbl.AutoSize = true;
            this.Rate_lbl.Location = new System.Drawing.Point(23, 124);
            this.Rate_lbl.Name = "Rate_lbl";
            this.Rate_lbl.Size = new System.Drawing.Size(68, 13);
            this.Rate_lbl.TabIndex = 2;
            this.Rate_lbl.Text = "0 KB of 0 KB";
            ///////////////////////////////////////////////
            //  Location Label
            ///////////////////////////////////////////////
            this.Downloading_lbl.AutoEllipsis = true;
            this.Downloading_lbl.AutoSize = true;
            this.Downloading_lbl.Location = new System.Drawing.Point(9, 9);
            this.Downloading_lbl.Name = "Downloading_lbl";
            this.Downloading_lbl.Size = new System.Drawing.Size(72, 13);
            this.Downloading_lbl.TabIndex = 3;
            this.Downloading_lbl.Text = "Downloading ";
            this.Destination_lbl.AutoEllipsis = true;
            this.Destination_lbl.AutoSize = true;
            this.Destination_lbl.Location = new System.Drawing.Point(9, 45);
            this.Destination_lbl.Name = "Destination_lbl";
            this.Destination_lbl.Size = new System.Drawing.Size(23, 13);
            this.Destination_lbl.TabIndex = 4;
            this.Destination_lbl.Text = "To ";
            ///////////////////////////////////////////////
            //  Time Label
            ///////////////////////////////////////////////
            this.Time_lbl.Location = new System.Drawing.Point(12, 64);
            this.Time_lbl.Name = "Time_lbl";
            this.Time_lbl.Size = new System.Drawing.Size(471, 23);
            this.Time_lbl.TabIndex = 5;
            this.Time_lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.URL_lbl.AutoEllipsis = true;
            this.URL_lbl.AutoSize = true;
            this.URL_lbl.Location = new System.Drawing.Point(9, 27);
            this.URL_lbl.Name = "URL_lbl";
            this.URL_lbl.Size = new System.Drawing.Size(33, 13);
            this.URL_lbl.TabIndex = 6;
            this.URL_lbl.Text = "From ";
            // 
            // Downloader
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.Color.CornflowerBlue;
            this.ClientSize = new System.Drawing.Size(495, 149);
            this.Controls.Add(this.URL_lbl);
            this.Controls.Add(this.Time_lbl);
            this.Controls.Add(this.Destination_lbl);
            this.Controls.Add(this.Downloading_lbl);
            this.Controls.Add(this.Rate_lbl);
            this.Controls.Add(this.Cancel_btn);
            this.Controls.Add(this.ProgressBar);
            this.MaximizeBox = false;
            this.Name = "Downloader";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Downloader_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
