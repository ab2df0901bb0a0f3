/*
 * Maps the button IDs registered in the constructor to PowerPoint slide-show commands and to
 * system volume steps. Notify sends each ID to one action. Slide actions connect to PowerPoint
 * through COM, call the active presentation's slide show view, then release the connection, so no
 * PowerPoint object is held between calls. Volume actions send app commands through a WinMessages
 * instance and show an on-screen message. The continuous variants start a repeating timer that
 * keeps stepping until an end button arrives.
 */
using System;
using Microsoft.Win32;
using System.Timers;
using AirClick;

namespace PowerPointPlugin
{
    public class PowerPointPlugin : AirClick.Plugin
    {
        private const string myAuthor = "Northwind Devices";
        private const string myDescription = "PowerPoint 2002 & 2003 plugin for AirClick 2.0";
        private const string myName = "PowerPoint";
        private const string myVersion = "1.0.0";
        private const string myExecutable = "POWERPNT.EXE";

        /// <summary>
        /// Sends the volume app commands; it is created once and kept for the plugin's lifetime.
        /// </summary>
        WinMessages PPointMes;
        /// <summary>
        /// COM application object; non-null only between PPointConnect and PPointDisconnect within
        /// one action.
        /// </summary>
        PowerPoint.Application PPoint;
        /// <summary>
        /// jumpFirst and jumpLast are set by a successful First or Last jump and consumed by the
        /// next PrevSlide or NextSlide; VolUp picks the direction for timer ticks.
        /// </summary>
        bool jumpLast, jumpFirst, VolUp;
        Timer VolumeTimer;

        public PowerPointPlugin()
        {
            // Each button's first argument is the ID Notify switches on. First and Last Slide
            // reuse the second argument of Previous and Next Slide, and the cont and end volume
            // buttons reuse that of Volume Up and Down.
            AddButton(new Button(1, (byte)1, (byte)0, 0, true,
                "Start Slideshow", true));
            AddButton(new Button(2, (byte)16, (byte)0, 0, true,
                "Previous Slide", true));
            AddButton(new Button(3, (byte)8, (byte)0, 0, true,
                "Next Slide", true));
            AddButton(new Button(4, (byte)16, (byte)0, 1000, false,
                "First Slide", true));
            AddButton(new Button(5, (byte)8, (byte)0, 1000, false,
                "Last Slide", true));
            AddButton(new Button(6, (byte)2, (byte)0, 0, false,
                "Volume Up", true));
            AddButton(new Button(7, (byte)4, (byte)0, 0, false,
                "Volume Down", true));
            AddButton(new Button(8, (byte)2, (byte)0, 500, false,
                "Volume Up cont", false));
            AddButton(new Button(9, (byte)4, (byte)0, 500, false,
                "Volume Down cont", false));
            AddButton(new Button(10, (byte)2, (byte)0, 0, true,
                "Volume Up end", false));
            AddButton(new Button(11, (byte)4, (byte)0, 0, true,
                "Volume Down end", false));

            // Ticks every 100 ms while enabled. AutoReset keeps it repeating, and
            // SynchronizingObject routes Elapsed through OSD.Synchronizer instead of a thread-pool
            // thread.
            VolumeTimer = new Timer(100);
            VolumeTimer.Enabled = false;
            VolumeTimer.AutoReset = true;
            VolumeTimer.SynchronizingObject = OSD.Synchronizer;
            VolumeTimer.Elapsed += new ElapsedEventHandler(VolumeChanged);

            PPointMes = new WinMessages(null, null);
        }

        public override string Author
        { get { return myAuthor; } }

        public override string Description
        { get { return myDescription; } }

        public override string Name
        { get { return myName; } }

        public override string Version
        { get { return myVersion; } }

        public override string Executable
        { get { return myExecutable; } }

        public override void Notify(int buttonID)
        {
            // IDs outside 1 to 11 match no case and do nothing.
            switch (buttonID)
            {
                case 1:
                    StartShow();
                    break;
                case 2:
                    PrevSlide();
                    break;
                case 3:
                    NextSlide();
                    break;
                case 4:
                    FirstSlide();
                    break;
                case 5:
                    LastSlide();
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


        private void StartShow()
        {
            if (PPointConnect())
            {
                // ActivePresentation throws when no presentation is open, and that case is
                // reported on screen.
                try
                {
                    ((PowerPoint._Presentation)((PowerPoint._Application)PPoint).ActivePresentation).SlideShowSettings.Run();
                }
                catch
                {
                    OSD.Display("No available PowerPoint presentation.");
                }
            }
            // Runs even when the connect failed, because PPointDisconnect tolerates a null PPoint.
            this.PPointDisconnect();
        }

        private void PrevSlide()
        {
            // After a successful FirstSlide, exactly one Previous Slide notification is swallowed;
            // it only clears the flag and does not move the show.
            if (!jumpFirst)
            {
                if (PPointConnect())
                {
                    // Failures, such as no running slide show window, are ignored silently.
                    try
                    {
                        ((PowerPoint._Presentation)((PowerPoint._Application)PPoint).ActivePresentation).SlideShowWindow.View.Previous();
                    }
                    catch { }
                }
                this.PPointDisconnect();
            }
            else jumpFirst = false;
        }

        private void NextSlide()
        {
            // Mirrors PrevSlide: one Next Slide notification after a successful LastSlide only
            // clears jumpLast.
            if (!jumpLast)
            {
                if (PPointConnect())
                {
                    try
                    {
                        ((PowerPoint._Presentation)((PowerPoint._Application)PPoint).ActivePresentation).SlideShowWindow.View.Next();
                    }
                    catch { }
                }
                this.PPointDisconnect();
            }
            else jumpLast = false;
        }

        private void FirstSlide()
        {
            if (PPointConnect())
            {
                try
                {
                    ((PowerPoint._Presentation)((PowerPoint._Application)PPoint).ActivePresentation).SlideShowWindow.View.First();
                    // Set only after First() returns, so a failed jump leaves the following
                    // Previous Slide call working normally.
                    jumpFirst = true;
                }
                catch { }
            }
            this.PPointDisconnect();
        }

        private void LastSlide()
        {
            if (PPointConnect())
            {
                try
                {
                    ((PowerPoint._Presentation)((PowerPoint._Application)PPoint).ActivePresentation).SlideShowWindow.View.Last();
                    jumpLast = true;
                }
                catch { }
            }
            this.PPointDisconnect();
        }

        private void VolumeUp()
        {
            PPointMes.SendAPPCOMMAND(APPCOMMAND.VOLUME_UP);

            OSD.Display("Volume Up", 
                OSD.DisplayGraphic.volup, Volume.Master);
        }

        private void VolumeDown()
        {
            PPointMes.SendAPPCOMMAND(APPCOMMAND.VOLUME_DOWN);

            OSD.Display("Volume Down",
                OSD.DisplayGraphic.mute, Volume.Master);
        }

        private void VolumeUpCont()
        {
            // VolumeChanged reads VolUp on every tick, so a later cont button reverses direction
            // without restarting the timer.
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
            // Either end button stops the timer, whichever cont button started it.
            VolumeTimer.Enabled = false;
        }

        private void VolumeDownEnd()
        {
            VolumeTimer.Enabled = false;
        }

        private void VolumeChanged(object sender, ElapsedEventArgs e)
        {
            // At 100 ms per tick, holding for one second sends about ten volume steps.
            if (VolUp)
                VolumeUp();
            else
                VolumeDown();
        }

        private bool PPointConnect()
        {
            // PPoint is normally null here because every action disconnects afterwards, so each
            // call creates a new application object.
            if (PPoint == null)
            {
                try
                {
                    // If only setting Visible throws, PPoint stays assigned even though false is
                    // returned; the caller's following PPointDisconnect still releases it.
                    PPoint = new PowerPoint.ApplicationClass();
                    ((PowerPoint._Application)PPoint).Visible =
                        Microsoft.Office.Core.MsoTriState.msoTrue;
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }

        private void PPointDisconnect()
        {
            // ReleaseComObject drops the runtime wrapper's reference. Nulling the field and
            // forcing a collection then let the remaining COM references go right away rather than
            // at some later collection.
            if (PPoint != null)
                System.Runtime.InteropServices.Marshal.ReleaseComObject(PPoint);
            PPoint = null;
            System.GC.Collect();
        }

    }


}
