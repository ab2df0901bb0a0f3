using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace AirClick.Tests
{
    /// <summary>The remote driving the started program: buttons, holds, switching, icons, Quit and About.</summary>
    public class RemoteTests
    {
        /// <summary>
        /// The lines the winamp StandIn prints for the commands it gets. The numbers are compared
        /// only as text.
        /// </summary>
        private const string PlayPause = "Winamp v1.x: WM_COMMAND 40045", Previous = "Winamp v1.x: WM_COMMAND 40044",
            Rewind5s = "Winamp v1.x: WM_COMMAND 40061";

        public RemoteTests()
        {
            AirClickRun.UseProgramAssemblies();
            Tray.Ensure();
        }

        [Fact]
        public void PressesHoldsAndReleasesReachTheChosenPluginByItsButtonsRules()
        {
            // The using order disposes the run before the StandIn, so the StandIn outlives the
            // program.
            using (var winamp = new StandIn("winamp"))
            using (var run = new AirClickRun(remote: true, settings: ProgramMenu.Selected("Winamp")))
            {
                Assert.True(run.Ready());
                // Each step is "buttons:milliseconds". A "+" holds buttons together, and "none" is
                // a pause with every button released.
                run.Remote("play:100");
                run.Remote("back:100");     // released before Rewind's 500 ms: Previous
                run.Remote("back:1300");    // Rewind after 500 ms, repeating every 500 ms; the release only stops it
                // Leaves time for the last repeated Rewind to reach the StandIn before its output
                // is read.
                Thread.Sleep(1000);
                string[] commands = winamp.Lines().Where(l => l.Contains("WM_COMMAND")).ToArray();
                // Holding for 1300 ms puts Rewinds at about 500 and 1000 ms. Their count isn't
                // fixed, so the rest is checked with NotEmpty and All, not an exact list.
                Assert.Equal(new[] { PlayPause, Previous }, commands.Take(2));
                Assert.NotEmpty(commands.Skip(2));
                Assert.All(commands.Skip(2), c => Assert.Equal(Rewind5s, c));
            }
        }

        [Fact]
        public void AKeyHeldBeforeAnotherActsAsItsModifier()
        {
            using (var run = new AirClickRun(remote: true, settings: ProgramMenu.Selected("SendKeys")))
            {
                Assert.True(run.Ready());
                run.Remote("volup:100");
                // Volume Up alone must not open the setup window. The wait gives it time to appear
                // if it were going to.
                Thread.Sleep(500);
                Assert.True(UiThread.WindowOnScreen("SendKeys Key Setup").IsEmpty);
                // Volume Down is pressed first. The key held earlier acts as the modifier for the
                // one pressed after it.
                run.Remote("voldown:100", "voldown+volup:100");   // SendKeys' Menu button: Volume Up with Volume Down held
                Assert.True(AirClickRun.WaitFor(() => !UiThread.WindowOnScreen("SendKeys Key Setup").IsEmpty, 5000));
            }
        }

        [Fact]
        public void TheTrayIconShowsConnectedReceivingAndDisconnected()
        {
            using (var run = new AirClickRun(remote: true, settings: ProgramMenu.Selected("SendKeys")))
            {
                // 20 seconds allows for the program's start.
                Assert.True(AirClickRun.WaitFor(() => Tray.IconColour() == Tray.Connected, 20000), "connected at start");
                // Remote blocks for the whole 2500 ms hold, so it runs on its own thread while the
                // icon is watched during the hold.
                var hold = new Thread(() => run.Remote("forward:2500"));
                hold.Start();
                Assert.True(AirClickRun.WaitFor(() => Tray.IconColour() == Tray.Receiving, 2000), "receiving");
                hold.Join();
                Assert.True(AirClickRun.WaitFor(() => Tray.IconColour() == Tray.Connected, 2000), "connected after the release");
            }
            // The first run is disposed before this one starts without the remote.
            using (var run = new AirClickRun(remote: false))
                Assert.True(AirClickRun.WaitFor(() => Tray.IconColour() == Tray.Disconnected, 20000), "disconnected");
        }

        [Fact]
        public void PlayWithVolumeSwitchesPluginsRoundTheMenuAndQuitKeepsTheChoice()
        {
            string[] menu = ProgramMenu.Names();
            // Starting at the last entry makes "next" wrap round to menu[0].
            int last = menu.Length - 1;
            string saved;
            using (var run = new AirClickRun(remote: true, settings: ProgramMenu.Selected(last)))
            {
                Assert.True(run.Ready());
                // Play is held for 200 ms before the volume key joins it, then Play is released
                // alone.
                run.Remote("play:200", "play+voldown:100", "play:100");   // the next one: round to the first
                Assert.True(UiThread.OsdShows(UiThread.OsdSize("Now Controlling\n" + menu[0], false, false), 3000));
                // Two Volume Up switches step back from menu[0]: first to last, then to last - 1.
                // The "none:300" pause keeps the two switches apart.
                run.Remote("play:200", "play+volup:100", "play:100", "none:300", "play:200", "play+volup:100", "play:100");
                Assert.True(UiThread.OsdShows(UiThread.OsdSize("Now Controlling\n" + menu[last - 1], false, false), 3000));
                // Quit comes first because the choice is read from the settings saved at quit.
                Assert.True(run.Quit());
                saved = run.SavedSettings();
                Assert.Contains("<SelectedPlugin>" + menu[last - 1], saved);
            }
            using (var run = new AirClickRun(remote: true, settings: saved))
            {
                Assert.True(run.Ready());
                // One step back from last - 1 gives last - 2. That only holds if the start used
                // the saved choice. It needs at least three plug-ins.
                run.Remote("play:200", "play+volup:100", "play:100");   // the next start checked the saved one
                Assert.True(UiThread.OsdShows(UiThread.OsdSize("Now Controlling\n" + menu[last - 2], false, false), 3000));
                Assert.True(run.Quit());
                Assert.Contains("<SelectedPlugin>" + menu[last - 2], File.ReadAllText(run.SettingsFile));
            }
        }

        [Fact]
        public void WithoutPluginsPlayAndVolumeSwitchNothing()
        {
            // A new, empty config folder for this process.
            string home = Path.Combine(Path.GetTempPath(), "airclick-noplugins-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
            // The main form made in this process, whose folder holds no Plugins: Play held, then Volume Up and Volume Down.
            string handled = null;
            UiThread.Invoke(() =>
            {
                var form = new ACMainForm("2.0.0");
                // CheckReserveKeys is private, so it is reached by reflection. Both calls must
                // return False.
                var reserved = typeof(ACMainForm).GetMethod("CheckReserveKeys", System.Reflection.BindingFlags.NonPublic
                    | System.Reflection.BindingFlags.Instance);
                handled = reserved.Invoke(form, new object[] { (byte)0x3, (byte)0x1 }) + " " + reserved.Invoke(form, new object[] { (byte)0x5, (byte)0x1 });
                form.Dispose();
            });
            Assert.Equal("False False", handled);
        }

        [Fact]
        public void ALeftClickOnTheTrayIconOpensItsMenu()
        {
            using (var run = new AirClickRun(remote: false, settings: "<CheckForUpdates>False</CheckForUpdates>"))
            {
                Assert.True(run.Ready());
                // Button 1 is xdotool's left button. Escape closes the menu again.
                Tray.ChooseFromMenu("Escape", mouseButton: 1);
                Assert.True(run.Quit(mouseButton: 1));
            }
        }

        [Fact]
        public void AnUnpluggedRemoteDisconnectsAndAReplugConnectsItAgain()
        {
            using (var run = new AirClickRun(remote: true, settings: ProgramMenu.Selected("iTunes")))
            {
                Assert.True(run.Ready());
                // Two rounds show that a second replug also works. The count of ITPlayerState
                // lines must equal the round number, one per Play.
                for (int replugs = 1; replugs <= 2; replugs++)
                {
                    run.Remote("unplug");
                    Assert.True(AirClickRun.WaitFor(() => Tray.IconColour() == Tray.Disconnected, 5000), "still connected");
                    run.Remote("replug");
                    Assert.True(AirClickRun.WaitFor(() => Tray.IconColour() == Tray.Connected, 5000), "not connected again");
                    run.Remote("play:100");
                    Assert.True(AirClickRun.WaitFor(() => run.Lines().Count(l => l.StartsWith("iTunes: ITPlayerState")) == replugs, 5000));
                }
            }
        }

        [Fact]
        public void TheKeySequenceShows30Lives()
        {
            using (var run = new AirClickRun(remote: true, settings: ProgramMenu.Selected("SendKeys")))
            {
                Assert.True(run.Ready());
                // Each 60 ms press is followed by a "none" release, so the program sees separate
                // presses.
                run.Remote("volup:60", "none:60", "volup:60", "none:60", "voldown:60", "none:60", "voldown:60", "none:60",
                    "back:60", "none:60", "forward:60", "none:60", "back:60", "none:60", "forward:60", "none:60",
                    "play:60", "none:60", "play:60", "none:60", "volup+voldown:60", "none:100");
                Assert.True(UiThread.OsdShows(UiThread.OsdSize("30 lives", false, true), 3000));
            }
        }

        [Fact]
        public void AboutShowsTheRemotesHardwareVersionOrThatItIsNotConnected()
        {
            string home = Path.Combine(Path.GetTempPath(), "airclick-about-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            string fifo = Path.Combine(home, "remote.fifo");
            // The FIFO and the AIRCLICK_REMOTE variables are set up before any form is made.
            AirClickRun.Run("mkfifo", fifo);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
            Environment.SetEnvironmentVariable("AIRCLICK_REMOTE_VID", "77d");
            Environment.SetEnvironmentVariable("AIRCLICK_REMOTE_PID", "1016");
            Environment.SetEnvironmentVariable("AIRCLICK_REMOTE_VERSION", "107");
            Environment.SetEnvironmentVariable("AIRCLICK_REMOTE_REPORT_LENGTH", "9");
            // The main form made in this process, its About menu item clicked: what the About window shows.
            Func<string> about = () =>
            {
                string shown = null;
                UiThread.Invoke(() =>
                {
                    var form = new ACMainForm("2.0.0");
                    typeof(ACMainForm).GetMethod("AboutMenuItem_Click", System.Reflection.BindingFlags.NonPublic
                        | System.Reflection.BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
                    Form window = Application.OpenForms.Cast<Form>().First(f => f.Text == "About AirClick");
                    // Only the children of the window's controls are read, one level down. The
                    // direct controls' own texts are not included.
                    shown = string.Join("|", window.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>()).Select(c => c.Text));
                    window.Close();
                    form.Dispose();
                });
                return shown;
            };
            try
            {
                Environment.SetEnvironmentVariable("AIRCLICK_REMOTE_FIFO", fifo);
                string connected = about();
                Assert.Contains("Hardware Version : 107", connected);
                Assert.Contains("Software Version : 2.0.0", connected);
                // With the FIFO variable cleared, the second form finds no remote.
                Environment.SetEnvironmentVariable("AIRCLICK_REMOTE_FIFO", null);
                Assert.Contains("AirClick USB not connected", about());
            }
            finally
            {
                // Cleared even when an assert fails, so later tests in this process don't see the
                // FIFO.
                Environment.SetEnvironmentVariable("AIRCLICK_REMOTE_FIFO", null);
            }
        }
    }
}
