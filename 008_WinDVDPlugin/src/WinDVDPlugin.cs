/*
 * Maps remote button presses to media commands for a desktop DVD player, launching the player
 * first if its window is absent. The constructor registers eleven buttons and a repeating volume
 * timer, and the host calls Notify with a button ID. Notify dispatches each ID to a private
 * handler that sends a command through the single WinDVD messenger. Two flags carry state between
 * presses: after Rewind or FastForward, the next Previous or Next press resumes play instead of
 * skipping. Held volume works as a cycle in which the cont button starts the timer with a
 * direction, each tick steps the volume, and the end button stops it.
 */
using System;
using System.Diagnostics;
using System.Timers;

namespace WinDVDPlugin
{
    public class WinDVDPlugin : AirClick.Plugin
    {
        // Plugin descriptors
        private const string myAuthor = "Northgate Devices";
        private const string myDescription = "WinDVD plugin for AirClick 2.0";
        private const string myName = "WinDVD";
        private const string myVersion = "1.0.0";
        private const string myExecutable = "WinDVD.exe";

        // using these values to keep track of when to use next and previous for fast foward/rewind
        private bool rewound = false;
        private bool fforwarded = false;
        /// <summary>
        /// Direction for timer ticks, written by the cont handlers before the timer is enabled and
        /// read in VolumeChanged.
        /// </summary>
        private bool VolUp;
        private System.Timers.Timer VolumeTimer;

        // this object takes care of communication with WinDVD
        private AirClick.WinMessages WinDVD;

        public WinDVDPlugin()
        {
            // setting up the buttons
            base.AddButton(new AirClick.Button(1, 0x01, 0x0000, 0, true, "Play/Pause", true));
            // Rewind and Previous are registered with the same code value, as are Fast Forward and
            // Next, and their handlers coordinate through the rewound and fforwarded flags.
            base.AddButton(new AirClick.Button(2, 0x10, 0x0000, 500, false, "Rewind", true));
            base.AddButton(new AirClick.Button(3, 0x08, 0x0000, 500, false, "Fast Forward", true));
            base.AddButton(new AirClick.Button(4, 0x10, 0x0000, 0, true, "Previous", true));
            base.AddButton(new AirClick.Button(5, 0x08, 0x0000, 0, true, "Next", true));

            // Volume buttons
            base.AddButton(new AirClick.Button(6, 0x02, 0x0000, 0, false, "Volume Up", true));
            base.AddButton(new AirClick.Button(7, 0x04, 0x0000, 0, false, "Volume Down", true));
            // The cont and end entries drive the held-volume cycle: cont starts VolumeTimer, end
            // stops it.
            base.AddButton(new AirClick.Button(8, 0x02, 0x0000, 500, false, "Volume Up cont", false));
            base.AddButton(new AirClick.Button(9, 0x04, 0x0000, 500, false, "Volume Down cont", false));
            base.AddButton(new AirClick.Button(10, 0x02, 0x0000, 0, true, "Volume Up end", false));
            base.AddButton(new AirClick.Button(11, 0x04, 0x0000, 0, true, "Volume Down end", false));
            // At 200 ms with AutoReset, a one-second hold yields about five volume steps;
            // SynchronizingObject makes Elapsed run through that synchronizer rather than on a
            // pool thread.
            this.VolumeTimer = new System.Timers.Timer(200);
            this.VolumeTimer.Enabled = false;
            this.VolumeTimer.AutoReset = true;
            this.VolumeTimer.SynchronizingObject = AirClick.OSD.Synchronizer;
            this.VolumeTimer.Elapsed += new ElapsedEventHandler(VolumeChanged);

            // setting up the WinDVD object
            WinDVD = new AirClick.WinMessages("WinDVDClass", null);
        }

        // properties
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
            get { return myExecutable; }
        }

        // overriden functions
        public override void Notify(int buttonID)
        {
            // While the window is missing, any button press only tries to launch the player and is
            // then consumed; the name is displayed only if the window exists afterwards.
            if (!WinDVD.WindowOpen)
            {
                if (OpenWinDVD())
                    AirClick.OSD.Display(myName);
                return;
            }

            // IDs outside 1 to 11 match no case and do nothing.
            switch (buttonID)
            {
                case 1:
                    PlayPause();
                    break;
                case 2:
                    Rewind();
                    break;
                case 3:
                    FastForward();
                    break;
                case 4:
                    Previous();
                    break;
                case 5:
                    Next();
                    break;
                case 6:
                    VolumeUp();
                    break;
                case 7:
                    VolumeDown();
                    break;
                case 8:
                    VolumeUpCont();
                    break;
                case 9:
                    VolumeDownCont();
                    break;
                case 10:
                    VolumeUpEnd();
                    break;
                case 11:
                    VolumeDownEnd();
                    break;
            }
        }
        
        //
        // Private methods
        //
        private void PlayPause()
        {
            WinDVD.SendAPPCOMMAND(AirClick.APPCOMMAND.MEDIA_PLAY_PAUSE);
        }
        
        private void Rewind()
        {
            WinDVD.SendAPPCOMMAND(AirClick.APPCOMMAND.MEDIA_REWIND);
            WinDVD.SendAPPCOMMAND(AirClick.APPCOMMAND.MEDIA_REWIND);
            rewound = true;
        }
        
        private void FastForward()
        {
            WinDVD.SendAPPCOMMAND(AirClick.APPCOMMAND.MEDIA_FAST_FORWARD);
            WinDVD.SendAPPCOMMAND(AirClick.APPCOMMAND.MEDIA_FAST_FORWARD);
            fforwarded = true;
        }
        
        private void Previous()
        {
            // After a rewind, this press resumes playback with play/pause and clears the flag, so
            // the press after it goes back to skipping tracks.
            if (!rewound)
                WinDVD.SendAPPCOMMAND(AirClick.APPCOMMAND.MEDIA_PREVIOUSTRACK);
            else
            {
                WinDVD.SendAPPCOMMAND(AirClick.APPCOMMAND.MEDIA_PLAY_PAUSE);
                rewound = false;
            }
        }
        
        private void Next()
        {
            // Same pattern as Previous, keyed on fforwarded.
            if (!fforwarded)
                WinDVD.SendAPPCOMMAND(AirClick.APPCOMMAND.MEDIA_NEXTTRACK);
            else
            {
                WinDVD.SendAPPCOMMAND(AirClick.APPCOMMAND.MEDIA_PLAY_PAUSE);
                fforwarded = false;
            }
        }
        
        private void VolumeUp()
        {
            WinDVD.SendAPPCOMMAND(AirClick.APPCOMMAND.VOLUME_UP);
        }
        
        private void VolumeDown()
        {
            WinDVD.SendAPPCOMMAND(AirClick.APPCOMMAND.VOLUME_DOWN);
        }
        
        private void VolumeUpCont()
        {
            // VolUp is set before enabling, so the first tick, 200 ms later, already steps in the
            // right direction.
            this.VolUp = true;
            this.VolumeTimer.Enabled = true;
        }
        
        private void VolumeDownCont()
        {
            this.VolUp = false;
            this.VolumeTimer.Enabled = true;
        }
        
        private void VolumeUpEnd()
        {
            // Either end button stops the timer whatever the direction; no extra step is sent on
            // release.
            this.VolumeTimer.Enabled = false;
        }
        
        private void VolumeDownEnd()
        {
            this.VolumeTimer.Enabled = false;
        }
        
        private void VolumeChanged(object sender, ElapsedEventArgs e)
        {
            // Each tick sends one step through the same methods the single-press buttons 6 and 7
            // use.
            if (VolUp)
                VolumeUp();
            else
                VolumeDown();
        }
        
        // Open WinDVD if it's not already open
        private bool OpenWinDVD()
        {
            string wd_path = FindExec(Environment.GetEnvironmentVariable("ProgramFiles") + @"\InterVideo\WinDVD\WinDVD.exe");
            // A null result from FindExec skips the launch, and the method then reports only
            // whether the window already exists.
            if (wd_path != null)
            {
                using (Process p = Process.Start(wd_path))
                {
                    // Waiting until the new process is idle for input gives its window a chance to
                    // appear before WindowOpen is read; disposing p releases the handle, not the
                    // running player.
                    p.WaitForInputIdle();
                }
            }
            return WinDVD.WindowOpen;
        }
    }
}
