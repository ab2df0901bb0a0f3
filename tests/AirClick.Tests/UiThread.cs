using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace AirClick.Tests
{
    /// <summary>
    /// The one Windows Forms thread with its message loop, as the program's own, on which the
    /// in-process tests create forms (Mono's Windows Forms hangs when several threads do).
    /// </summary>
    public static class UiThread
    {
        private static Form Invoker;

        public static void Invoke(Action action)
        {
            lock (typeof(UiThread))
                if (Invoker == null)
                {
                    var ready = new ManualResetEvent(false);
                    var thread = new Thread(() =>
                    {
                        Invoker = new Form();
                        IntPtr handle = Invoker.Handle;
                        ready.Set();
                        Application.Run();
                    });
                    thread.IsBackground = true;
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();
                    ready.WaitOne();
                }
            Invoker.Invoke(action);
        }

        /// <summary>The named X window's place on the screen, or an empty one when it is not viewable.</summary>
        public static Rectangle WindowOnScreen(string name)
        {
            string[] ids = AirClickRun.Run("xdotool", "search --onlyvisible --name \"^" + name + "$\"").Split('\n');
            string info = ids[0] == "" ? "" : AirClickRun.Run("xwininfo", "-id " + ids[0]);
            if (!info.Contains("IsViewable")) return Rectangle.Empty;
            Func<string, int> value = label => int.Parse(Regex.Match(info, label + @":\s+(-?\d+)").Groups[1].Value);
            return new Rectangle(value("Absolute upper-left X"), value("Absolute upper-left Y"), value("Width"), value("Height"));
        }

        [DllImport("libX11.so.6")] private static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11.so.6")] private static extern IntPtr XDefaultRootWindow(IntPtr display);
        [DllImport("libX11.so.6")] private static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
        [DllImport("libX11.so.6")] private static extern int XChangeProperty(IntPtr display, IntPtr window, IntPtr property,
            IntPtr type, int format, int mode, ref IntPtr data, int elements);
        [DllImport("libX11.so.6")] private static extern int XCloseDisplay(IntPtr display);

        /// <summary>
        /// Makes the named window the active one, as a window manager does when the user picks it
        /// (the display has none): _NET_ACTIVE_WINDOW on the root window, where Mono looks for it.
        /// </summary>
        public static void Activate(string name)
        {
            IntPtr window = (IntPtr)long.Parse(AirClickRun.Run("xdotool", "search --onlyvisible --name \"^" + name + "$\"").Split('\n')[0]);
            IntPtr display = XOpenDisplay(IntPtr.Zero);
            XChangeProperty(display, XDefaultRootWindow(display), XInternAtom(display, "_NET_ACTIVE_WINDOW", false),
                (IntPtr)33 /* XA_WINDOW */, 32, 0 /* PropModeReplace */, ref window, 1);
            XCloseDisplay(display);
        }

        /// <summary>
        /// The OSD's size for a message, as the OSD works it out: the widest element and the
        /// elements' heights, with the text's shadow, padding and gaps (the picture placeholders are 48 square).
        /// </summary>
        public static Size OsdSize(string text, bool picture, bool bar)
        {
            Size measured;
            using (var g = Graphics.FromImage(new Bitmap(1, 1)))
                measured = Size.Round(g.MeasureString(text, new Font("Arial", 30, FontStyle.Bold, GraphicsUnit.Pixel)));
            int width = Math.Max(Math.Max(measured.Width + 2, picture ? 48 : 0), bar ? 150 + 2 : 0) + 2 * 10;
            int elements = 1 + (picture ? 1 : 0) + (bar ? 1 : 0);
            int height = measured.Height + 2 + (picture ? 48 : 0) + (bar ? 15 + 2 : 0) + 2 * 15 + (elements - 1) * 5;
            return new Size(width, height);
        }

        /// <summary>Whether the OSD shows a message of that size at the centre of the screen within the time.</summary>
        public static bool OsdShows(Size size, int milliseconds)
        {
            var centred = new Rectangle(new Point(1024 / 2 - size.Width / 2, 768 / 2 - size.Height / 2), size);
            return AirClickRun.WaitFor(() => WindowOnScreen("AirClick Display") == centred, milliseconds);
        }

        /// <summary>
        /// How many pixels of the OSD's progress bar are filled, for a message with text, picture
        /// and bar shown at full opacity: the bar is 150 wide, centred, 32 above the OSD's bottom.
        /// </summary>
        public static int OsdBarFill(string text)
        {
            Size size = OsdSize(text, true, true);
            var row = new Rectangle(1024 / 2 - size.Width / 2 + size.Width / 2 - 75 + 1, 768 / 2 - size.Height / 2 + size.Height - 32 + 7, 149, 1);
            Thread.Sleep(400);
            int filled = 1;
            for (int x = 0; x < row.Width; x++)
                if (Brightest(new Rectangle(row.X + x, row.Y, 1, 1)) > 200) filled++;
            return filled;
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
