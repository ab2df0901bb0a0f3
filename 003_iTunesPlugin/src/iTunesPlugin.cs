using System;
using System.Timers;
using AirClick;
using iTunesLib;

namespace iTunesPlugin
{
	/// <summary>
	/// Connects AirClick input to iTunes. 
	/// </summary>
	public class iTunesPlugin : Plugin
	{
		//Our essential properties for the plugin.
		#region Name, Version, Author and Description
		private const string myAuthor = "Griffin Technology";
		private const string myDescription = "iTunes plugin for AirClick 2.0";
		private const string myName = "iTunes";
		private const string myVersion = "1.0.0";
		#endregion
		#region Executable
		private const string myExecutable = "iTunes.exe";
		#endregion

		#region Vars
		private bool FastForwarded = false;
		private bool Rewound = false;
		private bool VolUp = false;
		private Timer VolumeTimer;
		private iTunesLib.IiTunes iTunes;
		private WinMessages iTunesWindow;
		#endregion

		#region Constructor
		/// <summary>
		/// Calls base AirClick "Plugin" class to intialize our plugin properties,
		/// then plugin buttons are added.
		/// </summary>
		public iTunesPlugin():base()
		{
			// Button IDs here must match the cases in Notify's switch. Buttons 4 and 5 share their
			// actions with 2 and 3, so Previous and Next use the Rewound and FastForwarded flags
			// to tell a skip from the end of a seek.
			this.AddButton(new Button(1,(byte)play,0,0,true,"Play/Pause",true));
			this.AddButton(new Button(2,(byte)back,0,500,false,"Rewind",true));
			this.AddButton(new Button(3,(byte)forward,0,500,false,"Fast Forward",true));
			this.AddButton(new Button(4,(byte)back,0,0,true,"Previous",true));
			this.AddButton(new Button(5,(byte)forward,0,0,true,"Next",true));
			this.AddButton(new Button(6,(byte)volup,0,0,false,"Volume Up",true));
			this.AddButton(new Button(7,(byte)voldown,0,0,false,"Volume Down",true));      
			this.AddButton(new Button(8,(byte)volup,0,500,false,"Volume Up cont",false));      
			this.AddButton(new Button(9,(byte)voldown,0,500,false,"Volume Down cont",false));      
			this.AddButton(new Button(10,(byte)volup,0,0,true,"Volume Up end",false));      
			this.AddButton(new Button(11,(byte)voldown,0,0,true,"Volume Down end",false));      

			// Each 100 ms tick changes the volume by 5, so holding a volume button moves it about
			// 50 points per second.
			VolumeTimer = new Timer(100);
			VolumeTimer.Enabled = false;
			VolumeTimer.AutoReset = true;
			// Raises Elapsed on the OSD's synchronizing object so the timer's volume changes and
			// displays run there rather than on a pool thread.
			VolumeTimer.SynchronizingObject = OSD.Synchronizer;
			VolumeTimer.Elapsed+=new ElapsedEventHandler(this.VolumeChanged);

			iTunesWindow = new WinMessages(myName);
		}
		#endregion

		#region Overrides
		/// <summary>
		/// Returns the name of the author
		/// </summary>
		public override string Author
		{
			get
			{
				return myAuthor;
			}
		}
		/// <summary>
		/// Returns the description of the plugin
		/// </summary>
		public override string Description
		{
			get
			{
				return myDescription;
			}
		}
		/// <summary>
		/// Returns the name of the plugin
		/// </summary>
		public override string Name
		{
			get
			{
				return myName;
			}
		}
		/// <summary>
		/// Returns the version of the plugin
		/// </summary>
		public override string Version
		{
			get
			{
				return myVersion;
			}
		}
		/// <summary>
		/// Returns the executable this plugin will only run with.  Plugins are only
		/// loaded when this executable is running on the system.
		/// </summary>
		public override string Executable
		{
			get
			{
				return myExecutable;
			}
		}
		/// <summary>
		/// This is how AirClick notifies this plugin of a button press.  The button's ID is passed
		/// and the matching iTunes action is carried out.
		/// </summary>
		public override void Notify(int buttonID)
		{
			// The window state is read before connecting, so it reflects the window as it was
			// before this press. If it was not open, it is minimized and closed once the action is
			// done.
			bool windowOpen = this.iTunesWindow.WindowOpen;

			if(iTunes == null)
			{
				// A failed connection leaves iTunes null and the press is ignored. The next press
				// tries again.
				try{iTunes = new iTunesAppClass();}
				catch{iTunes = null;}
			}
			
			if(iTunes != null)
			{
				switch(buttonID)
				{
					case 1: this.PlayPause();
						break;
					case 2: this.Rewind();
						break;
					case 3: this.FastForward();
						break;
					case 4: this.Previous();
						break;
					case 5: this.Next();
						break;
					case 6: this.VolumeUp();
						break;
					case 7: this.VolumeDown();
						break;
					case 8: this.VolumeUpCont();
						break;
					case 9: this.VolumeDownCont();
						break;
					case 10: this.VolumeUpEnd();
						break;
					case 11: this.VolumeDownEnd();
						break;
				}
				// Only reached after a connection, so an ignored press never touches the window.
				if(!windowOpen)
				{
					this.iTunesWindow.SendSYSCOMMAND(SYSCOMMAND.MINIMIZE);
					this.iTunesWindow.SendSYSCOMMAND(SYSCOMMAND.CLOSE);
				}
			}
		}
		#endregion

		/// <summary>
		/// Plays/Pauses the currently selected song.
		/// </summary>
		private void PlayPause()
		{	
			iTunes.PlayPause();
			
			if(iTunes.PlayerState == ITPlayerState.ITPlayerStatePlaying)
				OSD.Display("iTunes\n Play",OSD.DisplayGraphic.play);
			
			if(iTunes.PlayerState == ITPlayerState.ITPlayerStateStopped)
				OSD.Display("iTunes\nPaused",OSD.DisplayGraphic.pause);
			
			iTunesDisconnect();
		}
		/// <summary>
		/// Starts a rewind on the currently selected song.
		/// </summary>
		private void Rewind()
		{	
			iTunes.Rewind();
			// Makes the next Previous resume normal playback instead of skipping a track.
			Rewound = true;
			OSD.Display("iTunes\nRewind",OSD.DisplayGraphic.rewind);
			iTunesDisconnect();
		}
		/// <summary>
		/// Starts a fast forward on the currently selected song.
		/// </summary>
		private void FastForward()
		{
			iTunes.FastForward();
			// Makes the next Next resume normal playback instead of skipping a track.
			FastForwarded = true;
			OSD.Display("iTunes\nFast Forward",OSD.DisplayGraphic.ff);
			iTunesDisconnect();
		}
		/// <summary>
		/// If the rewind isn't active, the player will skip to the previous track.
		/// If the rewind is active, the player will toggle back to normal playback.
		/// </summary>
		private void Previous()
		{
			// A single press clears Rewound, so only one resume follows each rewind.
			if(!Rewound)
			{
				iTunes.PreviousTrack();
				OSD.Display("iTunes\nPrevious Track",OSD.DisplayGraphic.prev);
			}
			else
			{
				iTunes.Resume();
				Rewound = false;
			}
			iTunesDisconnect();
		}
		/// <summary>
		/// If the FF isn't active, the player will skip to the next track.
		/// If the FF is active, the player will toggle back to normal playback.
		/// </summary>
		private void Next()
		{
			if(!FastForwarded)
			{
				iTunes.NextTrack();
				OSD.Display("iTunes\nNext Track",OSD.DisplayGraphic.next);
			}
			else
			{
				iTunes.Resume();
				FastForwarded = false;
			}
			iTunesDisconnect();
		}
		/// <summary>
		/// Increases the volume by 5 percent.
		/// </summary>
		private void VolumeUp()
		{
			
			// Single steps keep the connection open so timer ticks can reuse it. The OSD gets the
			// volume as a fraction, e.g. 45 becomes 0.45f.
			iTunes.SoundVolume += 5;
			OSD.Display("iTunes\nVolume Up",OSD.DisplayGraphic.volup,((float)iTunes.SoundVolume/100f));
			
		}
		/// <summary>
		/// Lowers the volume by 5 percent.
		/// </summary>
		private void VolumeDown()
		{
			
			iTunes.SoundVolume -= 5;
			OSD.Display("iTunes\nVolume Down",OSD.DisplayGraphic.voldown,((float)iTunes.SoundVolume/100f));
			
		}
		/// <summary>
		/// Continually increases the volume while the timer is enabled.
		/// </summary>
		private void VolumeUpCont()
		{
			// VolUp picks the direction for every tick until an end button stops the timer.
			VolUp = true;
			VolumeTimer.Enabled = true;
		}
		/// <summary>
		/// Continually decreases the volume while the timer is enabled.
		/// </summary>
		private void VolumeDownCont()
		{
			VolUp = false;
			VolumeTimer.Enabled = true;
		}
		/// <summary>
		/// Disables the timer, signaling an end to volume incrementing/decrementing.
		/// </summary>
		private void VolumeUpEnd()
		{
			// Stopping the timer before releasing COM keeps a later tick from using the connection
			// after it is released.
			VolumeTimer.Enabled = false;
			iTunesDisconnect();
		}
		/// <summary>
		/// Disables the timer, signaling an end to volume decrementing/incrementing.
		/// </summary>
		private void VolumeDownEnd()
		{
			VolumeTimer.Enabled = false;
			iTunesDisconnect();
		}
		/// <summary>
		/// Modifies the current volume up or down, depending on the value of VolUp.
		/// </summary>
		private void VolumeChanged(object sender,System.Timers.ElapsedEventArgs e)
		{
			// Runs per timer tick and relies on the iTunes field that the continuous volume
			// buttons leave connected.
			if(VolUp)
				VolumeUp();
			else
				VolumeDown();
		}
		/// <summary>
		/// Releases the COM resources associated with iTunes for all general circumstances.
		/// </summary>
		private void iTunesDisconnect()
		{
			// Each action releases its connection, so every Notify starts from a fresh connection.
			System.Runtime.InteropServices.Marshal.ReleaseComObject(iTunes);
			iTunes = null;
		}
		/// <summary>
		/// Releases the COM resources associated with iTunes, given the reason COM was disabled.
		/// </summary>
		private void iTunesDisconnect(ITCOMDisabledReason reason)
		{
			System.Runtime.InteropServices.Marshal.ReleaseComObject(iTunes);
			iTunes = null;
		}
	}
}
