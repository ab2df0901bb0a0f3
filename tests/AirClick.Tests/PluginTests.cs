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
            var plugins = new PluginCollection(Path.Combine(AirClickRun.ProgramDir, "Plugins"), ".acp");
            plugins.Load();
            var names = Enumerable.Range(0, plugins.Count).Select(i => plugins[i].Name).OrderBy(n => n);
            Assert.Equal(new[] { "Internet Explorer", "iTunes", "PowerDVD", "PowerPoint", "SendKeys",
                "Windows Media Player", "Winamp", "WinDVD" }.OrderBy(n => n), names);
        }
    }
}
