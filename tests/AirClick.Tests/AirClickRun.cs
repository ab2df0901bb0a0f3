using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace AirClick.Tests
{
    /// <summary>
    /// AirClick.exe started the way the README starts it, with its own home folder
    /// (Settings.xml lands in it) and, when asked, the stand-in remote on a FIFO.
    /// </summary>
    public sealed class AirClickRun : IDisposable
    {
        public static readonly string Root = FindRoot();
        public readonly string Home;
        public readonly string Fifo;
        public readonly Process Process;
        private readonly List<string> Output = new List<string>();

        /// <param name="settings">Settings.xml's AirClick elements before the start, if any.</param>
        /// <param name="environment">More of the program's environment, as NAME=value.</param>
        public AirClickRun(bool remote, string settings = null, params string[] environment)
        {
            Home = Path.Combine(Path.GetTempPath(), "airclick-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Home);
            if (settings != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
                File.WriteAllText(SettingsFile, "<?xml version=\"1.0\" encoding=\"utf-8\"?><Settings><AirClick>"
                    + settings + "</AirClick></Settings>");
            }
            var start = new ProcessStartInfo("mono", "--debug \"" + Path.Combine(ProgramDir, "AirClick.exe") + "\"");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            start.EnvironmentVariables["HOME"] = Home;
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(Home, ".config");
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["LD_LIBRARY_PATH"] = Path.Combine(Root, "stubs/win32/bin");
            foreach (string variable in environment)
                start.EnvironmentVariables[variable.Substring(0, variable.IndexOf('='))] = variable.Substring(variable.IndexOf('=') + 1);
            if (remote)
            {
                Fifo = Path.Combine(Home, "remote.fifo");
                Run("mkfifo", Fifo);
                start.EnvironmentVariables["AIRCLICK_REMOTE_FIFO"] = Fifo;
                start.EnvironmentVariables["AIRCLICK_REMOTE_VID"] = "77d";
                start.EnvironmentVariables["AIRCLICK_REMOTE_PID"] = "1016";
                start.EnvironmentVariables["AIRCLICK_REMOTE_VERSION"] = "107";
                start.EnvironmentVariables["AIRCLICK_REMOTE_REPORT_LENGTH"] = "9";
            }
            Process = Process.Start(start);
            Process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (Output) Output.Add(e.Data); };
            Process.ErrorDataReceived += (s, e) => { if (e.Data != null) Console.WriteLine(e.Data); };
            Process.BeginOutputReadLine();
            Process.BeginErrorReadLine();
        }

        public string SettingsFile
        {
            get { return Path.Combine(Home, ".config/SampleDevices/AirClick/Settings.xml"); }
        }

        /// <summary>The settings file's text once it holds the given text, else what it holds then.</summary>
        public string SettingsWith(string text)
        {
            string found = "";
            WaitFor(() => File.Exists(SettingsFile) && (found = File.ReadAllText(SettingsFile)).Contains(text), 20000);
            return found;
        }

        /// <summary>Settings.xml's AirClick elements now: what the next start is given.</summary>
        public string SavedSettings()
        {
            string text = File.ReadAllText(SettingsFile);
            int start = text.IndexOf("<AirClick>") + "<AirClick>".Length;
            return text.Substring(start, text.IndexOf("</AirClick>") - start);
        }

        /// <summary>What the program (and the COM stand-ins in it) printed so far.</summary>
        public string[] Lines()
        {
            lock (Output) return Output.ToArray();
        }

        /// <summary>Plays the steps on the stand-in remote (stubs/remote/remote) and waits until they are done.</summary>
        public void Remote(params string[] steps)
        {
            var start = new ProcessStartInfo(Path.Combine(Root, "stubs/remote/remote"), string.Join(" ", steps));
            start.UseShellExecute = false;
            start.EnvironmentVariables["AIRCLICK_REMOTE_FIFO"] = Fifo;
            start.EnvironmentVariables["AIRCLICK_REMOTE_REPORT_LENGTH"] = "9";
            using (var p = Process.Start(start)) p.WaitForExit();
        }

        /// <summary>Quits as a user does: the tray icon's menu (from a right click, or the given button), then its first item, Quit AirClick.</summary>
        public bool Quit(int mouseButton = 3)
        {
            Tray.ChooseFromMenu("Down Return", mouseButton);
            return Process.WaitForExit(10000);
        }

        /// <summary>
        /// Whether the program is up within 20 s: its main window is there (it handles the remote's
        /// reports from then on) and it holds the remote's FIFO open, when there is a remote.
        /// </summary>
        public bool Ready()
        {
            return WaitFor(() => (Fifo == null || HoldsOpen(Fifo)) && !UiThread.WindowOnScreen("AirClick").IsEmpty, 20000);
        }

        /// <summary>Whether the program holds the file open.</summary>
        public bool HoldsOpen(string path)
        {
            return !Process.HasExited && Run("ls", "-l /proc/" + Process.Id + "/fd").Contains(path);
        }

        /// <summary>
        /// Lets this process load AirClick.exe and what it references from the program's folder,
        /// as the program does. Call it before code that uses the program's types is compiled.
        /// </summary>
        public static void UseProgramAssemblies()
        {
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                string name = Path.Combine(ProgramDir, new AssemblyName(e.Name).Name);
                if (File.Exists(name + ".exe")) return Assembly.LoadFrom(name + ".exe");
                return File.Exists(name + ".dll") ? Assembly.LoadFrom(name + ".dll") : null;
            };
        }

        public static string ProgramDir
        {
            get { return Path.Combine(Root, "001_AirClick/bin"); }
        }

        public static bool WaitFor(Func<bool> condition, int milliseconds)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds) return false;
                Thread.Sleep(100);
            }
            return true;
        }

        public static string Run(string file, string arguments)
        {
            var start = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            using (var p = Process.Start(start))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        public void Dispose()
        {
            Run("pkill", "-P " + Process.Id);   // the programs it started
            if (!Process.HasExited) Process.Kill();
            Process.WaitForExit(10000);
            try { Directory.Delete(Home, true); } catch (IOException) { }
        }

        private static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "AirClick.sln"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }
    }
}
