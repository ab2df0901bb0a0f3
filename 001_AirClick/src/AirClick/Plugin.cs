using System;
using System.IO;
using System.Windows.Forms;

namespace AirClick
{
    /// <summary>
    /// A plugin class that allows the remote to control other software.
    /// </summary>
    public abstract class Plugin
    {

        public abstract string Name
        {
            get;
        }

        public abstract string Description
        {
            get;
        }

        public abstract string Author
        {
            get;
        }

        public abstract string Version
        {
            get;
        }

        //path to the executable
        public abstract string Executable
        {
            get;
        }

        //buttons!
        public const byte play = 1;
        /// <summary>
        /// Each button has its own bit (play 1, volup 2, voldown 4, forward 8, back 16), so buttons
        /// can be OR-ed into one byte and none of them is 0.
        /// </summary>
        public const byte back = (1 << 4);
        public const byte forward = (1 << 3);
        public const byte volup = (1 << 1);
        public const byte voldown = (1 << 2);
        public const byte none = 0;


        /// <summary>
        /// Notification of remote events!
        /// </summary>
        public abstract void Notify(int ID);

        /// <summary>
        /// Adds a button to AirClick
        /// </summary>
        /// <param name="aButton">Button to add</param>
        /// <returns>true if successful</returns>
        protected bool AddButton(Button aButton)
        {
            return PluginButtons.Add(aButton);
        }

        /// <summary>
        /// Returns the same collection that AddButton fills.
        /// </summary>
        internal ButtonCollection Buttons { get { return PluginButtons; } }

        /// <summary>
        /// Finds the required executable
        /// </summary>
        protected string FindExec(string defaultPath)
        {
            // Saved paths live in the "PluginExec" category under Name + "Exec", so two plugins
            // with the same Name share one stored path.
            Settings.Category category = ACMainForm.ACSettings.AddCategory("PluginExec");
            //check to see if we've saved the Exec for this plugin before
            string setting = ACMainForm.ACSettings.GetSetting(Name + "Exec", category);
            // A stored path whose file no longer exists is not cleared. Lookup falls through to
            // the default path and then to the user, and the setting is overwritten only when one
            // of those succeeds.
            if (setting != null)
            {
                FileInfo pluginFile = new FileInfo(setting);
                if (pluginFile.Exists)
                {
                    return setting; //staring setting correct!
                }
            }
            //path doesn't exist, try default one
            if (defaultPath != null)
            {
                FileInfo execFile = new FileInfo(defaultPath);
                // Saving an existing default means later calls return it straight from the stored
                // setting.
                if (execFile.Exists)
                {
                    //progress!
                    ACMainForm.ACSettings.SetSetting(Name + "Exec", defaultPath, category);
                    return defaultPath;
                }
            }
            //Ask user to fix it
            DialogResult result = MessageBox.Show("Could not start " + Name + ". Would you like to search for it?", "Could Not Find Application", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
            // Callers must handle null. It is returned when the user declines here or cancels the
            // file dialog, and nothing is saved in either case.
            if (result == DialogResult.No) return null;
            //User wants to fix it!
            using (OpenFileDialog dlgOpenFile = new OpenFileDialog())
            {
                // Set the initial dir to ProgramFiles
                dlgOpenFile.InitialDirectory = System.Environment.GetEnvironmentVariable("ProgramFiles");

                // Set filter options and filter index.
                dlgOpenFile.Filter = "Executable files (*.exe)|*.exe";
                dlgOpenFile.FilterIndex = 2;

                // Restores the process's current directory after the dialog closes, so browsing
                // does not change later relative paths.
                dlgOpenFile.RestoreDirectory = true;

                if (dlgOpenFile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    ACMainForm.ACSettings.SetSetting(Name + "Exec", dlgOpenFile.FileName, category);
                    return dlgOpenFile.FileName;
                }
            }
            return null; //couldn't find Exec
        }

        //with no default
        protected string FindExec()
        {
            return FindExec(null);
        }

        #region IDisposable Members

        /// <summary>
        /// Does nothing by default; plugins that hold resources override it.
        /// </summary>
        public virtual void Dispose()
        {
        }

        #endregion
        /// <summary>
        /// Collection of buttons to be added to main form
        /// </summary>
        private ButtonCollection PluginButtons = new ButtonCollection();
    }
}
