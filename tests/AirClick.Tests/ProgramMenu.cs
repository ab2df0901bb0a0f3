using System.IO;

namespace AirClick.Tests
{
    /// <summary>
    /// The program's plug-ins as its tray menu lists them. No member's signature names a type of
    /// the program: Mono would look for its assembly while the tests are found, before
    /// AirClickRun.UseProgramAssemblies can show it where the program is, and not look again.
    /// </summary>
    public static class ProgramMenu
    {
        /// <summary>The plug-ins' names in the order the tray menu lists them: the order PluginCollection loads them.</summary>
        public static string[] Names()
        {
            string[] names = null;
            UiThread.Invoke(() =>
            {
                var plugins = new PluginCollection(Path.Combine(AirClickRun.ProgramDir, "Plugins"), ".acp");
                plugins.Load();
                names = new string[plugins.Count];
                for (int i = 0; i < names.Length; i++) names[i] = plugins[i].Name;
            });
            return names;
        }

        /// <summary>Settings that select the plug-in at this index of the tray menu.</summary>
        public static string Selected(int menuIndex)
        {
            string selected = null;
            UiThread.Invoke(() =>
            {
                var plugins = new PluginCollection(Path.Combine(AirClickRun.ProgramDir, "Plugins"), ".acp");
                plugins.Load();
                selected = plugins[menuIndex].Name + plugins[menuIndex].Version + plugins[menuIndex].Author;
            });
            return "<CheckForUpdates>False</CheckForUpdates><SelectedPlugin>" + selected + "</SelectedPlugin>";
        }

        public static string Selected(string name)
        {
            return Selected(System.Array.IndexOf(Names(), name));
        }

    }
}
