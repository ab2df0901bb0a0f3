/*
 * Maps AirClick remote buttons to media and volume commands sent to the PowerDVD window titled
 * "CyberLink PowerDVD". The host calls Notify with a button ID, which dispatches to one handler
 * per ID. Flags hold state between presses: a long press on the play key or a held seek changes
 * what the next Play/Pause, Previous or Next press does. Held volume buttons start a 200 ms
 * repeating timer that a later release notification stops. If the window is not open, any press
 * launches PowerDVD instead of sending a command.
 */
using System;
using System.Timers;
using System.Diagnostics;

namespace PowerDVDPlugin
{
	public class PowerDVDPlugin : AirClick.Plugin
	{
		#region Strings

		private const string myAuthor = "Example Devices";
		private const string myDescription = "PowerDVD plugin for AirClick 2.0";
		private const string myName = "PowerDVD";
		private const string myVersion = "1.0.0";
		private const string myExectuable = "PowerDVD.exe";

		#endregion

		bool rewound;
		bool fforwarded;
		bool VolUp;
		bool played;

		Timer VolumeTimer;

		AirClick.WinMessages PowerDVD;

		#region Constructor
		public PowerDVDPlugin()
		{
			// Use only this function to addup to the normal AirClick buttons.
			// 1 - Button ID
			// 2 - Key
			// 3 - Modifier
			// 4 - Hold (in milliseconds)
			// 5 - OnUp (normally false)
			// 6 - Name
			// 7 - Global (default is true)
			AddButton(new AirClick.Button(1, (byte)1, 0, 0, true, "Play/Pause", true));
			// Buttons 2 and 4 share key 16, and 3 and 5 share key 8; the hold and OnUp values
			// decide which ID the host reports.
			AddButton(new AirClick.Button(2, (byte)16, 0, 500, false, "Rewind", true));
			AddButton(new AirClick.Button(3, (byte)8, 0, 500, false, "Fast Forward", true));
			AddButton(new AirClick.Button(4, (byte)16, 0, 0, true, "Previous", true));
			AddButton(new AirClick.Button(5, (byte)8, 0, 0, true, "Next", true));
			AddButton(new AirClick.Button(6, (byte)2, 0, 0, false, "Volume Up", true));
			AddButton(new AirClick.Button(7, (byte)4, 0, 0, false, "Volume Down", true));
			// Buttons 8 to 11 are registered as non-global, unlike the single-step volume buttons
			// 6 and 7.
			AddButton(new AirClick.Button(8, (byte)2, 0, 500, false, "Volume Up cont", false));
			AddButton(new AirClick.Button(9, (byte)4, 0, 500, false, "Volume Down cont", false));
			AddButton(new AirClick.Button(10, (byte)2, 0, 0, true, "Volume Up end", false));
			AddButton(new AirClick.Button(11, (byte)4, 0, 0, true, "Volume Down end", false));
			AddButton(new AirClick.Button(12, (byte)1, 0, 2000, false, "Start DVD", true));

			// Repeats a volume step every 200 ms while enabled. Routing through the OSD
			// synchronizer runs VolumeChanged on that object's thread rather than a pool thread.
			VolumeTimer = new Timer(200);
			VolumeTimer.Enabled = false;
			VolumeTimer.AutoReset = true;
			VolumeTimer.SynchronizingObject = AirClick.OSD.Synchronizer;
			VolumeTimer.Elapsed += new ElapsedEventHandler(VolumeChanged);

			// PowerDVD targets the window by title and is checked on every Notify.
			PowerDVD = new AirClick.WinMessages(null, "CyberLink PowerDVD");
		}
		#endregion

		#region Properties
		public override string Author
		{
			get
			{
				return myAuthor;
			}

		}

		public override string Description
		{
			get
			{
				return myDescription;
			}

		}

		public override string Name
		{
			get
			{
				return myName;
			}

		}

		public override string Version
		{
			get
			{
				return myVersion;
			}

		}

		public override string Executable
		{
			get
			{
				return myExectuable;
			}
		}
		#endregion

		#region Functions

		public override void Notify(int buttonID)
		{
			// switch to the corresponding ID
			if (!PowerDVD.WindowOpen)
			{
				// When the window is closed, the press only launches the player, and the name
				// appears on screen if a window is found. The button's own command is dropped.
				if (OpenPowerDVD())
					AirClick.OSD.Display(myName);
				return;
			}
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
				case 12:
					Play();
					break;
			}
		}

		#region Buttons

		private void PlayPause()
		{
			// After Play sets played, the next Play/Pause press sends nothing and only clears the
			// flag. The pause after that is sent normally.
			if (!played)
				PowerDVD.SendAPPCOMMAND(AirClick.APPCOMMAND.MEDIA_PAUSE);
			else
				played = false;
		}
		private void Play()
		{
			PowerDVD.SendAPPCOMMAND(AirClick.APPCOMMAND.MEDIA_PLAY);
			played = true;
		}

		private void Rewind()
		{
			// Sends seven rewind commands in a row. Rewound then makes the next Previous press
			// resume playback instead of skipping a track.
			PowerDVD.SendAPPCOMMAND(AirClick.APPCOMMAND.MEDIA_REWIND);
			PowerDVD.SendAPPCOMMAND(AirClick.APPCOMMAND.MEDIA_REWIND);
			PowerDVD.SendAPPCOMMAND(AirClick.APPCOMMAND.MEDIA_REWIND);
			PowerDVD.SendAPPCOMMAND(AirClick.APPCOMMAND.MEDIA_REWIND);
			PowerDVD.SendAPPCOMMAND(AirClick.APPCOMMAND.MEDIA_REWIND);
			PowerDVD.SendAPPCOMMAND(AirClick.APPCOMMAND.MEDIA_REWIND);
			PowerDVD.SendAPPCOMMAND(AirClick.APPCOMMAND.MEDIA_REWIND);
			rewound = true;
		}

		private void FastForward()
		{
			// Sends six fast-forward commands. Fforwarded turns the next Next press into a resume.
			PowerDVD.SendAPPCOMMAND(AirClick.APPCOMMAND.MEDIA_FAST_FORWARD);
			PowerDVD.SendAPPCOMMAND(AirClick.APPCOMMAND.MEDIA_FAST_FORWARD);
			PowerDVD.SendAPPCOMMAND(AirClick.APPCOMMAND.MEDIA_FAST_FORWARD);
			PowerDVD.SendAPPCOMMAND(AirClick.APPCOMMAND.MEDIA_FAST_FORWARD);
			PowerDVD.SendAPPCOMMAND(AirClick.APPCOMMAND.MEDIA_FAST_FORWARD);
			PowerDVD.SendAPPCOMMAND(AirClick.APPCOMMAND.MEDIA_FAST_FORWARD);
			fforwarded = true;
		}

		private void Previous()
		{
			// Resuming with MEDIA_PLAY clears rewound, so only the first Previous after a rewind
			// is changed.
			if (!rewound)
				PowerDVD.SendAPPCOMMAND(AirClick.APPCOMMAND.MEDIA_PREVIOUSTRACK);
			else
			{
				PowerDVD.SendAPPCOMMAND(AirClick.APPCOMMAND.MEDIA_PLAY);
				rewound = false;
			}
		}

		private void Next()
		{
			if (!fforwarded)
				PowerDVD.SendAPPCOMMAND(AirClick.APPCOMMAND.MEDIA_NEXTTRACK);
			else
			{
				PowerDVD.SendAPPCOMMAND(AirClick.APPCOMMAND.MEDIA_PLAY);
				fforwarded = false;
			}
		}

		private void VolumeUp()
		{
			PowerDVD.SendAPPCOMMAND(AirClick.APPCOMMAND.VOLUME_UP);
		}

		private void VolumeDown()
		{
			PowerDVD.SendAPPCOMMAND(AirClick.APPCOMMAND.VOLUME_DOWN);
		}

		private void VolumeUpCont()
		{
			// VolUp is read on each tick, so direction follows whichever hold started last. The
			// timer keeps running until button 10 or 11 arrives.
			VolUp = true;
			VolumeTimer.Enabled = true;
		}
		private void VolumeDownCont()
		{
			VolUp = false;
			VolumeTimer.Enabled = true;
		}
		private void VolumeUpEnd()
		{
			// Both end handlers disable the same timer, so either one stops repeating in both
			// directions.
			VolumeTimer.Enabled = false;
		}
		private void VolumeDownEnd()
		{
			VolumeTimer.Enabled = false;
		}
		private void VolumeChanged(object sender, System.Timers.ElapsedEventArgs e)
		{
			// Each 200 ms tick sends one step, so a 1 s hold gives about five steps.
			if (VolUp)
				VolumeUp();
			else
				VolumeDown();
		}

		#endregion

		#region Help

		/// <summary>
		/// Opens Powerdvd
		/// </summary>
		/// <returns>True if opened or already opened. False if not found or unable to open</returns>
		private bool OpenPowerDVD()
		{
			// Builds the candidate path from the ProgramFiles environment variable and passes it
			// to FindExec. Null means no process is started.
			string path = FindExec(Environment.GetEnvironmentVariable("ProgramFiles") + "\\CyberLink\\PowerDVD\\PowerDVD.exe");
			if (path != null)
			{
				using (Process p = Process.Start(path))
				{
					// wait for the Windows to open
					p.WaitForInputIdle();
				}
			}

			// Success is judged by the window check, not by whether a process was started. An
			// already open window therefore also counts as true.
			return PowerDVD.WindowOpen;
		}
		#endregion

		#endregion
	}
}
