using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace AirClick.Tests
{
    /// <summary>A Windows Forms thread with its message loop, as the program's own, for in-process tests.</summary>
    public sealed class UiThread : IDisposable
    {
        private Form Invoker;
        private readonly Thread Thread;

        public UiThread()
        {
            var ready = new ManualResetEvent(false);
            Thread = new Thread(() =>
            {
                Invoker = new Form();
                IntPtr handle = Invoker.Handle;
                ready.Set();
                Application.Run();
            });
            Thread.SetApartmentState(ApartmentState.STA);
            Thread.Start();
            ready.WaitOne();
        }

        public void Invoke(Action action)
        {
            Invoker.Invoke(action);
        }

        public void Dispose()
        {
            Invoker.BeginInvoke((Action)Application.ExitThread);
            Thread.Join(10000);
        }

        /// <summary>The named X window's place on the screen, or an empty one when it is not viewable.</summary>
        public static Rectangle WindowOnScreen(string name)
        {
            string info = AirClickRun.Run("xwininfo", "-name \"" + name + "\"");
            if (!info.Contains("IsViewable")) return Rectangle.Empty;
            Func<string, int> value = label => int.Parse(Regex.Match(info, label + @":\s+(-?\d+)").Groups[1].Value);
            return new Rectangle(value("Absolute upper-left X"), value("Absolute upper-left Y"), value("Width"), value("Height"));
        }

        /// <summary>The brightest red, green or blue value in that part of the screen.</summary>
        public static int Brightest(Rectangle area)
        {
            using (var shot = new Bitmap(area.Width, area.Height))
            {
                using (var g = Graphics.FromImage(shot)) g.CopyFromScreen(area.Location, Point.Empty, area.Size);
                int brightest = 0;
                for (int y = 0; y < area.Height; y++)
                    for (int x = 0; x < area.Width; x++)
                    {
                        Color c = shot.GetPixel(x, y);
                        brightest = Math.Max(brightest, Math.Max(c.R, Math.Max(c.G, c.B)));
                    }
                return brightest;
            }
        }
    }
}
