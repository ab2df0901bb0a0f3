/*
 * Maps AirClick button presses to Internet Explorer actions. The constructor registers nine
 * buttons, prepares a repeating scroll timer and locates the IE frame window and its nested
 * browser window. Notify first checks whether that window exists and, if not, launches IE instead
 * of acting. Navigation commands go to the frame window and page scrolls go to the nested browser
 * window. Continuous scrolling is shared state: the start buttons set a direction flag and enable
 * the timer, each tick scrolls one page, and the end buttons disable the timer.
 */
using System;
using System.Diagnostics;
using AirClick;

namespace IExplorerPlugin
{
    public class IExplorerPlugin : Plugin
    {
        #region Plugin configuration

        private const string myAuthor = "Example Accessories Inc.";
        private const string myDescription = "Internet Explorer plugin for AirClick 2.0";
        private const string myName = "Internet Explorer";
        private const string myVersion = "1.0.0";
        private const string myExecutable = "IEXPLORE.EXE";

        #endregion

        #region Plugin member variables

        /// <summary>
        /// IExplorer is built from "IEFrame" and receives navigation commands; Browser is reached
        /// from it through two findChild calls and receives scroll messages.
        /// </summary>
        WinMessages IExplorer;
        WinMessages Browser;

        /// <summary>
        /// Written by the continuous-scroll start methods and read on every timer tick to choose
        /// the direction.
        /// </summary>
        bool ScrollingUp;
        System.Timers.Timer ScrollTimer;

        #endregion

        #region Constructor - Add buttons, set up links to IE windows

        public IExplorerPlugin()
        {
            // These IDs are the values Notify switches on, so they must stay in step with its
            // cases.
            AddButton(new Button(1, 1, 0, 0, true, "Home", true));
            AddButton(new Button(2, 16, 0, 0, false, "Back", true));
            AddButton(new Button(3, 8, 0, 0, false, "Forward", true));
            AddButton(new Button(4, 4, 0, 0, false, "Scroll Down", true));
            AddButton(new Button(5, 2, 0, 0, false, "Scroll Up", true));

            // IDs 6 and 7 start continuous scrolling, and IDs 8 and 9 stop it.
            AddButton(new Button(6, 4, 0, 500, false, "Scroll Down cont", false));
            AddButton(new Button(7, 2, 0, 500, false, "Scroll Up cont", false));

            AddButton(new Button(8, 4, 0, 0, true, "Scroll Down end", false));
            AddButton(new Button(9, 2, 0, 0, true, "Scroll Up end", false));

            // With a 100 ms interval and AutoReset set, the timer gives about ten page scrolls per
            // second while enabled. It starts disabled.
            ScrollTimer = new System.Timers.Timer(100);
            ScrollTimer.Enabled = false;
            ScrollTimer.AutoReset = true;
            // Setting SynchronizingObject makes Elapsed run through OSD.Synchronizer rather than
            // on a thread-pool thread.
            ScrollTimer.SynchronizingObject = OSD.Synchronizer;
            ScrollTimer.Elapsed += new System.Timers.ElapsedEventHandler(ScrollChanged);

            IExplorer = new WinMessages("IEFrame");
            // Browser is resolved once, here, and is not looked up again later.
            Browser = IExplorer.findChild("Shell DocObject View").findChild("Internet Explorer_Server");
        }

        #endregion

        #region Properties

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

        #endregion

        #region Plugin methods

        public override void Notify(int buttonID)
        {
            // When no window exists, the press only launches IE, and the requested action is
            // dropped. The plugin name is shown only if a window appeared. IDs outside 1 to 9
            // match no case and do nothing.
            if (!IExplorer.WindowOpen)
            {
                if (OpenIExplorer())
                {
                    OSD.Display(Name);
                }
                return;
            }

            switch (buttonID)
            {
                case 1:
                    Home();
                    break;

                case 2:
                    Back();
                    break;

                case 3:
                    Forward();
                    break;

                case 4:
                    ScrollDown();
                    break;

                case 5:
                    ScrollUp();
                    break;

                case 6:
                    ScrollDownCont();
                    break;

                case 7:
                    ScrollUpCont();
                    break;

                case 8:
                    ScrollDownEnd();
                    break;

                case 9:
                    ScrollUpEnd();
                    break;
            }
        }

        #endregion

        #region IExplorer interface methods

        void Home()
        {
            // Navigation is sent to the frame window as application commands, not to the browser
            // window.
            IExplorer.SendAPPCOMMAND(APPCOMMAND.BROWSER_HOME);
        }

        void Back()
        {
            IExplorer.SendAPPCOMMAND(APPCOMMAND.BROWSER_BACKWARD);
        }

        void Forward()
        {
            IExplorer.SendAPPCOMMAND(APPCOMMAND.BROWSER_FORWARD);
        }

        void ScrollDown()
        {
            Browser.SendSCROLL(ScrollDirection.Down, ScrollType.Page);
        }

        void ScrollUp()
        {
            Browser.SendSCROLL(ScrollDirection.Up, ScrollType.Page);
        }

        /// <summary>
        /// The direction is set before the timer is enabled, so the first tick already uses it.
        /// Pressing the other start button while scrolling only flips the direction.
        /// </summary>
        void ScrollUpCont()
        {
            ScrollingUp = true;
            ScrollTimer.Enabled = true;
        }

        void ScrollDownCont()
        {
            ScrollingUp = false;
            ScrollTimer.Enabled = true;
        }

        /// <summary>
        /// Both end methods just disable the timer, so either one stops scrolling in either
        /// direction.
        /// </summary>
        void ScrollUpEnd()
        {
            ScrollTimer.Enabled = false;
        }

        void ScrollDownEnd()
        {
            ScrollTimer.Enabled = false;
        }

        #endregion

        #region Miscellaneous methods

        /// <summary>
        /// For example, with ScrollingUp false and the timer running for one second, ScrollDown
        /// runs about ten times, one page each.
        /// </summary>
        private void ScrollChanged(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (ScrollingUp)
            {
                ScrollUp();
            }
            else
            {
                ScrollDown();
            }
        }

        #endregion

        #region Open IExplorer if its window is closed

        private bool OpenIExplorer()
        {
            try
            {
                // Try to start IExplorer without a path name, where it should exist in the
                // environment path string
                using (Process p = System.Diagnostics.Process.Start("iexplore"))
                {
                    // WaitForInputIdle blocks until the new process waits for input, so its window
                    // likely exists before WindowOpen is checked.
                    p.WaitForInputIdle();
                }
            }
            catch
            {
                // Failed so try to get the executable's full path name
                String path = FindExec();
                if (path != null)
                {
                    // Path name exists, so start the application with full name
                    using (Process p = System.Diagnostics.Process.Start(path))
                        p.WaitForInputIdle();
                }
            }
            // This reports whether the window is present now, not whether a start call succeeded.
            return IExplorer.WindowOpen;
        }

        #endregion
    }
}
