using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;

namespace AirClick.Tests
{
    /// <summary>
    /// Each plug-in driven by the stand-in remote in the started program, seen where a user sees
    /// it: the stand-in program's window and output, the COM stand-ins' output, the OSD.
    /// </summary>
    public class PluginJobTests
    {
        public PluginJobTests()
        {
            AirClickRun.UseProgramAssemblies();
            Tray.Ensure();
        }

        private static readonly string PathWithPrograms = "PATH=" + StandIn.Programs + ":" + Environment.GetEnvironmentVariable("PATH");

        private static string[] Said(AirClickRun run, string prefix)
        {
            return run.Lines().Where(l => l.StartsWith(prefix)).ToArray();
        }

        private static void Started(AirClickRun run, string title)
        {
            Assert.True(AirClickRun.WaitFor(() => run.Lines().Contains(title + ": open"), 15000), title + " was not started");
            Thread.Sleep(500);
        }

        /// <summary>Settings with the plug-in chosen and its program's path saved, as FindExec saves it.</summary>
        private static string WithExec(string plugin, string path)
        {
            // For example, ("Winamp", "/p/W.exe") adds
            // "<PluginExec><WinampExec>/p/W.exe</WinampExec></PluginExec>". The path is not
            // XML-escaped.
            return ProgramMenu.Selected(plugin) + "<PluginExec><" + plugin + "Exec>" + path + "</" + plugin + "Exec></PluginExec>";
        }

        [Fact]
        public void InternetExplorerIsStartedThenGoesHomeBackForwardAndScrollsItsPage()
        {
            using (var run = new AirClickRun(true, ProgramMenu.Selected("Internet Explorer"), PathWithPrograms))
            {
                Assert.True(run.Ready());
                run.Remote("play:100");   // no window yet: starts iexplore
                Started(run, "Internet Explorer");
                run.Remote("play:100", "none:100", "back:100", "none:100", "forward:100", "none:100",
                    "voldown:100", "none:100", "volup:100", "none:100", "voldown:900");
                Thread.Sleep(300);
                // The prefix "I" also catches the "Internet Explorer: open" line, which Skip(1)
                // then drops. The first press after that is HOME.
                string[] seen = Said(run, "I");
                Assert.Equal(new[] { "IEFrame: WM_APPCOMMAND BROWSER_HOME", "IEFrame: WM_APPCOMMAND BROWSER_BACKWARD",
                    "IEFrame: WM_APPCOMMAND BROWSER_FORWARD", "Internet Explorer_Server: WM_VSCROLL SB_PAGEDOWN",
                    "Internet Explorer_Server: WM_VSCROLL SB_PAGEUP" }, seen.Skip(1).Take(5));
                // With a 900 ms hold this is about five; the range allows for timing slack.
                Assert.InRange(seen.Skip(6).Count(), 3, 7);   // held: a page at once, then every 100 ms after 500 ms
                Assert.All(seen.Skip(6), l => Assert.Equal("Internet Explorer_Server: WM_VSCROLL SB_PAGEDOWN", l));
                Thread.Sleep(500);
                Assert.Equal(seen.Length, Said(run, "I").Length);   // the release stopped it
            }
        }

        [Fact]
        public void ITunesPlaysSeeksChangesTrackAndVolume()
        {
            using (var run = new AirClickRun(true, ProgramMenu.Selected("iTunes")))
            {
                Assert.True(run.Ready());
                run.Remote("play:100");
                Assert.True(UiThread.OsdShows(UiThread.OsdSize("iTunes\n Play", true, false), 3000));
                run.Remote("forward:100", "none:200", "back:700", "none:200", "volup:100", "none:200", "voldown:750");
                Thread.Sleep(300);
                string[] said = Said(run, "iTunes:");
                Assert.Equal(new[] { "iTunes: ITPlayerStatePlaying", "iTunes: track 2", "iTunes: ITPlayerStateRewind",
                    "iTunes: ITPlayerStatePlaying", "iTunes: volume 55", "iTunes: volume 50", "iTunes: volume 45" }, said.Take(7));
                // Holding voldown for 750 ms can repeat past 45, which is why the length is a
                // range.
                Assert.InRange(said.Length, 7, 10);
                Assert.True(UiThread.OsdShows(UiThread.OsdSize("iTunes\nVolume Down", true, true), 3000));
                Thread.Sleep(400);
                Assert.Equal(said.Length, Said(run, "iTunes:").Length);
                run.Remote("play:100");
                Assert.Equal("iTunes: ITPlayerStateStopped", Said(run, "iTunes:").Last());
                Assert.True(UiThread.OsdShows(UiThread.OsdSize("iTunes\nPaused", true, false), 3000));
            }
        }

        [Fact]
        public void AnITunesWindowOpenedForAPressIsMinimisedAndClosedAfterIt()
        {
            using (var run = new AirClickRun(true, ProgramMenu.Selected("iTunes"), "AIRCLICK_ITUNES_PROGRAM=" + Path.Combine(StandIn.Programs, "iTunes.exe")))
            {
                Assert.True(run.Ready());
                run.Remote("play:100");   // the connection opens the iTunes window
                Assert.True(AirClickRun.WaitFor(() => run.Lines().Contains("iTunes: closed"), 10000));
                Assert.Equal(new[] { "iTunes: ITPlayerStatePlaying", "iTunes: WM_SYSCOMMAND MINIMIZE", "iTunes: WM_SYSCOMMAND CLOSE",
                    "iTunes: closed" }, Said(run, "iTunes:").Where(l => l != "iTunes: open"));
                using (var window = new StandIn("itunes"))   // already open: left as it is
                {
                    Assert.True(AirClickRun.WaitFor(() => window.Lines().Contains("iTunes: open"), 5000));
                    run.Remote("play:100");
                    Thread.Sleep(1000);
                    // The player's state outlived the first connection, which left it Playing, so
                    // this press gives Stopped.
                    Assert.Equal("iTunes: ITPlayerStateStopped", Said(run, "iTunes:").Last());
                    Assert.Equal(new[] { "iTunes: open" }, window.Lines());
                }
            }
        }

        [Fact]
        public void PowerDvdIsStartedFromItsDefaultPathAndPlaysSeeksAndSkips()
        {
            // This is a fake Program Files folder, handed to the program through the ProgramFiles
            // variable, with a link where PowerDVD's default path points.
            string programFiles = Path.Combine(Path.GetTempPath(), "airclick-programfiles-" + Guid.NewGuid().ToString("N"));
            string exe = Path.Combine(programFiles, "CyberLink/PowerDVD/PowerDVD.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(exe));
            AirClickRun.Run("ln", "-s " + Path.Combine(StandIn.Programs, "PowerDVD.exe") + " " + exe);
            using (var run = new AirClickRun(true, ProgramMenu.Selected("PowerDVD"), "ProgramFiles=" + programFiles))
            {
                Assert.True(run.Ready());
                run.Remote("play:100");
                Started(run, "CyberLink PowerDVD");
                // The default path is built with backslashes after the folder taken from
                // ProgramFiles.
                Assert.Contains("<PowerDVDExec>" + programFiles + "\\CyberLink\\PowerDVD\\PowerDVD.exe</PowerDVDExec>", File.ReadAllText(run.SettingsFile));
                // A short back or forward skips a track. Held for 700 ms, it seeks and the release
                // sends Play. Holding play for 2200 ms still gives a single Play.
                run.Remote("play:100", "none:100", "play:2200", "none:100", "back:700", "none:100", "forward:700", "none:100",
                    "back:100", "none:100", "forward:100", "none:100", "volup:100");
                Thread.Sleep(300);
                string R = "PowerDVD: WM_APPCOMMAND MEDIA_REWIND", F = "PowerDVD: WM_APPCOMMAND MEDIA_FAST_FORWARD",
                    Play = "PowerDVD: WM_APPCOMMAND MEDIA_PLAY";
                Assert.Equal(new[] { "PowerDVD: WM_APPCOMMAND MEDIA_PAUSE", Play, R, R, R, R, R, R, R, Play, F, F, F, F, F, F, Play,
                    "PowerDVD: WM_APPCOMMAND MEDIA_PREVIOUSTRACK", "PowerDVD: WM_APPCOMMAND MEDIA_NEXTTRACK",
                    "PowerDVD: WM_APPCOMMAND VOLUME_UP" }, Said(run, "PowerDVD:"));
            }
        }

        [Fact]
        public void PowerPointRunsTheShowMovesThroughItsSlidesAndStepsTheMasterVolume()
        {
            string slides = Path.Combine(Path.GetTempPath(), "airclick-slides-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllLines(slides, new[] { "One", "Two", "Three" });
            // The mixer starts at 32767 of 65535.
            using (var run = new AirClickRun(true, ProgramMenu.Selected("PowerPoint"), "AIRCLICK_POWERPOINT_SLIDES=" + slides,
                "AIRCLICK_MIXER_VOLUME=32767"))
            {
                Assert.True(run.Ready());
                // A short press moves one slide; a 1200 ms hold jumps to the last slide (forward)
                // or the first (back).
                run.Remote("play:100", "none:100", "forward:100", "none:100", "back:100", "none:100", "forward:1200", "none:100",
                    "back:1200", "none:100", "forward:100");
                Thread.Sleep(300);
                Assert.Equal(new[] { "PowerPoint: slide 1 of 3: One", "PowerPoint: slide 2 of 3: Two", "PowerPoint: slide 1 of 3: One",
                    "PowerPoint: slide 3 of 3: Three", "PowerPoint: slide 1 of 3: One", "PowerPoint: slide 2 of 3: Two" },
                    Said(run, "PowerPoint: slide"));

                run.Remote("volup:100");
                Assert.True(UiThread.OsdShows(UiThread.OsdSize("Volume Up", true, true), 3000));
                // The bar fill is 150 × level / 65535 in integer division: 150 × (32767 + 1310) /
                // 65535 = 77, allowing ±1.
                Assert.InRange(UiThread.OsdBarFill("Volume Up"), 150 * (32767 + 1310) / 65535 - 1, 150 * (32767 + 1310) / 65535 + 1);
                run.Remote("voldown:100", "none:100", "voldown:100");
                Assert.True(UiThread.OsdShows(UiThread.OsdSize("Volume Down", true, true), 3000));
                // One step up and two down leave 32767 − 1310 = 31457, which gives a fill of 72.
                Assert.InRange(UiThread.OsdBarFill("Volume Down"), 150 * (32767 - 1310) / 65535 - 1, 150 * (32767 - 1310) / 65535 + 1);

                // Once the slides file is gone there is no presentation, so play shows only the
                // message.
                File.Delete(slides);
                run.Remote("play:100");
                Assert.True(UiThread.OsdShows(UiThread.OsdSize("No available PowerPoint presentation.", false, false), 3000));
            }
        }

        [Fact]
        public void SendKeysTypesItsKeysAndItsSetupWindowKeepsSavesAndRestoresThem()
        {
            // SendKeys.xml sits in the program folder that every run shares, so it is removed
            // before the test and again in finally.
            string saved = Path.Combine(AirClickRun.ProgramDir, "Plugins/SendKeys.xml");
            File.Delete(saved);
            try
            {
                using (var run = new AirClickRun(true, ProgramMenu.Selected("SendKeys")))
                {
                    Assert.True(run.Ready());
                    OpenKeySetup(run);
                    // The boxes are filled in PLAY, REW, FF, VOLDOWN order, with VOLUP last.
                    // ctrl+a makes the typed key replace what the box held.
                    foreach (string key in new[] { "p", "r", "f", "d" })
                    {
                        AirClickRun.Run("xdotool", "key ctrl+a");
                        AirClickRun.Run("xdotool", "type " + key);
                        AirClickRun.Run("xdotool", "key Tab");
                    }
                    AirClickRun.Run("xdotool", "key ctrl+a");
                    AirClickRun.Run("xdotool", "type u");
                    AirClickRun.Run("xdotool", "key Return");   // OK
                    Assert.True(AirClickRun.WaitFor(() => File.Exists(saved), 5000));
                    string text = File.ReadAllText(saved);
                    Assert.Contains("<PLAY>p</PLAY>", text);
                    Assert.Contains("<REW>r</REW>", text);
                    Assert.Contains("<FF>f</FF>", text);
                    Assert.Contains("<VOLDOWN>d</VOLDOWN>", text);
                    Assert.Contains("<VOLUP>u</VOLUP>", text);

                    // The keys are typed into the focused control of the active window: the first box, at its text's end.
                    OpenKeySetup(run);
                    UiThread.Activate("SendKeys Key Setup");
                    ClickFirstBox();
                    AirClickRun.Run("xdotool", "key End");
                    // These five presses type p, r, f, d and u after the "p" already in the first
                    // box, which gives "pprfdu".
                    run.Remote("play:100", "none:100", "back:100", "none:100", "forward:100", "none:100", "voldown:100", "none:100", "volup:100");
                    Thread.Sleep(300);
                    AirClickRun.Run("xdotool", "key Return");
                    Assert.True(AirClickRun.WaitFor(() => File.ReadAllText(saved).Contains("<PLAY>pprfdu</PLAY>"), 5000));

                    // Cancel puts the saved keys back.
                    OpenKeySetup(run);
                    ClickFirstBox();
                    AirClickRun.Run("xdotool", "key ctrl+a");
                    AirClickRun.Run("xdotool", "type zzz");
                    // Escape cancels the dialog. The reopened dialog must show the saved keys
                    // again, not "zzz", for OK to write "pprfdu".
                    AirClickRun.Run("xdotool", "key Escape");
                    Thread.Sleep(500);
                    OpenKeySetup(run);
                    AirClickRun.Run("xdotool", "key Return");
                    Thread.Sleep(1000);
                    Assert.Contains("<PLAY>pprfdu</PLAY>", File.ReadAllText(saved));
                }
                // Written escaped, these values must come back as "{LEFT}~" and "<&>" in the boxes
                // and be escaped again when saved.
                File.WriteAllText(saved, File.ReadAllText(saved).Replace("<REW>r</REW>", "<REW>{LEFT}~</REW>")
                    .Replace("<VOLUP>u</VOLUP>", "<VOLUP>&lt;&amp;&gt;</VOLUP>"));
                using (var run = new AirClickRun(true, ProgramMenu.Selected("SendKeys")))
                {
                    Assert.True(run.Ready());
                    OpenKeySetup(run);   // read again at the start: OK writes back what the boxes hold
                    // The file is deleted after the dialog has read it, so whatever OK writes can
                    // only come from the boxes.
                    File.Delete(saved);
                    AirClickRun.Run("xdotool", "key Return");
                    Assert.True(AirClickRun.WaitFor(() => File.Exists(saved), 5000));
                    Thread.Sleep(300);
                    string text = File.ReadAllText(saved);
                    Assert.Contains("<PLAY>pprfdu</PLAY>", text);
                    Assert.Contains("<REW>{LEFT}~</REW>", text);
                    Assert.Contains("<VOLUP>&lt;&amp;&gt;</VOLUP>", text);
                }
            }
            finally
            {
                File.Delete(saved);
            }
        }

        private static void OpenKeySetup(AirClickRun run)
        {
            run.Remote("voldown:100", "voldown+volup:100");   // a menu button: Volume Up with Volume Down held
            Assert.True(AirClickRun.WaitFor(() => !UiThread.WindowOnScreen("SendKeys Key Setup").IsEmpty, 5000));
            Thread.Sleep(500);
        }

        private static void ClickFirstBox()
        {
            var window = UiThread.WindowOnScreen("SendKeys Key Setup");
            AirClickRun.Run("xdotool", "mousemove " + (window.X + 180) + " " + (window.Y + 22) + " click 1");
            Thread.Sleep(300);
        }

        [Fact]
        public void WinampPlaysOrPausesByItsAnswerSeeksWhileHeldSkipsAndRepeatsVolume()
        {
            using (var run = new AirClickRun(true, WithExec("Winamp", Path.Combine(StandIn.Programs, "Winamp.exe"))))
            {
                Assert.True(run.Ready());
                run.Remote("play:100");
                Started(run, "Winamp");
                // The press that started it also played when the window was there in time.
                int before = Said(run, "Winamp v1.x: WM_COMMAND").Length;
                bool playing = before > 0;
                run.Remote("play:100", "none:100", "play:100", "none:100", "forward:1300", "none:100", "forward:100", "none:100", "volup:750");
                Thread.Sleep(300);
                // "Winamp v1.x: WM_COMMAND " is 24 characters long, so only the command number is
                // left.
                string[] commands = Said(run, "Winamp v1.x: WM_COMMAND").Skip(before).Select(l => l.Substring(24)).ToArray();
                // Repeats in a row are collapsed, so a held button counts as one step.
                string[] steps = commands.Where((c, i) => i == 0 || c != commands[i - 1]).ToArray();
                // Which command the first press sends depends on whether the starting press
                // already played.
                Assert.Equal(new[] { playing ? "40046" : "40045", playing ? "40045" : "40046", "40060", "40048", "40058" }, steps);
                // A 1300 ms hold repeats at 500 and 1000 ms, which gives two at most.
                Assert.InRange(commands.Count(c => c == "40060"), 1, 2);   // every 500 ms from 500 ms on
                Assert.InRange(commands.Count(c => c == "40058"), 2, 5);   // at once, then every 100 ms from 500 ms on
            }
        }

        [Fact]
        public void WinDvdIsFoundThroughTheFileDialogThenPlaysSeeksAndSkips()
        {
            // The saved path does not exist, so the first press asks to search for the program.
            using (var run = new AirClickRun(true, WithExec("WinDVD", "/nowhere/WinDVD.exe")))
            {
                Assert.True(run.Ready());
                run.Remote("play:100");
                Assert.True(AirClickRun.WaitFor(() => !UiThread.WindowOnScreen("Could Not Find Application").IsEmpty, 5000));
                AirClickRun.Run("xdotool", "key Return");   // Yes, search for it
                Assert.True(AirClickRun.WaitFor(() => !UiThread.WindowOnScreen("Open").IsEmpty, 5000));
                Thread.Sleep(500);
                // The full path is typed into the Open dialog's file name box, with a 20 ms gap
                // between keys.
                AirClickRun.Run("xdotool", "type --delay 20 " + Path.Combine(StandIn.Programs, "WinDVD.exe"));
                AirClickRun.Run("xdotool", "key Return");
                Started(run, "WinDVD");
                Assert.Contains("<WinDVDExec>" + Path.Combine(StandIn.Programs, "WinDVD.exe") + "</WinDVDExec>", File.ReadAllText(run.SettingsFile));
                run.Remote("play:100", "none:100", "back:700", "none:100", "forward:700", "none:100", "back:100", "none:100", "volup:100");
                Thread.Sleep(300);
                string P = "WinDVDClass: WM_APPCOMMAND MEDIA_PLAY_PAUSE", R = "WinDVDClass: WM_APPCOMMAND MEDIA_REWIND",
                    F = "WinDVDClass: WM_APPCOMMAND MEDIA_FAST_FORWARD";
                Assert.Equal(new[] { P, R, R, P, F, F, P, "WinDVDClass: WM_APPCOMMAND MEDIA_PREVIOUSTRACK",
                    "WinDVDClass: WM_APPCOMMAND VOLUME_UP" }, Said(run, "WinDVDClass:"));
            }
        }

        [Fact]
        public void WindowsMediaPlayerIsStartedByNameThenPlaysSeeksSkipsAndSetsVolume()
        {
            using (var run = new AirClickRun(true, ProgramMenu.Selected("Windows Media Player"), PathWithPrograms))
            {
                Assert.True(run.Ready());
                run.Remote("play:100");
                Started(run, "Windows Media Player");
                run.Remote("play:100", "none:100", "back:700", "none:100", "forward:100", "none:100", "volup:100", "none:100", "voldown:100");
                Thread.Sleep(300);
                Assert.Equal(new[] { "WMPlayerApp: WM_APPCOMMAND MEDIA_PLAY_PAUSE", "WMPlayerApp: WM_APPCOMMAND MEDIA_REWIND",
                    "WMPlayerApp: WM_APPCOMMAND MEDIA_REWIND", "WMPlayerApp: WM_APPCOMMAND MEDIA_NEXTTRACK",
                    "WMPlayerApp: WM_COMMAND 18815", "WMPlayerApp: WM_COMMAND 18816" }, Said(run, "WMPlayerApp:"));
                // Windows Media Player's volume goes through WM_COMMAND, and the OSD is left
                // showing the last step.
                Assert.True(UiThread.OsdShows(UiThread.OsdSize("Windows Media Player\nVolume Down", true, false), 3000));
            }
        }

        [Fact]
        public void FindExecTakesTheSavedPathWhileItExistsThenTheDefaultAndSavesIt()
        {
            string dir = Path.Combine(Path.GetTempPath(), "airclick-findexec-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string saved = Path.Combine(dir, "saved.exe"), fallback = Path.Combine(dir, "default.exe");
            File.WriteAllText(saved, "");
            File.WriteAllText(fallback, "");
            UiThread.Invoke(() =>
            {
                // This runs in the test process and points the static settings at the temp folder
                // instead of the program's own.
                ACMainForm.ACSettings = new Settings.SettingsManager("AirClick", "Settings", dir);
                var plugins = new PluginCollection(Path.Combine(AirClickRun.ProgramDir, "Plugins"), ".acp");
                plugins.Load();
                Plugin winamp = null;
                for (int i = 0; i < plugins.Count; i++)
                    if (plugins[i].Name == "Winamp") winamp = plugins[i];
                // FindExec is not public, so it is reached by reflection through its single string
                // parameter.
                MethodInfo findExec = typeof(Plugin).GetMethod("FindExec", BindingFlags.NonPublic | BindingFlags.Instance,
                    null, new[] { typeof(string) }, null);
                var category = ACMainForm.ACSettings.AddCategory("PluginExec");
                ACMainForm.ACSettings.SetSetting("WinampExec", saved, category);
                Assert.Equal(saved, findExec.Invoke(winamp, new object[] { fallback }));
                File.Delete(saved);
                // Once the saved file is gone, the fallback is returned and also written over the
                // saved setting.
                Assert.Equal(fallback, findExec.Invoke(winamp, new object[] { fallback }));
                Assert.Equal(fallback, ACMainForm.ACSettings.GetSetting("WinampExec", category));
            });
        }
    }
}
