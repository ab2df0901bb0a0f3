using System;
using System.Xml;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

/// <summary>
/// Provides appcast functionality for .NET applications.
/// </summary>
namespace Appcasting
{
    /// <summary>
    /// Provides an Appcast parser to get updates from an appcast XML file.
    /// </summary>
    internal class Appcast
    {
        /// <summary>
        /// URL of the RSS feed
        /// </summary>
        public string URL;

        /// <summary>
        /// Appcast channel
        /// </summary>
        public string Channel;

        /// <summary>
        /// Current version of the application
        /// </summary>
        public Version Current;

        /// <summary>
        /// The loaded RSS feed document
        /// </summary>
        private XmlDocument RSSFeed = new XmlDocument();

        /// <summary>
        /// Used internally for downloading updates
        /// </summary>
        private Downloader UpdateDl;

        /// <summary>
        /// Version of update being downloaded
        /// </summary>
        private Version DlVersion;

        /// <summary>
        /// Timer that handles checking for updates on an interval.
        /// </summary>
        private System.Timers.Timer UpdateTimer;

        /// <summary>
        /// If the initial check is set, this is equal to true by that check ends.
        /// </summary>
        private bool InitialUpdate;

        /// <summary>
        /// Interval of update checks in milliseconds
        /// </summary>
        private uint Interval;

        /// <summary>
        /// Download icon.
        /// </summary>
        public Icon DownloadIcon;

        /// <summary>
        /// Occurs when there is a more recent version of software
        /// </summary>
        public event AppcastEventHandler UpdateAvailable;

        /// <summary>
        /// Occurs when an update has finished downloading
        /// </summary>
        public event AppcastEventHandler DownloadComplete;

        /// <summary>
        /// Occurs when an update begins downloading
        /// </summary>
        public event AppcastEventHandler DownloadBegin;

        /// <summary>
        /// Occurs when a download of an update is canceled
        /// </summary>
        public event AppcastEventHandler DownloadCanceled;

        /// <summary>
        /// A custom created delegate to use for Appcast events
        /// </summary>
        /// <param name="update">Update that has caused the event</param>
        public delegate void AppcastEventHandler(Version update);

        /// <summary>
        /// Provides an instance of Appcast for checking for updates and downloading update files from a specified XML file.
        /// </summary>
        /// <param name="url">Address to remote RSS/RDF file with appcasting data</param>
        /// <param name="channel">The channel to look for updates on.  To get all updates, send a null string.</param>
        /// <param name="version">Current version of your application</param>
        public Appcast(string url, string channel, string version) : this(url, channel)
        {
            // Current carries only a version string. Its Title, Location and Description are null
            // and its Size is 0.
            this.Current = new FeedVersion(version);
        }

        /// <summary>
        /// Provides an instance of Appcast for checking for updates and downloading update files from a specified XML file without setting the current version.
        /// </summary>
        /// <param name="url">Address to remote RSS/RDF file with appcasting data</param>
        /// <param name="channel">The channel to look for updates on.  To get all updates, send a null string.</param>
        public Appcast(string url, string channel)
        {
            this.URL = url;
            this.Channel = channel;
            this.Interval = 86400000; //24 hours, in milliseconds
            // Created disabled, so nothing is polled until PeriodicCheck is set to true.
            this.UpdateTimer = new System.Timers.Timer(this.Interval);
            this.UpdateTimer.Enabled = false;
            this.UpdateTimer.AutoReset = true;
            // Elapsed runs on a thread-pool thread unless Synchronizer is set, in which case it is
            // marshalled through that object.
            this.UpdateTimer.Elapsed += new System.Timers.ElapsedEventHandler(UpdateTimer_Elapsed);
            this.DownloadIcon = SystemIcons.Application;
        }

        /// <summary>
        /// Provides an instance of Appcast for checking for updates and downloading update files from a specified XML file without setting the current version, url, or channel.
        /// </summary>
        public Appcast() :
            this("", "")
        {
        }


        #region Public Properties
        /// <summary>
        /// Every read loads the document from URL again, so each property below that uses Feed
        /// makes its own request. Any exception during loading or lookup yields null rather than
        /// propagating. That includes a channel with no title element.
        /// </summary>
        private XmlElement Feed
        {
            get
            {
                XmlElement f;
                try
                {
                    RSSFeed.Load(URL);
                    // Without a channel, the items of every channel count.
                    if (this.Channel == null) return RSSFeed.DocumentElement;

                    // Channels match on exact, case-sensitive title text, and the first matching
                    // channel wins.
                    foreach (XmlElement channel in RSSFeed.GetElementsByTagName("channel"))
                    {
                        f = (XmlElement)channel.SelectSingleNode("title");
                        if (f.InnerText == this.Channel)
                        {
                            return channel;
                        }
                    }
                }
                catch (Exception)
                {
                    return null;
                }
                return null;
            }
        }


        /// <summary>
        /// Checks for existence of the feed
        /// </summary>
        public bool FoundFeed
        {
            get
            {
                if (this.Feed != null) return true;
                return false;
            }
        }


        /// <summary>
        /// Checks if there is a more recent version than the current one
        /// </summary>
        public bool MoreRecent
        {
            get
            {
                XmlElement f = Feed;
                if (f != null)
                {
                    foreach (XmlElement i in f.GetElementsByTagName("item"))
                    {
                        // Current must be set, as the three-argument constructor does. The
                        // comparison calls CompareTo on the left operand and throws on null.
                        if (Current < getVersionFromItem(i))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Gets the most recent version contained in the feed.
        /// </summary>
        /// <returns>The most recent version from all items</returns>
        public Version MostRecent
        {
            get
            {
                XmlElement f = Feed;
                if (f != null)
                {
                    Version ret = Current;
                    foreach (XmlElement i in f.GetElementsByTagName("item"))
                    {
                        // Version.Max keeps its first argument on ties, so an item equal to
                        // Current never replaces it. The result is Current when nothing is newer.
                        ret = Version.Max(ret, getVersionFromItem(i));
                    }
                    return ret;
                }
                return null;
            }
        }

        /// <summary>
        /// Gets a list of all versions within the feed.
        /// </summary>
        /// <returns>All versions from all items</returns>
        public Version[] AllVersions
        {
            get
            {
                if (this.Feed != null)
                {
                    XmlNodeList items = Feed.GetElementsByTagName("item");
                    // One entry per item in document order, including items whose enclosure has no
                    // version attribute; those get an empty version string. Feed is read twice in
                    // this getter, one load per read.
                    Version[] ret = new Version[items.Count];
                    uint pos = 0;

                    foreach (XmlElement i in items)
                    {
                        ret[pos++] = getVersionFromItem(i);
                    }
                    return ret;
                }
                return null;
            }
        }

        /// <summary>
        /// Sets whether or not the class will periodically poll the feed
        /// </summary>
        public bool PeriodicCheck
        {
            get
            {
                return UpdateTimer.Enabled;
            }
            set
            {
                UpdateTimer.Enabled = value;
            }
        }

        /// <summary>
        /// Gets or sets the interval in which updates are checked.  If the interval is set to 0, PeriodicCheck is disabled.
        /// </summary>
        public uint CheckInterval
        {
            get
            {
                return Interval;
            }
            set
            {
                // System.Timers.Timer rejects an interval of 0, so 0 only disables polling. A
                // positive value does not re-enable it. Interval keeps the new value either way.
                if (value > 0)
                {
                    UpdateTimer.Interval = value;
                }
                else
                {
                    //disable the timer (no checking for updates)
                    this.PeriodicCheck = false;
                }
                Interval = value;
            }
        }

        /// <summary>
        /// Gets or sets time in milliseconds after program execution before first check.  If the InitialCheck has been triggered, the reading is 0.
        /// </summary>
        public uint InitialCheck
        {
            get
            {
                if (InitialUpdate)
                {
                    // While the initial check is pending, the timer interval still holds the
                    // initial delay.
                    return (uint)UpdateTimer.Interval;
                }
                else
                {
                    return 0;
                }
            }
            set
            {
                //start initial check (only if greater than 0)
                if (value > 0)
                {
                    //Check updates on set interval
                    UpdateTimer.Interval = value;
                    // This only arms the delay; the timer still runs only while PeriodicCheck is
                    // true. The first Elapsed then switches the timer back to Interval.
                    InitialUpdate = true; //start initial
                }
                else
                {
                    // Zero checks right away on the calling thread, which waits while the feed
                    // loads.
                    CheckForUpdate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the object used to marshal the event handler calls that are issued as a result of a timer event being raised.
        /// </summary>
        public System.ComponentModel.ISynchronizeInvoke Synchronizer
        {
            get
            {
                return UpdateTimer.SynchronizingObject;
            }
            set
            {
                UpdateTimer.SynchronizingObject = value;
            }
        }

        /// <summary>
        /// Gets the downloading status of any updates in process
        /// </summary>
        public bool Downloading
        {
            get
            {
                if (UpdateDl != null && UpdateDl.Downloading) return true;
                return false;
            }
        }
        #endregion

        #region Private Functions
        /// <summary>
        /// Gets the version from the version attribute of an enclosure element
        /// </summary>
        /// <param name="item">XML element of an item element type</param>
        /// <returns>Version from the version attribute</returns>
        private Version getVersionFromItem(XmlElement item)
        {
            // Missing child elements leave these defaults: empty strings, size 0 and the current
            // local time as the publication date.
            string enclosureVersion = "", title = "", loc = "", desc = "";
            DateTime pubDate = DateTime.Now;
            UInt32 size = 0;

            foreach (XmlElement c in item.ChildNodes)
            {
                // Element names match case-insensitively, so "pubDate" and "PUBDATE" reach the
                // same case.
                switch (c.Name.ToLower())
                {
                    case "title":
                        title = c.InnerText;
                        break;
                    case "description":
                        desc = c.InnerText;
                        break;
                    case "pubdate":
                        try
                        {
                            // A date that XmlConvert cannot parse leaves pubDate at the current
                            // time.
                            pubDate = XmlConvert.ToDateTime(c.InnerText, XmlDateTimeSerializationMode.Local);
                        }
                        catch (Exception)
                        {
                        }
                        break;
                    case "enclosure":
                        loc = c.GetAttribute("url");
                        string s = c.GetAttribute("length");
                        if (s != "")
                        {
                            // length must be a non-negative integer that fits in UInt32. Anything
                            // else makes XmlConvert throw, and nothing here catches it.
                            size = XmlConvert.ToUInt32(s);
                        }
                        // The version comes only from the enclosure's version attribute.
                        // GetAttribute gives "" when it is absent, and CompareVersion treats an
                        // empty numeric part as equal to any other.
                        enclosureVersion = c.GetAttribute("version"); break;
                    default: break;
                }
            }
            return new FeedVersion(enclosureVersion, title, loc, desc, pubDate, size);
        }

        /// <summary>
        /// Takes an enclosure URL and takes out the version number.
        /// </summary>
        /// <param name="url">URL of the enclosure</param>
        /// <returns>String of the version</returns>
        private string getEnclosureVersion(string url)
        {
            //find where the version starts (after the last underscore)
            int firstPos = url.LastIndexOf('_') + 1;
            //return string.  Lenth is last '.' position minus start position
            return url.Substring(firstPos, url.LastIndexOf('.') - firstPos);
        }

        /// <summary>
        /// Event triggered when the update timer has elapsed
        /// </summary>
        private void UpdateTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            //After an initial update, new updates will occur as per the reccurence.
            if (InitialUpdate)
            {
                // Restore the regular interval before checking so that later fires use Interval.
                // AutoReset keeps the timer firing after this.
                UpdateTimer.Interval = Interval;
                InitialUpdate = false;
            }
            //Check for updates!
            CheckForUpdate();
        }
        #endregion

        #region Public Events
        /// <summary>
        /// Checks XML update file for any updates on specified channel.
        /// </summary>
        public void CheckForUpdate()
        {
            // MoreRecent and MostRecent each load the feed, so one check fetches it twice. The
            // handler receives the newest version, not the first newer item. When the timer calls
            // this, the event runs on a thread-pool thread unless Synchronizer is set.
            if (MoreRecent && UpdateAvailable != null)
                UpdateAvailable(MostRecent);
        }

        /// <summary>
        /// Downloads an update to the user's temporary directory.  Returns download destination once complete.
        /// </summary>
        /// <param name="update">Update to download</param>
        public string Download(Version update)
        {
            //reset download
            if (UpdateDl != null)
            {
                // Only one download window is kept; an earlier one is closed before it is
                // replaced.
                UpdateDl.Close();
            }
            UpdateDl = new Downloader(update.Location);
            if (this.DownloadIcon != null) UpdateDl.Icon = this.DownloadIcon;
            UpdateDl.Text = "Downloading Update";
            UpdateDl.Title = update.Title;
            // Set before the handlers are attached and Start is called, so every download event
            // reports this update.
            DlVersion = update;
            UpdateDl.DownloadBegin += new Downloader.DownloadEventHandler(UpdateDl_DownloadBegin);
            UpdateDl.DownloadCanceled += new Downloader.DownloadEventHandler(UpdateDl_DownloadCanceled);
            UpdateDl.DownloadComplete += new Downloader.DownloadEventHandler(UpdateDl_DownloadComplete);
            UpdateDl.Show();
            return UpdateDl.Start();
        }

        /// <summary>
        /// An event that's triggered when the download operation is complete
        /// </summary>
        private void UpdateDl_DownloadComplete(object sender, EventArgs e)
        {
            UpdateDl.Close();
            // Without a DownloadComplete subscriber, Location is left unchanged.
            if (DownloadComplete != null)
            {
                // Only FeedVersion instances produced by this class may be passed to Download; any
                // other Version subclass fails this cast. ChangeLoc alters that same object, so
                // the caller's update now has the local download path as its Location.
                FeedVersion u = (FeedVersion)DlVersion;
                u.ChangeLoc(((Downloader)sender).Destination);
                DownloadComplete(u);
            }
        }

        /// <summary>
        /// An event that's triggered when the download operation is canceled
        /// </summary>
        private void UpdateDl_DownloadCanceled(object sender, EventArgs e)
        {
            UpdateDl.Close();
            if (DownloadCanceled != null)
                DownloadCanceled(DlVersion);
        }

        /// <summary>
        /// An event that's triggered when the download starts
        /// </summary>
        private void UpdateDl_DownloadBegin(object sender, EventArgs e)
        {
            if (DownloadBegin != null)
                DownloadBegin(DlVersion);
        }

        /// <summary>
        /// Cleans up all the crap that this class has going on.
        /// </summary>
        public void Dispose()
        {
            // Disposing the timer stops any further Elapsed events.
            if (UpdateTimer != null)
                UpdateTimer.Dispose();
            if (UpdateDl != null)
                UpdateDl.Close();
        }
        #endregion

        /// <summary>
        /// Version that is plugged into from XML feed
        /// </summary>
        private class FeedVersion : Version
        {
            //we import these from XML
            private string myTitle;
            private string myLocation;
            private string myDescription;
            private DateTime myPubDate;
            private UInt32 mySize;

            #region Public Properties
            public override string Title
            {
                get { return this.myTitle; }
            }

            public override string Location
            {
                get { return this.myLocation; }
            }

            public override string Description
            {
                get { return this.myDescription; }
            }

            public override DateTime PubDate
            {
                get { return this.myPubDate; }
            }

            public override UInt32 Size
            {
                get
                {
                    return this.mySize;
                }
            }
            #endregion

            /// <summary>
            /// Leaves title, location and description null, pubDate at the DateTime default and
            /// size 0.
            /// </summary>
            public FeedVersion(string version) :
                base(version)
            {
            }

            public FeedVersion(string version, string title, string location, string description, DateTime pubDate, UInt32 size) :
                base(version)
            {
                this.myTitle = title;
                this.myLocation = location;
                this.myDescription = description;
                this.myPubDate = pubDate;
                this.mySize = size;
            }

            /// <summary>
            /// Changes the location of a version.  Used to point to an update file after its been downloaded to a local disk somewhere.
            /// </summary>
            /// <param name="newLocation">New path to the update file</param>
            public void ChangeLoc(string newLocation)
            {
                this.myLocation = newLocation;
            }
        }
    }
}
