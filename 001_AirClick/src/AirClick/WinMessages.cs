using System;
using System.Runtime.InteropServices;

namespace AirClick
{
    /// <summary>
    /// Sends window messages to another program's window. The window is looked up each time
    /// it is used, so a program started later is found.
    /// </summary>
    public class WinMessages
    {
        private const int WM_USER = 0x0400;
        private const int WM_COMMAND = 0x0111;
        private const int WM_SYSCOMMAND = 0x0112;
        private const int WM_HSCROLL = 0x0114;
        private const int WM_VSCROLL = 0x0115;
        private const int WM_APPCOMMAND = 0x0319;

        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        private static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);
        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        private string ClassName;
        private string WindowName;
        private WinMessages Parent;

        public WinMessages(string className) : this(className, null) { }

        public WinMessages(string className, string windowName)
        {
            ClassName = className;
            WindowName = windowName;
        }

        private WinMessages(WinMessages parent, string className) : this(className, null)
        {
            Parent = parent;
        }

        /// <summary>The child window of the given class, looked up in this window when used.</summary>
        public WinMessages findChild(string className)
        {
            return new WinMessages(this, className);
        }

        /// <summary>The window's handle now, or zero when there is no such window.</summary>
        private IntPtr Handle
        {
            get
            {
                if (Parent == null) return FindWindow(ClassName, WindowName);
                IntPtr parent = Parent.Handle;
                if (parent == IntPtr.Zero) return IntPtr.Zero;
                return FindWindowEx(parent, IntPtr.Zero, ClassName, WindowName);
            }
        }

        public bool WindowOpen
        {
            get { return Handle != IntPtr.Zero; }
        }

        public void SendAPPCOMMAND(APPCOMMAND command)
        {
            int lParam = (((int)command | (int)DEVICE.KEY) << 16) | (int)KEYSTATE.NONE;
            Send(WM_APPCOMMAND, 0, lParam);
        }

        public void SendCOMMAND(int id)
        {
            Send(WM_COMMAND, id, 0);
        }

        /// <summary>Sends WM_USER and returns the window's answer.</summary>
        public int SendUSER(int wParam, int lParam)
        {
            return Send(WM_USER, wParam, lParam);
        }

        public void SendSYSCOMMAND(SYSCOMMAND command)
        {
            Send(WM_SYSCOMMAND, (int)command, 0);
        }

        /// <summary>
        /// Up and Left send the SB_ code (int)type, Down and Right the next one: SB_LINEUP 0 and
        /// SB_LINEDOWN 1, SB_PAGEUP 2 and SB_PAGEDOWN 3, SB_TOP 6 and SB_BOTTOM 7.
        /// </summary>
        public void SendSCROLL(ScrollDirection direction, ScrollType type)
        {
            int code = (int)type;
            if (direction == ScrollDirection.Down || direction == ScrollDirection.Right) code++;
            if (direction == ScrollDirection.Up || direction == ScrollDirection.Down)
                Send(WM_VSCROLL, code, 0);
            else
                Send(WM_HSCROLL, code, 0);
        }

        private int Send(int msg, int wParam, int lParam)
        {
            return (int)SendMessage(Handle, msg, (IntPtr)wParam, (IntPtr)lParam);
        }
    }
}
