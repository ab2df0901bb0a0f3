using System;
using System.Reflection;
using System.IO;
using System.Collections;

namespace AirClick
{
    /// <summary>
    /// Creates a plugin collection.
    /// </summary>
    internal class PluginCollection
    {
        private string PluginsPath;
        private string PluginsExt;
        private ArrayList ArrayOfPlugins;

        /// <summary>
        /// Relative to the current working directory, which may differ from the executable's
        /// folder.
        /// </summary>
        public PluginCollection(): this(Directory.GetCurrentDirectory() + @"\Plugins")
        {}

        public PluginCollection(string PluginsPath)
            : this(PluginsPath, "")
        { }
        
        public PluginCollection(string PluginsPath, string PluginsExt)
        {
            ArrayOfPlugins = new ArrayList();
            Path = PluginsPath;
            Extension = PluginsExt;
        }

        /// <summary>
        /// Gets and sets the Plugins Path to load
        /// </summary>
        public string Path
        {
            set
            {
                // A path that does not exist is ignored and the previous one kept. If the first
                // path is missing, PluginsPath stays null and Load does nothing.
                if (Directory.Exists(value))
                {
                    PluginsPath = value;
                }
            }
            get { return PluginsPath; }
        }
        /// <summary>
        /// Sets or gets the file extension for the plugins
        /// </summary>
        public string Extension
        {
            set
            {
                // An empty extension stays empty, so that every file in the path is tried.
                if (value == "" || value.StartsWith("."))
                {
                    PluginsExt = value;
                }
                else
                {
                    // "dll" becomes ".dll".
                    PluginsExt = value.Insert(0, ".");
                }
            }
            get { return PluginsExt; }
        }
        /// <summary>
        /// The number of plugins loaded
        /// </summary>
        public int Count
        {
            get { return ArrayOfPlugins.Count; }
        }
        /// <summary>
        /// Loads all the plugins found in the plugin path.
        /// </summary>
        public void Load()
        {
            if (PluginsPath != null)
            {
                // With an empty extension the pattern is "*", so every file in the folder and all
                // its subfolders is tried.
                string[] files = Directory.GetFiles(PluginsPath, "*" + PluginsExt, SearchOption.AllDirectories);

                for (int i = 0; i < files.Length; i++)
                {
                    // A file that fails to load, or whose plugin construction throws, is skipped
                    // silently. All of that assembly's plugins are lost, because they are
                    // collected before any are added.
                    try
                    {
                        Assembly plugin = Assembly.LoadFile(files[i]);
                        Plugin[] plugins = extractPlugin(plugin);
                        for (int j = 0; j < plugins.Length; j++)
                        {
                            ArrayOfPlugins.Add(plugins[j]);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }
        /// <summary>
        /// Loads all the plugins found in the plugin path with the specified extension
        /// </summary>
        /// <param name="PluginsPath">The path to look for plugins in</param>
        /// <param name="PluginsExt">The file extension for plugins</param>
        public void Load(string PluginsPath, string PluginsExt)
        {
            Path = PluginsPath;
            Extension = PluginsExt;
            // Load appends, so loading the same path twice gives duplicate plugin instances unless
            // Clear is called first.
            Load();
        }
        /// <summary>
        /// Removes all loaded plugins.
        /// </summary>
        public void Clear()
        {
            foreach (Plugin plugin in ArrayOfPlugins)
            {
                // The plugins are disposed, so instances obtained through the indexer must not be
                // used afterwards.
                plugin.Dispose();
            }
            ArrayOfPlugins.Clear();
        }
        /// <summary>
        /// Extracts plugins from configured DLL's
        /// </summary>
        /// <param name="anAssembly"></param>
        /// <returns>The array of plugins loaded</returns>
        private Plugin[] extractPlugin(Assembly anAssembly)
        {
            ArrayList ExtractedPlugins = new ArrayList();
            Plugin ePlugin;
            foreach (Type eType in anAssembly.GetTypes())
            {
                // Only direct subclasses of Plugin are taken. Each needs a parameterless
                // constructor for Activator.CreateInstance.
                if (eType.BaseType == typeof(Plugin))
                {
                    ePlugin = ((Plugin)Activator.CreateInstance(eType));
                    ExtractedPlugins.Add(ePlugin);
                }
            }
            return (Plugin[])ExtractedPlugins.ToArray(typeof(Plugin));
        }
        /// <summary>
        /// Gets one of the loaded plugins by index
        /// </summary>
        /// <param name="index">The index of the plugin</param>
        /// <returns>The plugin at the provided index.</returns>
        public Plugin this[int index]
        {
            get { return (Plugin)ArrayOfPlugins[index]; }
        }
        /// <summary>
        /// Clears the plugins from memory.
        /// </summary>
        public void Dispose()
        {
            Clear();
        }
    }
}
