using System;
using System.Runtime.InteropServices;

namespace WinAPI
{
    /// <summary>
    /// Mouse clicks made through user32, as if the user clicked.
    /// </summary>
    internal static class Mouse
    {
        private const int MOUSEEVENTF_RIGHTDOWN = 0x0008;
        private const int MOUSEEVENTF_RIGHTUP = 0x0010;

        [DllImport("user32.dll")]
        private static extern void mouse_event(int dwFlags, int dx, int dy, int dwData, IntPtr dwExtraInfo);

        /// <summary>A right button click wherever the pointer is.</summary>
        public static void SendRightClick()
        {
            mouse_event(MOUSEEVENTF_RIGHTDOWN, 0, 0, 0, IntPtr.Zero);
            mouse_event(MOUSEEVENTF_RIGHTUP, 0, 0, 0, IntPtr.Zero);
        }
    }
}
