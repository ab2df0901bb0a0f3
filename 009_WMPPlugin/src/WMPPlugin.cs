/*
 * Maps AirClick button presses to Windows Media Player commands, which are sent through a
 * WinMessages wrapper bound to "WMPlayerApp". The constructor registers eleven buttons and a
 * volume-repeat timer. Notify either launches the player, when its window is not open, or passes
 * the button id to a private action. Rewind and fast-forward set flags that change what the next
 * Previous or Next press does, and buttons 8 to 11 start and stop the timer so volume steps repeat
 * while held. Most actions also show a message on the OSD.
 */
using System; 
using AirClick;
using System.Diagnostics;

namespace WMPPlugin
{
	/// <summary>
	/// This Plugin provides access to standard functions in Windows Media Player.
	/// </summary>
	public class WMPPlugin : Plugin
	{
		// Constant String members Name, Author, Version and Description for this plugin.
		// These are used when AirClick loads this plugin, and for displaying information
		// about this plugin to the user.
		private const string myAuthor      = "Example Devices";
		private const string myDescription = "Windows Media Player plugin for AirClick 2.0";
		private const string myName        = "Windows Media Player";
		private const string myVersion     = "1.0.0";
		/// <summary>
		/// Returned by Executable; OpenWMP launches "wmplayer" by name rather than reading this
		/// value.
		/// </summary>
		private const string myExecutable  = "wmplayer.exe";

        // Command id constants for sending various commands to WMP
        private const int PLAYPAUSE  = 18808,
                          REWIND     = 301020,
                          FFORWARD   = 18813,
                          PREVIOUS   = 18810,
                          NEXT       = 18811,
                          VOLUP      = 18815,
                          VOLDOWN    = 18816,
                          FULLSCREEN = 18780;

        /// <summary>
        /// rewound and fforwarded are set by Rewind and FastForward and cleared by the next
        /// Previous or Next press; VolUp picks the direction in which the timer repeats.
        /// </summary>
        private bool            rewound, 
                                fforwarded,
                                VolUp;
        private System.Timers.Timer VolumeTimer;
        /// <summary>
        /// Receives every player command, and its WindowOpen gates every press in Notify.
        /// </summary>
        private WinMessages     WMP;

		/// <summary>
		/// 	Constructor creates the buttons defined for the plugin
		/// </summary>
		public WMPPlugin()
		{
			// add the buttons for this plugin.
            AddButton(new Button(1, (byte)1, (byte)0, 0, true, "Play/Pause", true));
            AddButton(new Button(2, (byte)16, (byte)0, 500, false, "Rewind", true));
            AddButton(new Button(3, (byte)8, (byte)0, 500, false, "Fast Forward", true));

            AddButton(new Button(4, (byte)16, (byte)0, 0, true, "Previous", true));
            AddButton(new Button(5, (byte)8, (byte)0, 0, true, "Next", true));

            AddButton(new Button(6, (byte)2, (byte)0, 0, false, "Volume Up", true));
            AddButton(new Button(7, (byte)4, (byte)0, 0, false, "Volume Down", true));
            // Buttons 8 to 11 drive repeating volume changes: 8 and 9 set VolUp and enable
            // VolumeTimer, and 10 and 11 disable it.
            AddButton(new Button(8, (byte)2, (byte)0, 500, false, "Volume Up cont", false));
            AddButton(new Button(9, (byte)4, (byte)0, 500, false, "Volume Down cont", false));
            AddButton(new Button(10, (byte)2, (byte)0, 0, true, "Volume Up end", false));
            AddButton(new Button(11, (byte)4, (byte)0, 0, true, "Volume Down end", false));

            // Fires every 200 ms while enabled and keeps firing because AutoReset is true, so a
            // one-second hold gives about five VolumeUp or VolumeDown steps.
            VolumeTimer = new System.Timers.Timer(200);
            VolumeTimer.Enabled = false;
            VolumeTimer.AutoReset = true;
            VolumeTimer.SynchronizingObject = OSD.Synchronizer; // use main thread for processing timer.
            VolumeTimer.Elapsed += new System.Timers.ElapsedEventHandler(VolumeChanged);
			WMP = new WinMessages("WMPlayerApp", myName);
		}

		#region  PluginInterface  members

		/// <summary>
		/// 	The plugin's Author
		/// </summary>
		public override string Author
		{
			get {return myAuthor;}
		}

		/// <summary>
		/// This plugin's description
		/// </summary>
		public override string Description
		{
			get {return myDescription;}
		}

		/// <summary>
		/// This plugin's name (Windows Media Player)
		/// </summary>
		public override string Name
		{
			get {return myName;}
		}
		
        /// <summary>
		/// This plugin's version (1.0.0)
		/// </summary>
		public override string Version
		{
			get {return myVersion;}
		}

		/// <summary>
		/// The name of the executable used to launch this plugin
		/// </summary>
		public override string Executable
		{
			get {return myExecutable;}
		}

		/// <summary>
		/// 	This function is called when a button is pressed.
		/// 	You make the plugin perform its operations here
		/// </summary>
		/// <param name="buttonID">
		/// 	index of pressed button
		/// </param>
		public override void Notify(int buttonID) 
		{
            // When the player window is not open, a press only tries to launch the player and
            // shows its name if the window then appears; the pressed command itself is not carried
            // out.
            if (!WMP.WindowOpen)
            {
                if (OpenWMP())
                    OSD.Display(myName);
                return;
            }
            
            // Ids outside 1 to 11 match no case and do nothing.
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

		#endregion
        #region functions

        private void PlayPause()
        {
            WMP.SendAPPCOMMAND(APPCOMMAND.MEDIA_PLAY_PAUSE);
            OSD.Display("Windows Media Player\nPlay/Pause", OSD.DisplayGraphic.play);
        }

        private void Rewind()
        {
            WMP.SendAPPCOMMAND(APPCOMMAND.MEDIA_REWIND);
            // Arms Previous, so that the next Previous press repeats the rewind command instead of
            // skipping a track.
            rewound = true;
            OSD.Display("Windows Media Player\nRewind", OSD.DisplayGraphic.rewind);
            
        }

        private void FastForward()
        {
            WMP.SendAPPCOMMAND(APPCOMMAND.MEDIA_FAST_FORWARD);
            // Arms Next, so that the next Next press repeats the fast-forward command instead of
            // skipping a track.
            fforwarded = true;
            OSD.Display("Windows Media Player\nFast Forward", OSD.DisplayGraphic.ff);
            
        }

        private void Previous()
        {
            // After a Rewind, this press sends rewind again and clears the flag without an OSD
            // message; otherwise it skips to the previous track. For example, Rewind, Previous,
            // Previous sends rewind, rewind, then previous track.
            if (!rewound)
            {
                WMP.SendAPPCOMMAND(APPCOMMAND.MEDIA_PREVIOUSTRACK);
                OSD.Display("Windows Media Player\nPrevious Track", OSD.DisplayGraphic.prev);
            }
            else
            {
                WMP.SendAPPCOMMAND(APPCOMMAND.MEDIA_REWIND);
                rewound = false;
            }

        }

        private void Next()
        {
            // Mirrors Previous: a press that follows FastForward sends fast-forward again and
            // clears the flag instead of skipping to the next track.
            if (!fforwarded)
            {
                WMP.SendAPPCOMMAND(APPCOMMAND.MEDIA_NEXTTRACK);
                OSD.Display("Windows Media Player\nNext Track", OSD.DisplayGraphic.next);
            }
            else
            {
                WMP.SendAPPCOMMAND(APPCOMMAND.MEDIA_FAST_FORWARD);    
                fforwarded = false;
            }
        }

        private void VolumeUp()
        {
            // Uses SendCOMMAND with the VOLUP id rather than an APPCOMMAND; each timer tick in the
            // up direction also calls this method.
            WMP.SendCOMMAND(VOLUP);
            OSD.Display("Windows Media Player\nVolume Up", OSD.DisplayGraphic.volup);
        }

        private void VolumeDown()
        {
            WMP.SendCOMMAND(VOLDOWN);
            OSD.Display("Windows Media Player\nVolume Down", OSD.DisplayGraphic.voldown);
        }

        private void VolumeUpCont()
        {
            VolUp = true;
            // The first repeat happens on the next 200 ms tick, not immediately.
            VolumeTimer.Enabled = true;
        }

        private void VolumeDownCont()
        {
            VolUp = false;
            VolumeTimer.Enabled = true;
        }

        private void VolumeUpEnd()
        {
            // Both end buttons only stop the timer, whichever direction was running.
            VolumeTimer.Enabled = false;
        }

        private void VolumeDownEnd()
        {
            VolumeTimer.Enabled = false;
        }

        private void VolumeChanged(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Runs on the thread given by OSD.Synchronizer and calls the same methods as a single
            // press, so each tick sends one command and shows the OSD message.
            if (VolUp)
                VolumeUp();
            else
                VolumeDown();
        }

        /// <summary>
        /// Returns whether the player window exists after the launch attempt, not whether a process
        /// was started.
        /// </summary>
        private bool OpenWMP()
        {
            try
            {
                // Waits until the new process is idle for input before WindowOpen is checked
                // below.
                using (Process p = Process.Start("wmplayer")) p.WaitForInputIdle();
            }
            catch
            {
                // Reached when starting "wmplayer" by name throws; the path from FindExec is used
                // only when it is not null, and otherwise nothing is launched.
                string exec = FindExec();
                if (exec != null)
                    using (Process p = Process.Start(exec)) p.WaitForInputIdle();
            }
            return WMP.WindowOpen;
        }

        #endregion
    }
}
