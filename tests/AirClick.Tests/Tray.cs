using System;
using System.Diagnostics;
using System.Drawing;

namespace AirClick.Tests
{
    /// <summary>A system tray on the test display (trayer), where the program's icon docks.</summary>
    public static class Tray
    {
        public static readonly Color Connected = Color.FromArgb(0, 205, 0);
        public static readonly Color Disconnected = Color.FromArgb(205, 0, 0);
        public static readonly Color Receiving = Color.FromArgb(255, 215, 0);
        private static Process Trayer;

        public static void Ensure()
        {
            if (Trayer != null && !Trayer.HasExited) return;
            Trayer = Process.Start(new ProcessStartInfo("trayer",
                "--edge bottom --align right --widthtype pixel --width 120 --height 32") { UseShellExecute = false });
            AirClickRun.WaitFor(() => !UiThread.WindowOnScreen("panel").IsEmpty, 5000);
        }

        /// <summary>The colour of the icon in the tray (the placeholder icons are plain colours), or Empty.</summary>
        public static Color IconColour()
        {
            foreach (Color c in new[] { Connected, Disconnected, Receiving })
                if (Find(c) != Point.Empty) return c;
            return Color.Empty;
        }

        /// <summary>The middle of the program's icon in the tray.</summary>
        public static Point Icon()
        {
            foreach (Color c in new[] { Connected, Disconnected, Receiving })
            {
                Point p = Find(c);
                if (p != Point.Empty) return p;
            }
            throw new InvalidOperationException("no AirClick icon in the tray");
        }

        /// <summary>Opens the icon's menu with a click of the mouse button and picks an item with the keys, as a user does.</summary>
        public static void ChooseFromMenu(string keys, int mouseButton = 3)
        {
            Point icon = Icon();
            AirClickRun.Run("xdotool", "mousemove " + icon.X + " " + icon.Y + " click " + mouseButton);
            System.Threading.Thread.Sleep(1000);
            AirClickRun.Run("xdotool", "key " + keys);
        }

        private static Point Find(Color colour)
        {
            Rectangle panel = UiThread.WindowOnScreen("panel");
            if (panel.IsEmpty) return Point.Empty;
            using (var shot = new Bitmap(panel.Width, panel.Height))
            {
                using (var g = Graphics.FromImage(shot)) g.CopyFromScreen(panel.Location, Point.Empty, panel.Size);
                for (int y = 0; y < panel.Height; y++)
                    for (int x = 0; x < panel.Width; x++)
                        if (shot.GetPixel(x, y).ToArgb() == colour.ToArgb())
                            return new Point(panel.X + x + 4, panel.Y + y + 4);
            }
            return Point.Empty;
        }
    }
}
