using System.IO;
using System.Linq;
using Xunit;

namespace AirClick.Tests
{
    public class PluginTests
    {
        public PluginTests()
        {
            AirClickRun.UseProgramAssemblies();
        }

        [Fact]
        public void TheProgramLoadsAllEightPluginsFromItsPluginsFolder()
        {
            // Both sides are sorted because this checks which plug-ins load, not the menu order.
            var names = ProgramMenu.Names().OrderBy(n => n);
            Assert.Equal(new[] { "Internet Explorer", "iTunes", "PowerDVD", "PowerPoint", "SendKeys",
                "Windows Media Player", "Winamp", "WinDVD" }.OrderBy(n => n), names);
            int withoutExtension = 0;
            UiThread.Invoke(() =>
            {
                // Loaded again with no extension, so every file in the folder is tried. Eight here
                // as well means that no file besides the eight named plug-ins loads.
                var plugins = new PluginCollection(Path.Combine(AirClickRun.ProgramDir, "Plugins"));   // every file tried
                plugins.Load();
                withoutExtension = plugins.Count;
            });
            Assert.Equal(8, withoutExtension);
        }
    }
}
