using System;
using System.Windows.Forms;
using System.Drawing;
using System.Xml;
using WinAPI;
using HIDUtilities;
using Settings;
using Appcasting;

namespace AirClick
{
    /// <summary>
    /// Hidden tray form that reads device reports, turns button states into plugin notifications,
    /// and keeps the tray menu in sync with the loaded plugins.
    /// </summary>
    internal class ACMainForm : Form
    {
        #region WindowsMessages
        //WM_DEVICECHANGE, WPARAMs
        private const int WM_DEVICECHANGE = 0x219;
        #endregion

        #region AirClick Variables

        //Notify Icon and associated Components.
        private System.ComponentModel.IContainer components;
        private NotifyIcon AirClickNotifyIcon;
        private ContextMenuStrip AirClickMenu;
        private ToolStripMenuItem ExitMenuItem;
        private ToolStripMenuItem AboutMenuItem;
        private ToolStripMenuItem UpdateMenuItem;

        //Version of AirClick
        private string Version;
        //AirClick Device and Report Queue
        private HID AirClick;
        private HIDQueue ACReportQ;
        //Directory of Plugins
        private string PluginDir;
        //Collection of Plugins
        private PluginCollection Plugins;
        //Keeps track of which plugin is enabled.
        private ToolStripMenuItem selectedPlugin;
        /// <summary>
        /// Menu index of the first plugin item; items from here to the end of AirClickMenu are
        /// plugin items.
        /// </summary>
        private int FirstMenuItemIndex;

        //Settings Manager
        internal static SettingsManager ACSettings;

        //Updates
        private Appcast Updater;
        private UpdateDialog UDDiag;

        //Menu Reporting Variables
        private byte ModByte;
        private HIDReport KeyReport;
        private int ButtonIndex;

        //About
        private About AboutAirClick;

        //For "Receiving" Icon
        private bool Receiving = false;

        //For Cheat Code
        private byte[] Ckeys = { 0x2, 0x2, 0x4, 0x4, 0x10, 0x8, 0x10, 0x8, 0x1, 0x1, 0x6 };
        /// <summary>
        /// C is set once the current step's key has been seen; Cnum counts completed steps of
        /// Ckeys.
        /// </summary>
        private bool C = false;
        private byte Cnum = 0;
        #endregion

        #region Form Initialization and Cleanup
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                AirClickNotifyIcon.Dispose();
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ACMainForm));
            this.AirClickNotifyIcon = new NotifyIcon(this.components);
            this.AirClickMenu = new ContextMenuStrip(this.components);
            this.ExitMenuItem = new ToolStripMenuItem();
            this.AboutMenuItem = new ToolStripMenuItem();
            this.UpdateMenuItem = new ToolStripMenuItem();
            this.AirClickMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // AirClickNotifyIcon
            // 
            this.AirClickNotifyIcon.ContextMenuStrip = this.AirClickMenu;
            this.AirClickNotifyIcon.Icon = ((Icon)(resources.GetObject("AirClickNotifyIcon.Icon")));
            this.AirClickNotifyIcon.Text = "AirClick";
            this.AirClickNotifyIcon.Visible = true;
            this.AirClickNotifyIcon.MouseClick += new MouseEventHandler(this.AirClickNotifyIcon_Click);
            // 
            // AirClickMenu
            // 
            this.AirClickMenu.Items.AddRange(new ToolStripItem[] {
                this.ExitMenuItem,
                this.AboutMenuItem,
                this.UpdateMenuItem});
            this.AirClickMenu.Name = "AirClickMenu";
            this.AirClickMenu.ShowCheckMargin = true;
            this.AirClickMenu.ShowImageMargin = false;
            this.AirClickMenu.ShowItemToolTips = false;
            this.AirClickMenu.Size = new Size(175, 70);
            // 
            // ExitMenuItem
            // 
            this.ExitMenuItem.Name = "ExitMenuItem";
            this.ExitMenuItem.ShowShortcutKeys = false;
            this.ExitMenuItem.Size = new Size(174, 22);
            this.ExitMenuItem.Text = "Quit AirClick";
            this.ExitMenuItem.Click += new EventHandler(this.ExitMenuItem_Click);
            // 
            // AboutMenuItem
            // 
            this.AboutMenuItem.Name = "AboutMenuItem";
            this.AboutMenuItem.Size = new Size(174, 22);
            this.AboutMenuItem.Text = "About AirClick";
            this.AboutMenuItem.Click += new EventHandler(this.AboutMenuItem_Click);
            // 
            // UpdateMenuItem
            // 
            this.UpdateMenuItem.Name = "UpdateMenuItem";
            this.UpdateMenuItem.Size = new Size(174, 22);
            this.UpdateMenuItem.Text = "Check for Updates";
            this.UpdateMenuItem.Click += new EventHandler(this.UpdateMenuItem_Click);
            // 
            // ACMainForm
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new Size(4, 0);
            this.ControlBox = false;
            this.FormBorderStyle = FormBorderStyle.None;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ACMainForm";
            this.Opacity = 0D;
            this.RightToLeftLayout = true;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "AirClick";
            this.WindowState = FormWindowState.Minimized;
            this.FormClosed += new FormClosedEventHandler(this.ACMainForm_FormClosed);
            this.Load += new EventHandler(this.MainForm_Load);
            this.AirClickMenu.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>The plugin currently being controlled.</summary>
        public Plugin SelectedApp
        {
            // Tag holds the index into Plugins given by AddToAirClickMenu. Only valid once a
            // plugin is selected, because selectedPlugin stays null when no plugins are loaded.
            get { return Plugins[(int)selectedPlugin.Tag]; }
        }

        /// <summary>Initialize the form and all form components</summary>
        /// <param name="version">The Version String of AirClick.</param>
        public ACMainForm(string version)
        {
            Version = version;
            // Must run before InitializeMyFields, which counts the menu items created here to set
            // FirstMenuItemIndex.
            InitializeComponent();
            OSD.Initialize();

            InitializeMyFields();

            if (Plugins.Path != null)
                Plugins.Load();

            // Runs after Plugins.Load so the menu is built from the loaded plugins.
            SetupMenu();

            // Subscribed before ConnectAC, which starts enqueuing reports.
            ACReportQ.ReportsToProcess += new HIDQueue.HIDQueueEventHandler(ACReportQ_ReportsToProcess);

            //if we have a device, connect to it.  Otherwise, go to disconnect mode.
            if (AirClick.DeviceAttached) ConnectAC();
            else DisconnectAC();
        }

        private void InitializeMyFields()
        {
            //Initialize AirClick Device
            AirClick = new HID("77D", "1016");

            //Initialize HIDQueue
            ACReportQ = new HIDQueue(AirClick);

            //Initalize Plugin directories and That stuff.
            PluginDir = Application.StartupPath + "\\Plugins";
            Plugins = new PluginCollection(PluginDir, ".acp");
            // Exit, About and Update make this 3; SetupMenu adds a separator and raises it to 4.
            FirstMenuItemIndex = AirClickMenu.Items.Count;

            //Setup our Setting Manager
            ACSettings = new SettingsManager("AirClick", "Settings",
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\SampleDevices\AirClick");

            //Menu Reporting Variables
            ModByte = 0;
            // An all-zero 9-byte report, so the first comparison sees no keys held before (byte 4
            // is 0).
            KeyReport = new HIDReport(new Byte[9]);
        }

        private void SetupMenu()
        {
            //Determine which plugin was the "default"
            string selPluginInfo = ACSettings.GetSetting("SelectedPlugin");

            // The separator is only added when there is at least one plugin, and it shifts the
            // first plugin item by one.
            if (Plugins.Count > 0)
            {
                AirClickMenu.Items.Add(new ToolStripSeparator());
                FirstMenuItemIndex++;
                //We HAVE to add this first item and mark it checked right off the bat..
                AirClickMenuItem_Click(AddToAirClickMenu(Plugins[0].Name, 0), null);
            }

            //Here we add all the plugins we've loaded
            //while AirClick may load with no assigned plugin, by the time this method finishes
            //AirClick will have default plugin enabled.
            for (int pluginID = 1; pluginID < Plugins.Count; pluginID++)
            {
                // The saved selection key is Name + Version + Author, the same string FormClosed
                // writes. If nothing matches, plugin 0 stays selected.
                if (selPluginInfo == Plugins[pluginID].Name + Plugins[pluginID].Version + Plugins[pluginID].Author)
                    AirClickMenuItem_Click(AddToAirClickMenu(Plugins[pluginID].Name, pluginID), null);
                else AddToAirClickMenu(Plugins[pluginID].Name, pluginID);
            }
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            //we need to hide the form, because we really dont want it to show..
            //simultaneous use of ShowInTaskbar = false, WindowState = minimized, Visable = false
            //do not work due to some odd ordering of events.
            this.Hide(); //hide the form for REAL.

            //Check for Updates
            bool checkForUPD = true;
            // If the setting cannot be read, it is stored as true and the check still runs.
            try { checkForUPD = ACSettings.GetBool("CheckForUpdates"); }
            catch { ACSettings.SetSetting("CheckForUpdates", true); }

            //Since CheckForUpdates Isnt Perse asynchronous, and we only want to do it once.
            //its okay to call it here.
            if (checkForUPD) CheckForUpdates();
        }
        private void ACMainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            //We have to dispose of the updater here because there
            //could be an aditional task in mid execution (downloading, etc)..
            if (Updater != null) Updater.Dispose();
            OSD.Dispose();
            // The selection is saved before Plugins.Dispose, which still needs the plugin entries.
            if (selectedPlugin != null)
            {
                int pluginIndex = (int)selectedPlugin.Tag;
                ACSettings.SetSetting("SelectedPlugin", 
                    Plugins[pluginIndex].Name + Plugins[pluginIndex].Version + Plugins[pluginIndex].Author);
            }
            Plugins.Dispose();
        }
        #endregion

        #region Control Events
        #region AirClick Menu
        private void ExitMenuItem_Click(object sender, EventArgs e)
        {
            // Closing the main form raises FormClosed (Application.Exit does not under Mono),
            // then ends Application.Run.
            Close();
        }

        private void AboutMenuItem_Click(object sender, EventArgs e)
        {
            // A closed About form is no longer Created, so it is disposed and built again.
            if ((AboutAirClick != null) && (!AboutAirClick.Created))
            {
                AboutAirClick.Dispose();
                AboutAirClick = null;
            }

            if (AboutAirClick == null)
            {
                string crlf = Environment.NewLine;
                AboutAirClick = new About(Version, AirClick.VersionNumber,
                  "Software" + crlf +
                  "Alex Sample" + crlf + crlf +
                  "Hardware and Firmware" + crlf +
                  "Jordan Example" + crlf + crlf +
                  "Special Thanks to" + crlf +
                  "Chris Demo, Pat Placeholder, Sam Tester, and Lee Sample" + crlf + crlf +
                  "© 2006 Sample Devices" + crlf +
                  "All Rights Reserved.");
                AboutAirClick.Show();
            }
            else
            {
                // If the About form is already open, only the hardware version is refreshed, since
                // it may have changed since the form opened.
                AboutAirClick.HardwareVersion = AirClick.VersionNumber;
                AboutAirClick.Focus();
            }
        }

        private void UpdateMenuItem_Click(object sender, EventArgs e)
        {
            if (!CheckForUpdates()) OSD.Display("No AirClick software updates found.");
        }

        private void AirClickNotifyIcon_Click(object sender, MouseEventArgs e)
        {
            // Left clicks are answered with a synthesized right click, so either button reaches
            // the context menu.
            if (e.Button == MouseButtons.Left) Mouse.SendRightClick();
        }

        /// <summary>
        /// Also called directly from SetupMenu with a menu item as sender and null args. Exactly
        /// one plugin item is checked at a time.
        /// </summary>
        private void AirClickMenuItem_Click(object sender, EventArgs e)
        {
            //Dis-Elect Our Old Plugin.
            if (selectedPlugin != null) selectedPlugin.Checked = false;

            //Elect our new plugin.
            selectedPlugin = (ToolStripMenuItem)sender;
            selectedPlugin.Checked = true;
        }

        /// <summary>
        /// Adds a plugin's menu item to the AirClick menu.
        /// </summary>
        /// <param name="pluginName">The name shown in the menu.</param>
        /// <param name="pluginID">The index of the plugin.</param>
        /// <returns>The new menu item.</returns>
        private ToolStripMenuItem AddToAirClickMenu(string pluginName, int pluginID)
        {
            ToolStripMenuItem pluginItem = new ToolStripMenuItem(pluginName);
            pluginItem.Tag = pluginID;
            pluginItem.Click += new EventHandler(AirClickMenuItem_Click);
            AirClickMenu.Items.Add(pluginItem);
            return pluginItem;
        }
        #endregion
        #region HIDReport Handling
        //This is sloppy... Wish I knew a better way
        //to do this.  I cant seem to figure out how to get
        //the sender event arguments from HIDQueue.

        private delegate void ReportHandler();

        /// <summary>
        /// To be called when ACReportQ has reports.
        /// This takes care of Invoking at main thread-level.
        /// </summary>
        private void ACReportQ_ReportsToProcess()
        {
            // The queue event may be raised off the UI thread. BeginInvoke runs ProcessReports on
            // the form's thread, which owns the icon and menu.
            BeginInvoke(new ReportHandler(ProcessReports));
        }
        private void ProcessReports()
        {
            // Drains every queued report before DoneProcessing tells the queue this batch is
            // handled.
            while (ACReportQ.Length > 0)
            {
                HIDReport thisReport = ACReportQ.Dequeue();

                //if not null, then
                if (thisReport.ReportArray != null)
                {
                    //Get our current & last keystates.
                    byte prevKeyState = KeyReport.getByte(4);
                    // Byte 4 carries the button bitmask for both the new report and KeyReport, the
                    // report that began the current state.
                    byte presentKeyState = thisReport.getByte(4);

                    //Handle our "Receiving" Icon
                    if (!Receiving && presentKeyState != 0)
                    {
                        // The icon is swapped only on transitions between no keys and some keys,
                        // not on every report. The old icon is disposed first.
                        AirClickNotifyIcon.Icon.Dispose();
                        AirClickNotifyIcon.Icon = global::AirClick.Properties.Resources.commandrxd;
                        Receiving = true;
                    }
                    else if (Receiving && presentKeyState == 0)
                    {
                        AirClickNotifyIcon.Icon.Dispose();
                        AirClickNotifyIcon.Icon = global::AirClick.Properties.Resources.connected;
                        Receiving = false;
                    }


                    //Check for Reserved Keys
                    CheckReserveKeys(presentKeyState, prevKeyState);

                    //if there have been buttons pressed, query plugin.
                    if (selectedPlugin != null)
                    {
                        int pluginIndex = (int)selectedPlugin.Tag;

                        //only check for key ups if the buttons pressed arent the same.
                        if (presentKeyState != prevKeyState)
                        {
                            // Modifier bits are masked out, so releasing a key that served as a
                            // modifier fires no key-up.
                            byte keysReleased = (byte)(prevKeyState & ~presentKeyState & ~ModByte);
                            // Counts down from the last key-up binding and fires only the first
                            // one whose Time has elapsed since KeyReport. At most one key-up fires
                            // per change.
                            for (int i = Plugins[pluginIndex].Buttons.KeyUpCount(ModByte, keysReleased) - 1; i >= 0; i--)
                            {
                                Button thisButton = Plugins[pluginIndex].Buttons.getKeyUp(ModByte, keysReleased, i);
                                if (thisButton.Time <= thisReport.msAfter(KeyReport))
                                {
                                    Plugins[pluginIndex].Notify(thisButton.ID);
                                    break;
                                }
                            }

                            // Drops modifier bits for keys that are no longer held.
                            ModByte &= presentKeyState;

                            // Keys held across the change become modifiers only if some key-down
                            // binding uses them. Example: prev 0x1, present 0x3 checks modifiers
                            // 0x1 with new key 0x2.
                            if (Plugins[pluginIndex].Buttons.KeyDownCount((byte)(ModByte | (prevKeyState & presentKeyState)), (byte)(presentKeyState & ~prevKeyState)) > 0)
                                ModByte |= (byte)(prevKeyState & presentKeyState);

                            // KeyReport becomes both the previous state and the start time for the
                            // new state. ButtonIndex restarts so key-down bindings are scanned
                            // again.
                            KeyReport = thisReport;
                            ButtonIndex = 0;
                        }

                        // ButtonIndex survives between reports while the state is unchanged. Each
                        // key-down binding fires once, and the scan stops at the first one whose
                        // Time has not yet elapsed, resuming from it on a later report.
                        for (; ButtonIndex < Plugins[pluginIndex].Buttons.KeyDownCount(ModByte, (byte)(presentKeyState & ~ModByte)); ButtonIndex++)
                        {
                            Button thisButton = Plugins[pluginIndex].Buttons.getKeyDown(ModByte, (byte)(presentKeyState & ~ModByte), ButtonIndex);

                            if (thisButton.Time <= thisReport.msAfter(KeyReport))
                            {
                                Plugins[pluginIndex].Notify(thisButton.ID);
                            }
                            else break;
                        }
                    }
                }
                    //otherwise, the report is null, meaning, the device was disconnected.
                    //so disconnect from it.
                else if (thisReport.ReportArray == null)
                {
                    DisconnectAC();
                }
            }
            //We're done processing the reports.
            ACReportQ.DoneProcessing();
        }

        private bool CheckReserveKeys(byte presentKeyState, byte prevKeyState)
        {
            // Applies only when key 0x1 alone was held and 0x2 or 0x4 is added. Setting ModByte to
            // 0x1 keeps the later release of 0x1 out of keysReleased.
            if (prevKeyState == 0x1 && selectedPlugin != null) //apple key only, with plugins to switch
            {
                //switch our frontmost menu item up one.
                if (presentKeyState == 0x3) //2&1
                {
                    ModByte = 0x1;
                    SelectNextPlugin(ArrowDirection.Up);

                    OSD.Display("Now Controlling\n" + selectedPlugin.Text);
                    return true;
                }
                //switch our frontmost menu item down one.
                if (presentKeyState == 0x5) //5&1
                {
                    ModByte = 0x1;
                    SelectNextPlugin(ArrowDirection.Down);

                    OSD.Display("Now Controlling\n" + selectedPlugin.Text);
                    return true;
                }
            }
            CheckC(presentKeyState);
            return false;
        }

        /// <summary>
        /// Go to the next plguin in the menu.
        /// </summary>
        /// <param name="upOrDown"></param>
        private void SelectNextPlugin(ArrowDirection upOrDown)
        {
            // Assumes plugin items fill the menu from FirstMenuItemIndex to the end. PerformClick
            // routes through AirClickMenuItem_Click.
            int lastItemIndex = AirClickMenu.Items.Count - 1;
            int currentItemIndex = AirClickMenu.Items.IndexOf(selectedPlugin);

            //Determine if we need to move frontMost Menu item up or down, or wrap it around.
            switch (upOrDown)
            {
                case ArrowDirection.Up:
                    // Up from the first plugin wraps to the last one. With a single plugin, both
                    // directions reselect it.
                    if (currentItemIndex == FirstMenuItemIndex)
                        AirClickMenu.Items[lastItemIndex].PerformClick();
                    else AirClickMenu.Items[currentItemIndex - 1].PerformClick();
                    break;

                case ArrowDirection.Down:
                    // Down from the last plugin wraps to the first one.
                    if (currentItemIndex == lastItemIndex)
                        AirClickMenu.Items[FirstMenuItemIndex].PerformClick();
                    else AirClickMenu.Items[currentItemIndex + 1].PerformClick();
                    break;
            }
        }

        /// <summary>
        /// To keep track of when to put up the 30 lives
        /// message in the OSD.
        /// </summary>
        /// <param name="thisKey">The current keycode.</param>
        private void CheckC(byte thisKey)
        {
            // A step advances only when its key is pressed and then every key is released. Any
            // other key restarts from step 0.
            if (Cnum < Ckeys.Length)
            {
                if (thisKey == Ckeys[Cnum])
                {
                    if (!C) C = true;
                }
                else if (thisKey == 0x00)
                {
                    if (C)
                    {
                        Cnum++;
                        C = false;
                    }
                }
                else
                {
                    Cnum = 0;
                    C = false;
                }
            }
            else
            {
                // The message appears on the report after the last step completes, and the count
                // restarts.
                Cnum = 0;
                OSD.Display("30 lives", 1.0f);
            }
        }
        #endregion
        #region Updates and OSD and Connection
        /// <summary>
        /// Check for Software Updates
        /// </summary>
        /// <returns>If Updates are available.</returns>
        private bool CheckForUpdates()
        {
            string crlf = Environment.NewLine;

            // The Updater is not replaced while it is downloading.
            if (Updater != null && Updater.Downloading) return false;

            //The Appcast information is kept in the *.exe.config file.
            //go and get the xml to workwith for the appcast.
            XmlDocument xDoc = new XmlDocument();
            // The appcast url and channel come from the configuration/appcast element of the exe's
            // config file.
            xDoc.Load(Application.StartupPath + "\\AirClick.exe.config");
            XmlElement xElem = (XmlElement)(xDoc.SelectSingleNode("//configuration/appcast"));

            //Create the Appcast.
            if (Updater != null) Updater.Dispose();
            Updater = new Appcast(xElem.GetAttribute("url"), xElem.GetAttribute("channel"), Version);

            if (Updater.MoreRecent)
            {
                Appcasting.Version v = Updater.MostRecent;

                if (UDDiag != null) UDDiag.Dispose();
                UDDiag = new UpdateDialog();
                UDDiag.DialogText = "There is an AirClick USB software update available from Sample Devices. Would you like to download it now?";
                UDDiag.Info = v.Title + crlf + crlf +
                    "Location: " + v.Location + crlf + crlf +
                    "Size: " + Downloader.FormatBytes(v.Size, 2) + crlf + crlf +
                    "Published: " + v.PubDate + crlf + crlf +
                    "Description:" + crlf + v.Description;
                UDDiag.Show();

                if (UDDiag.DownloadNow)
                {
                    Updater.DownloadIcon = Icon;
                    Updater.DownloadComplete += new Appcast.AppcastEventHandler(updater_DownloadComplete);
                    Updater.DownloadCanceled += new Appcast.AppcastEventHandler(updater_DownloadCanceled);
                    Updater.Download(v);
                }

                // Stores the dialog's opt-out checkbox for future startup checks.
                ACSettings.SetSetting("CheckForUpdates", !UDDiag.NoUpdateCheck.Checked);
                //put properly dispose of the update-related objects here.
                UDDiag.Dispose();
                // Returns true whenever a newer version exists, whether or not the user downloads
                // it.
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Fired when the appcast object has completed a download.
        /// We Dispose of the connection.  If the File downloaded was
        /// an installer, run it.
        /// </summary>
        /// <param name="update"></param>
        private void updater_DownloadComplete(Appcasting.Version update)
        {
            if (Updater != null)
            {
                Updater.Dispose();
                Updater = null;
            }
            // A downloaded file whose location ends in .exe is launched. Anything else only gets a
            // notice.
            if (update.Location.EndsWith(".exe")) System.Diagnostics.Process.Start(update.Location);
            else OSD.Display("Update Download Complete");
        }
        /// <summary>
        /// Fired when the appcasting downloader has cancelled a download
        /// in process.  Dispose of the Updater.
        /// </summary>
        /// <param name="update"></param>
        private void updater_DownloadCanceled(Appcasting.Version update)
        {
            if (Updater != null)
            {
                Updater.Dispose();
                Updater = null;
            }
        }

        /// <summary>
        /// All things to do when connecting a device.
        /// </summary>
        private void ConnectAC()
        {
            AirClickNotifyIcon.Icon.Dispose();
            AirClickNotifyIcon.Icon = global::AirClick.Properties.Resources.connected;

            ACReportQ.EnqueueReports();

            if (AboutAirClick != null && AboutAirClick.Created)
                AboutAirClick.HardwareVersion = AirClick.VersionNumber;
        }
        /// <summary>
        /// All things to do when disconnecting a device.
        /// </summary>
        private void DisconnectAC()
        {
            AirClickNotifyIcon.Icon.Dispose();
            AirClickNotifyIcon.Icon = global::AirClick.Properties.Resources.disconnected;
            if (AboutAirClick != null && AboutAirClick.Created) AboutAirClick.HardwareVersion = AirClick.VersionNumber;
        }

        #endregion
        #region WndProc and Misc.
        /// <summary>
        /// We take care of HID and OSD messages here.
        /// If a HID change occurs, we have to update.
        /// The Win OSD sends a message to the handle of the form,
        /// so we have to include that.
        /// </summary>
        /// <param name="m"></param>
        protected override void WndProc(ref Message m)
        {
            try
            {
                // Reconnection is tried only while no device is open. Find returns null when
                // nothing matches, and Open(null) returns false.
                if (!ACReportQ.Device.DeviceAttached && m.Msg == WM_DEVICECHANGE
                    && (int)m.WParam == 0x0007) //DBT_DEVICEARRIVAL
                { //reconnect
                    if (ACReportQ.Device.Open(ACReportQ.Device.Find()))
                        ConnectAC();
                }

                base.WndProc(ref m);
            }
            catch
            {
                // The message still reaches the base handler if the reconnect attempt throws.
                base.WndProc(ref m);
            }
        }

        #endregion
        #endregion
    }
}
