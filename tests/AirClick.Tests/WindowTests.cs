using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using Xunit;

namespace AirClick.Tests
{
    /// <summary>The OSD, the master volume and WinMessages, in this process, through the stand-in Windows DLLs.</summary>
    public class WindowTests
    {
        public WindowTests()
        {
            AirClickRun.UseProgramAssemblies();
        }

        [Fact]
        public void TheOsdShowsTextPictureAndBarAtTheCentreThenFadesAndHides()
        {
            {
                UiThread.Invoke(() =>
                {
                    OSD.Initialize();
                    OSD.Display("Test\nMessage", OSD.DisplayGraphic.play, 0.5f);
                });
                Rectangle window = Rectangle.Empty;
                // The rectangle is kept from inside the wait so its size and place can be checked
                // below.
                Assert.True(AirClickRun.WaitFor(() => !(window = UiThread.WindowOnScreen("AirClick Display")).IsEmpty, 3000));

                Size expected = UiThread.OsdSize("Test\nMessage", true, true);
                Assert.Equal(expected, window.Size);
                // The screen is 1024x768, so the window's top-left sits half its size off the
                // centre.
                Assert.Equal(new Point(1024 / 2 - expected.Width / 2, 768 / 2 - expected.Height / 2), window.Location);

                var seen = new List<int>();
                var watch = Stopwatch.StartNew();
                while (!UiThread.WindowOnScreen("AirClick Display").IsEmpty && watch.ElapsedMilliseconds < 10000)
                {
                    // The brightness is sampled every 50 ms until the window is gone, with a 10 s
                    // limit.
                    seen.Add(UiThread.Brightest(window));
                    Thread.Sleep(50);
                }
                Assert.True(watch.ElapsedMilliseconds < 10000, "the OSD did not hide");
                Assert.Contains(seen, b => b == 255);
                int last = seen.FindLastIndex(b => b == 255);
                // A value between dark and full brightness after the last full one shows a fade
                // before hiding, not a sudden hide.
                Assert.Contains(seen.GetRange(last, seen.Count - last), b => b > 0 && b < 200);
            }
        }

        [Fact]
        public void TheMasterVolumeIsSetAndReadThroughTheMixerWithinItsRange()
        {
            Volume.Master = 0.25f;
            // Compared to three places, as the value read back from the mixer need not be exactly
            // the one set.
            Assert.Equal(0.25f, Volume.Master, 3);
            // Values outside 0..1 are clamped to the nearest end.
            Volume.Master = 1.5f;
            Assert.Equal(1.0f, Volume.Master);
            Volume.Master = -0.5f;
            Assert.Equal(0.0f, Volume.Master);
        }

        [Fact]
        public void WinMessagesReachTheStandInProgramsWindows()
        {
            var frame = new WinMessages("IEFrame");
            var server = frame.findChild("Shell DocObject View").findChild("Internet Explorer_Server");
            // Before the program runs, the child window is not found.
            Assert.False(server.WindowOpen);
            using (var ie = new StandIn("iexplore"))
            {
                Assert.True(AirClickRun.WaitFor(() => server.WindowOpen, 5000));
                frame.SendAPPCOMMAND(APPCOMMAND.BROWSER_HOME);
                frame.SendCOMMAND(40045);
                server.SendSCROLL(ScrollDirection.Down, ScrollType.Page);
                server.SendSCROLL(ScrollDirection.Up, ScrollType.Line);
                server.SendSCROLL(ScrollDirection.Right, ScrollType.End);
                server.SendSCROLL(ScrollDirection.Left, ScrollType.Page);
                frame.SendSYSCOMMAND(SYSCOMMAND.CLOSE);
                Assert.True(ie.Exited(5000));
                Assert.False(frame.WindowOpen);
                // The messages must arrive in the order sent. Page down becomes SB_PAGEDOWN, End
                // to the right becomes WM_HSCROLL SB_BOTTOM.
                Assert.Equal(new[] { "Internet Explorer: open", "IEFrame: WM_APPCOMMAND BROWSER_HOME", "IEFrame: WM_COMMAND 40045",
                    "Internet Explorer_Server: WM_VSCROLL SB_PAGEDOWN", "Internet Explorer_Server: WM_VSCROLL SB_LINEUP",
                    "Internet Explorer_Server: WM_HSCROLL SB_BOTTOM", "Internet Explorer_Server: WM_HSCROLL SB_PAGEUP",
                    "IEFrame: WM_SYSCOMMAND CLOSE", "Internet Explorer: closed" }, ie.Lines());
            }
            using (var winamp = new StandIn("winamp"))
            {
                var window = new WinMessages("Winamp v1.x", null);
                Assert.True(AirClickRun.WaitFor(() => window.WindowOpen, 5000));
                // The reply changes after each command, so SendUSER carries the window's answer
                // back.
                Assert.Equal(0, window.SendUSER(0, 104));
                window.SendCOMMAND(40045);
                Assert.Equal(1, window.SendUSER(0, 104));
                window.SendCOMMAND(40046);
                Assert.Equal(0, window.SendUSER(0, 104));
            }
            // Once the program has exited there is no window, and the call answers 0.
            Assert.Equal(0, new WinMessages("Winamp v1.x", null).SendUSER(0, 104));
        }
    }
}
