using System;
using System.IO;
using Xunit;

namespace AirClick.Tests
{
    /// <summary>The SettingsManager rules that Settings.xml rests on: categories, their values and bools.</summary>
    public class SettingsTests
    {
        public SettingsTests()
        {
            AirClickRun.UseProgramAssemblies();
        }

        [Fact]
        public void CategoriesValuesAndBoolsStayUnderTheirOwnParent()
        {
            string dir = Path.Combine(Path.GetTempPath(), "airclick-settings-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // PluginExec exists only under Other, and AirClick is empty. Lookups must stay under
            // AirClick's own element.
            File.WriteAllText(Path.Combine(dir, "Settings.xml"), "<?xml version=\"1.0\" encoding=\"utf-8\"?><Settings>"
                + "<Other><PluginExec><iTunesExec>/other/iTunes.exe</iTunesExec></PluginExec></Other><AirClick></AirClick></Settings>");
            try
            {
                var settings = new Settings.SettingsManager("AirClick", "Settings", dir);
                Assert.Null(settings.GetCategory("PluginExec"));   // only the other program has one
                var exec = settings.AddCategory("PluginExec");
                // The new PluginExec is empty: Other's iTunesExec must not show through.
                Assert.Null(settings.GetSetting("iTunesExec", exec));
                settings.SetSetting("Asked", true, exec);
                Assert.True(settings.GetBool("Asked", exec));

                var recent = settings.AddCategory("Recent");
                Assert.True(settings.AddValueToCat("/usr/bin/player", recent));
                Assert.True(settings.AddValueToCat("/usr/bin/play", recent));
                // A duplicate is refused and not added. "/usr/bin/play" counts as new even though
                // it is a prefix of "/usr/bin/player".
                Assert.False(settings.AddValueToCat("/usr/bin/play", recent));
                // Values come back in the order they were added.
                Assert.Equal(new[] { "/usr/bin/player", "/usr/bin/play" }, settings.GetCatValues(recent));
            }
            finally
            {
                // The true argument also deletes the folder's contents.
                Directory.Delete(dir, true);
            }
        }
    }
}
