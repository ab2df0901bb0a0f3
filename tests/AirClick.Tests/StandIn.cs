using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace AirClick.Tests
{
    /// <summary>A stand-in program from stubs/apps, started as its plug-in starts it, and what it printed.</summary>
    public sealed class StandIn : IDisposable
    {
        public static readonly string Programs = Path.Combine(AirClickRun.Root, "stubs/apps/programs");
        private readonly Process Process;
        private readonly List<string> Output = new List<string>();

        public StandIn(string program)
        {
            var start = new ProcessStartInfo(Path.Combine(AirClickRun.Root, "stubs/apps/bin/standin"), program);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            Process = Process.Start(start);
            Process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (Output) Output.Add(e.Data); };
            Process.BeginOutputReadLine();
        }

        public string[] Lines()
        {
            lock (Output) return Output.ToArray();
        }

        /// <summary>Whether it ends within the time; then all it printed has been read.</summary>
        public bool Exited(int milliseconds)
        {
            if (!Process.WaitForExit(milliseconds)) return false;
            Process.WaitForExit();
            return true;
        }

        public void Dispose()
        {
            if (!Process.HasExited) Process.Kill();
            Process.WaitForExit(5000);
        }
    }
}
