/*
 * Drives a running Winamp from AirClick gestures by sending window messages through one
 * WinMessages instance and showing each action on the OSD. Notify maps each button ID registered
 * in the constructor to a private handler, and before that it starts Winamp if its window is not
 * open. Single presses send one command. Held rewind, fast-forward and volume run on repeating
 * timers: one call starts a timer, each Elapsed tick sends the command again, and a later call
 * stops it. The flags rewound, fforwarded and VolUp carry state between the call that starts a
 * repeat and the tick or call that follows.
 */
using System;
using AirClick;
using System.Timers;
using System.Diagnostics;

namespace WinampPlugin
{
    public class WinampPlugin : Plugin
    {
        #region Constants
        private const string myAuthor = "Contoso Devices";
        private const string myDescription = "Winamp plugin for AirClick 2.0";
        private const string myName = "Winamp";
        private const string myVersion = "1.0.0";

        private const string myExectuable = "Winamp.exe";

        #region Messages to Winamp
        private const int ISPLAYING = 0x0068;

        private const int SETVOLUME = 0x007A;

        private const int VOLUMEUP = 0x9C7A;
        private const int VOLUMEDOWN = 0x9C7B;
        private const int FFWD5S = 0x9C7C;
        private const int REW5S = 0x9C7D;

        private const int PREVBUTTON = 0x9C6C;
        private const int PLAYBUTTON = 0x9C6D;
        private const int PAUSEBUTTON = 0x9C6E;
        private const int STOPBUTTON = 0x9C6F;
        private const int NEXTBUTTON = 0x9C70;
        #endregion

        #region Messages from Winamp
        private const int CURRTRACK = 125;
        private const int TRACKLENPOS = 105;
        #endregion
        #endregion

        #region Local variables
        /// <summary>
        /// Set by Rewind() while RewTimer repeats; Previous() checks it so that the next Previous
        /// call only stops the rewind and does not skip a track.
        /// </summary>
        private bool rewound;
        /// <summary>
        /// Works the same way for FFTimer and Next(): while it is true, the next Next call stops
        /// fast-forwarding instead of skipping to the next track.
        /// </summary>
        private bool fforwarded;
        /// <summary>
        /// Direction for VolumeChanged ticks; set by VolumeUpCont (true) or VolumeDownCont (false)
        /// just before VolumeTimer is enabled.
        /// </summary>
        private bool VolUp;

        private Timer VolumeTimer;
        private Timer RewTimer;
        private Timer FFTimer;

        private WinMessages Winamp;
        #endregion

        #region Constructors
        /// <summary>
        /// The first argument of each Button is the ID that Notify switches on, so a new button
        /// needs a matching case there.
        /// </summary>
        public WinampPlugin()
        {
            AddButton(new Button(1, 1, 0, 0, true, "Play/Pause", true));
            AddButton(new Button(2, 16, 0, 500, false, "Rewind", true));
            AddButton(new Button(3, 8, 0, 500, false, "Fast Forward", true));
            AddButton(new Button(4, 16, 0, 0, true, "Previous", true));
            AddButton(new Button(5, 8, 0, 0, true, "Next", true));
            AddButton(new Button(6, 2, 0, 0, false, "Volume Up", true));
            AddButton(new Button(7, 4, 0, 0, false, "Volume Down", true));
            AddButton(new Button(8, 2, 0, 500, false, "Volume Up cont", false));
            AddButton(new Button(9, 4, 0, 500, false, "Volume Down cont", false));
            AddButton(new Button(10, 2, 0, 0, true, "Volume Up end", false));
            AddButton(new Button(11, 4, 0, 0, true, "Volume Down end", false));

            // This timer is used for incrementing or decrementing the volume
            // while the gesture is held
            VolumeTimer = new Timer(100);
            VolumeTimer.Enabled = false;
            VolumeTimer.AutoReset = true;
            // With SynchronizingObject set, Elapsed is raised through OSD.Synchronizer instead of
            // on a thread-pool thread, so the handlers and the OSD calls run in that object's
            // context; the other two timers do the same.
            VolumeTimer.SynchronizingObject = OSD.Synchronizer;
            VolumeTimer.Elapsed += new ElapsedEventHandler(VolumeChanged);

            // These timers are used for skipping backwards or forwards
            // while the gesture is held
            RewTimer = new Timer(500);
            RewTimer.Enabled = false;
            RewTimer.AutoReset = true;
            RewTimer.SynchronizingObject = OSD.Synchronizer;
            RewTimer.Elapsed += new ElapsedEventHandler(Rewind);

            FFTimer = new Timer(500);
            FFTimer.Enabled = false;
            FFTimer.AutoReset = true;
            FFTimer.SynchronizingObject = OSD.Synchronizer;
            FFTimer.Elapsed += new ElapsedEventHandler(FastForward);
            
            // Every command in this class goes through this single instance, and its WindowOpen
            // decides whether Notify acts at all.
            Winamp = new WinMessages("Winamp v1.x", null);
        }
        #endregion

        #region Plugin Methods
        public override string Author
        {
            get { return myAuthor; }
        }

        public override string Description
        {
            get { return myDescription; }
        }

        public override string Name
        {
            get { return myName; }
        }

        public override string Version
        {
            get { return myVersion; }
        }

        public override string Executable
        {
            get { return myExectuable; }
        }

        /// <summary>
        /// WindowOpen is checked again after the launch attempt, so a command is sent only if a
        /// window exists by then; if the launch fails the press is dropped, and unknown IDs are
        /// ignored.
        /// </summary>
        public override void Notify(int buttonID)
        {
            // Check if the winamp app window is open, else open it
            if (!Winamp.WindowOpen)
            {
                if (OpenWinamp())
                    OSD.Display(myName);
            }

            if (Winamp.WindowOpen)
            {
                switch (buttonID)
                {
                    case 1: // Play/Pause
                        PlayPause();
                        break;
                    case 2: // Rewind
                        Rewind();
                        break;
                    case 3: // Fast Forward
                        FastForward();
                        break;
                    case 4: // Previous
                        Previous();
                        break;
                    case 5: // Next
                        Next();
                        break;
                    case 6: // Volume Up
                        VolumeUp();
                        break;
                    case 7: // Volume Down
                        VolumeDown();
                        break;
                    case 8: // Volume Up cont
                        VolumeUpCont();
                        break;
                    case 9: // Volume Down cont
                        VolumeDownCont();
                        break;
                    case 10: // Volume Up end
                        VolumeUpEnd();
                        break;
                    case 11: // Volume Down end
                        VolumeDownEnd();
                        break;
                    default:
                        break;
                }
            }
        }

        private void PlayPause()
        {
            // Check whether Winamp is currently playing
            if (Winamp.SendUSER(0, ISPLAYING) != 1)
            {
                Winamp.SendCOMMAND(PLAYBUTTON);
                OSD.Display("Winamp\nPlay", OSD.DisplayGraphic.play);
            }
            else
            {
                Winamp.SendCOMMAND(PAUSEBUTTON);
                OSD.Display("Winamp\nPause", OSD.DisplayGraphic.pause);
            }

        }

        /// <summary>
        /// Only starts the repeat; the first REW5S goes out when RewTimer first fires 500 ms later,
        /// and then one goes out every 500 ms until Previous() stops it.
        /// </summary>
        private void Rewind()
        {
            rewound = true;
            RewTimer.Enabled = true;
        }

        private void Rewind(object sender, ElapsedEventArgs e)
        {
            Winamp.SendCOMMAND(REW5S);
            OSD.Display("Winamp\nRewind", OSD.DisplayGraphic.rewind);
        }

        /// <summary>
        /// Same as Rewind() but with FFTimer and FFWD5S; Next() ends it.
        /// </summary>
        private void FastForward()
        {
            fforwarded = true;
            FFTimer.Enabled = true;
        }

        private void FastForward(object sender, ElapsedEventArgs e)
        {
            Winamp.SendCOMMAND(FFWD5S);
            OSD.Display("Winamp\nFast Forward", OSD.DisplayGraphic.ff);
        }

        /// <summary>
        /// Example: Rewind sets rewound, then ticks send REW5S; the following Previous disables
        /// RewTimer and clears the flag, and only a later Previous sends PREVBUTTON.
        /// </summary>
        private void Previous()
        {
            if (!rewound)
            {
                Winamp.SendCOMMAND(PREVBUTTON);
                OSD.Display("Winamp\nPrevious Track", OSD.DisplayGraphic.prev);
            }
            else
            {
                RewTimer.Enabled = false;
                rewound = false;
            }
        }

        private void Next()
        {
            
            if (!fforwarded)
            {
                Winamp.SendCOMMAND(NEXTBUTTON);
                OSD.Display("Winamp\nNext Track", OSD.DisplayGraphic.next);
            }
            else
            {
                FFTimer.Enabled = false;
                fforwarded = false;
            }
        }

        private void VolumeUp()
        {
             Winamp.SendCOMMAND(VOLUMEUP);
             OSD.Display("Winamp\nVolume Up", OSD.DisplayGraphic.volup);
        }

        private void VolumeDown()
        {
            Winamp.SendCOMMAND(VOLUMEDOWN);
            OSD.Display("Winamp\nVolume Down", OSD.DisplayGraphic.voldown);
        }

        /// <summary>
        /// VolumeTimer fires every 100 ms, so holding this for one second sends about ten VOLUMEUP
        /// commands through VolumeChanged until VolumeUpEnd runs.
        /// </summary>
        private void VolumeUpCont()
        {
            VolUp = true;
            VolumeTimer.Enabled = true;
        }

        private void VolumeDownCont()
        {
            VolUp = false;
            VolumeTimer.Enabled = true;
        }

        /// <summary>
        /// Only stops the timer; VolUp keeps its value, and the next *Cont call sets it again.
        /// </summary>
        private void VolumeUpEnd()
        {
            VolumeTimer.Enabled = false;
        }

        private void VolumeDownEnd()
        {
            VolumeTimer.Enabled = false;
        }

        private void VolumeChanged(object sender, ElapsedEventArgs e)
        {
            if (VolUp)
                VolumeUp();
            else
                VolumeDown();
        }

        /// <summary>
        /// The path is built from the ProgramFiles environment variable, and FindExec decides which
        /// executable to use; when it gives null, no process is started and the result is simply
        /// whether the window is already open.
        /// </summary>
        private bool OpenWinamp()
        {
            string exe = FindExec(Environment.GetEnvironmentVariable("ProgramFiles") + "\\Winamp\\Winamp.exe");

            // Only need to wait for new window openings
            if (exe != null)
                using (Process p = Process.Start(exe)) p.WaitForInputIdle();

            return Winamp.WindowOpen;
        }

        #endregion
    }
}
