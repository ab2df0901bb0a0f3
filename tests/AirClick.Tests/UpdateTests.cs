using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace AirClick.Tests
{
    /// <summary>Check for Updates: the appcast feed, the update dialog, the download and what follows it.</summary>
    public class UpdateTests
    {
        public UpdateTests()
        {
            AirClickRun.UseProgramAssemblies();
            Tray.Ensure();
        }

        private static byte[] RandomBytes(int length)
        {
            var bytes = new byte[length];
            // Seeding with the length makes the bytes the same on every run for a given size, so a
            // content mismatch is reproducible.
            new Random(length).NextBytes(bytes);
            return bytes;
        }

        /// <summary>Saves to the path in the save dialog the download shows, as a user types it.</summary>
        private static void SaveAs(string path)
        {
            Assert.True(AirClickRun.WaitFor(() => !UiThread.WindowOnScreen("Save As").IsEmpty, 10000), "no save dialog");
            // The dialog can be on screen before it takes keystrokes; typing at once could lose
            // the start of the path.
            Thread.Sleep(500);
            AirClickRun.Run("xdotool", "type --delay 20 " + path);
            AirClickRun.Run("xdotool", "key Return");
        }

        [Fact]
        public void TheCheckAtStartDownloadsANewerVersionAndTheCheckBoxTurnsItOff()
        {
            byte[] update = RandomBytes(300000);
            using (var server = new FeedServer(FeedServer.ProgramPort))
            {
                server.Files["AirClick-2.1.0.zip"] = update;
                server.Feed(FeedServer.Rss(FeedServer.Channel("AirClick", FeedServer.Item("2.1.0", server.Url + "AirClick-2.1.0.zip", update.Length))));
                string saved, settings;
                using (var run = new AirClickRun(remote: false))
                {
                    saved = Path.Combine(run.Home, "update.zip");
                    Assert.True(AirClickRun.WaitFor(() => !UiThread.WindowOnScreen("Software Update").IsEmpty, 20000), "no update dialog");
                    AirClickRun.Run("xdotool", "key Tab space Return");   // "Don't check for updates at startup", then Download
                    SaveAs(saved);
                    // The file can exist while still being written, so the wait lasts until its
                    // bytes match what the server served.
                    Assert.True(AirClickRun.WaitFor(() => File.Exists(saved) && File.ReadAllBytes(saved).SequenceEqual(update), 10000));
                    Assert.True(UiThread.OsdShows(UiThread.OsdSize("Update Download Complete", false, false), 5000));
                    settings = run.SavedSettings();
                    Assert.Contains("<CheckForUpdates>False</CheckForUpdates>", settings);
                }
                // Requests is filled from the server's thread, so it is cleared under the same
                // lock. Only the second run's requests are left to check.
                lock (server.Requests) server.Requests.Clear();
                using (var run = new AirClickRun(remote: false, settings: settings))
                {
                    Assert.True(run.Ready());
                    // A check at start would have asked for the feed by now, so an empty list
                    // shows the saved False setting is honoured.
                    Thread.Sleep(2000);
                    Assert.Empty(server.Requests);
                }
            }
        }

        [Fact]
        public void ADownloadedExeIsStarted()
        {
            // A tiny program whose only effect is writing the marker file, so its appearance
            // proves the downloaded exe was started.
            string source = Path.Combine(Path.GetTempPath(), "airclick-setup.cs"), built = Path.ChangeExtension(source, ".exe");
            string marker = Path.Combine(Path.GetTempPath(), "airclick-setup-ran.txt");
            File.WriteAllText(source, "class Setup { static void Main() { System.IO.File.WriteAllText(@\"" + marker + "\", \"ran\"); } }");
            AirClickRun.Run("mcs", "-out:" + built + " " + source);
            // A marker left by an earlier run would pass the test without anything being started.
            File.Delete(marker);
            byte[] setup = File.ReadAllBytes(built);
            using (var server = new FeedServer(FeedServer.ProgramPort))
            using (var run = new AirClickRun(remote: false, settings: "<CheckForUpdates>False</CheckForUpdates>"))
            {
                server.Files["AirClickSetup.exe"] = setup;
                server.Feed(FeedServer.Rss(FeedServer.Channel("AirClick", FeedServer.Item("2.0.1", server.Url + "AirClickSetup.exe", setup.Length))));
                Assert.True(run.Ready());
                Tray.ChooseFromMenu("Down Down Down Return");   // Check for Updates
                Assert.True(AirClickRun.WaitFor(() => !UiThread.WindowOnScreen("Software Update").IsEmpty, 10000), "no update dialog");
                AirClickRun.Run("xdotool", "key Return");
                SaveAs(Path.Combine(run.Home, "AirClickSetup.exe"));
                Assert.True(AirClickRun.WaitFor(() => File.Exists(marker), 15000), "the downloaded setup did not run");
            }
        }

        [Fact]
        public void AFailedDownloadEndsAndTheUpdateIsOfferedAgain()
        {
            using (var server = new FeedServer(FeedServer.ProgramPort))
            using (var run = new AirClickRun(remote: false, settings: "<CheckForUpdates>False</CheckForUpdates>"))
            {
                // The server holds no file by this name, so the download fails.
                server.Feed(FeedServer.Rss(FeedServer.Channel("AirClick", FeedServer.Item("2.0.1", server.Url + "missing.zip", 10))));
                Assert.True(run.Ready());
                Tray.ChooseFromMenu("Down Down Down Return");   // Check for Updates
                Assert.True(AirClickRun.WaitFor(() => !UiThread.WindowOnScreen("Software Update").IsEmpty, 10000), "no update dialog");
                AirClickRun.Run("xdotool", "key Return");
                SaveAs(Path.Combine(run.Home, "missing.zip"));
                // Waiting for the request as well keeps a download that never started from passing
                // as one that ended.
                Assert.True(AirClickRun.WaitFor(() => server.Requests.Contains("missing.zip")
                    && UiThread.WindowOnScreen("Downloading Update").IsEmpty, 10000), "the download window stays");
                Tray.ChooseFromMenu("Down Down Down Return");
                Assert.True(AirClickRun.WaitFor(() => !UiThread.WindowOnScreen("Software Update").IsEmpty, 10000), "not offered again");
            }
        }

        [Fact]
        public void WithoutANewerVersionTheMenuShowsNoUpdates()
        {
            using (var server = new FeedServer(FeedServer.ProgramPort))
            using (var run = new AirClickRun(remote: false, settings: "<CheckForUpdates>False</CheckForUpdates>"))
            {
                // Neither item is newer than the running program, so the check ends in a message
                // instead of the dialog.
                server.Feed(FeedServer.Rss(FeedServer.Channel("AirClick", FeedServer.Item("2.0.0", server.Url + "same.zip", 1),
                    FeedServer.Item("1.9.0", server.Url + "older.zip", 1))));
                Assert.True(run.Ready());
                Tray.ChooseFromMenu("Down Down Down Return");   // Check for Updates
                Assert.True(UiThread.OsdShows(UiThread.OsdSize("No AirClick software updates found.", false, false), 5000));
                // The feed request shows the message followed a real check.
                Assert.Contains("appcast.xml", server.Requests);
            }
        }

        [Fact]
        public void ANewerVersionWithoutALengthIsOfferedAtStart()
        {
            using (var server = new FeedServer(FeedServer.ProgramPort))
            {
                // The feed comes from a data file whose newer item has no length.
                server.Files["appcast.xml"] = File.ReadAllBytes(Path.Combine(AirClickRun.Root, "tests", "data", "appcast-nolength.xml"));
                using (var run = new AirClickRun(remote: false))
                {
                    Assert.True(AirClickRun.WaitFor(() => !UiThread.WindowOnScreen("Software Update").IsEmpty, 20000), "no update dialog");
                    AirClickRun.Run("xdotool", "key Escape");   // Later
                    Assert.True(run.Ready());
                    Assert.Equal(Tray.Disconnected, Tray.IconColour());
                }
            }
        }

        [Fact]
        public void OnlyANewerVersionInTheProgramsChannelIsAnUpdate()
        {
            using (var server = new FeedServer(18047))
            {
                string feed = server.Url + "appcast.xml";
                server.Feed(FeedServer.Rss(FeedServer.Channel("Beta", FeedServer.Item("9.0.0", server.Url + "beta.zip", 1)),
                    FeedServer.Channel("AirClick", FeedServer.Item("2.0.0", server.Url + "same.zip", 1), FeedServer.Item("1.9.9", server.Url + "older.zip", 1))));
                Assert.False(new Appcasting.Appcast(feed, "AirClick", "2.0.0").MoreRecent);
                Assert.True(new Appcasting.Appcast(feed, "Beta", "2.0.0").MoreRecent);
                // Nothing answers on port 1: an unreachable feed gives no update and a null
                // MostRecent, with no exception.
                Assert.False(new Appcasting.Appcast("http://127.0.0.1:1/appcast.xml", "AirClick", "2.0.0").MoreRecent);
                Assert.True(new Appcasting.Appcast("http://127.0.0.1:1/appcast.xml", "AirClick", "2.0.0").MostRecent == null);
                Assert.Equal("9.0.0", new Appcasting.Appcast(feed, null, "2.0.0").MostRecent.ToString());   // no channel: all of them

                // The items are out of order, so MostRecent must pick the highest version, not the
                // last or first item.
                server.Feed(FeedServer.Rss(FeedServer.Channel("AirClick", FeedServer.Item("2.0.1", server.Url + "a.zip", 10),
                    FeedServer.Item("2.1.0", server.Url + "b.zip", 20), FeedServer.Item("2.0.5", server.Url + "c.zip", 30))));
                var appcast = new Appcasting.Appcast(feed, "AirClick", "2.0.0");
                Assert.True(appcast.MoreRecent);
                Assert.Equal("2.1.0", appcast.MostRecent.ToString());
                Assert.Equal(server.Url + "b.zip", appcast.MostRecent.Location);
                Assert.Equal(20u, appcast.MostRecent.Size);
            }
        }

        [Fact]
        public void VersionsCompareAsDottedNumbersWithAlphaAndBetaBuildsBeforeTheirRelease()
        {
            using (var server = new FeedServer(18047))
            {
                Func<string, string, bool> newer = (current, offered) =>
                {
                    server.Feed(FeedServer.Rss(FeedServer.Channel("AirClick", FeedServer.Item(offered, server.Url + "u.zip", 1))));
                    return new Appcasting.Appcast(server.Url + "appcast.xml", "AirClick", current).MoreRecent;
                };
                Assert.True(newer("2.0.0", "2.0.0.1"));
                Assert.False(newer("2.0.0", "2.0"));
                Assert.False(newer("2.0", "2.0.0.0"));
                Assert.True(newer("2.0", "2.0.0.1"));
                Assert.True(newer("9.0", "10.0"));
                Assert.False(newer("2.1", "2.0.9"));
                // A beta of a later release is still newer than the earlier release.
                Assert.True(newer("2.0", "2.1b1"));
                // A beta comes before its own release, so "2.0b3" is older than "2.0".
                Assert.False(newer("2.0", "2.0b3"));
                Assert.True(newer("2.0b3", "2.0"));
                Assert.True(newer("2.0b1", "2.0b2"));
                // Alpha builds come before beta builds of the same release.
                Assert.True(newer("2.0a9", "2.0b1"));
                Assert.False(newer("2.0b1", "2.0a9"));
            }
        }

        [Fact]
        public void DownloadSizesAreShownInTheLargestUnitWithTheGivenDecimals()
        {
            Assert.Equal("500 bytes", Appcasting.Downloader.FormatBytes(500, 2));
            // The unit only changes above 1024: 1024 stays in bytes and 1048576 stays 1024 KB.
            Assert.Equal("1024 bytes", Appcasting.Downloader.FormatBytes(1024, 2));
            Assert.Equal("1.5 KB", Appcasting.Downloader.FormatBytes(1536, 2));
            Assert.Equal("1024 KB", Appcasting.Downloader.FormatBytes(1048576, 2));
            // Extra decimals are cut, not rounded: 300000 / 1024 = 292.96875 gives "292.96", and
            // 123456789 / 1048576 = 117.737... gives "117.73".
            Assert.Equal("292.96 KB", Appcasting.Downloader.FormatBytes(300000, 2));
            Assert.Equal("117.73 MB", Appcasting.Downloader.FormatBytes(123456789, 2));
            // With no decimals 1.5 KB is cut to "1 KB"; trailing zeros are dropped, as "1.5 KB"
            // shows.
            Assert.Equal("1 KB", Appcasting.Downloader.FormatBytes(1536, 0));
            Assert.Equal("2 GB", Appcasting.Downloader.FormatBytes(2147483648, 2));
        }
    }
}
