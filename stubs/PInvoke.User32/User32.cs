// Stand-in for PInvoke.User32. Xvfb has no user32: SetParent, SetWindowLong and MoveWindow do the
// same work on X11, where a window id is what Control.Handle holds under Mono.
using System;
using System.Runtime.InteropServices;

namespace PInvoke
{
    public static class User32
    {
        public enum WindowLongIndexFlags { GWL_STYLE = -16 }

        [Flags]
        public enum SetWindowLongFlags : uint { WS_VISIBLE = 0x10000000 }

        private static readonly Lazy<IntPtr> Display = new Lazy<IntPtr>(() => XOpenDisplay(null));

        /// <summary>Puts the child window inside the new parent, at the parent's top left corner.</summary>
        public static void SetParent(IntPtr hWndChild, IntPtr hWndNewParent)
        {
            XReparentWindow(Display.Value, hWndChild, hWndNewParent, 0, 0);
            XFlush(Display.Value);
        }

        /// <summary>Only the style is handled: a style with WS_VISIBLE shows the window, one without hides it.</summary>
        public static void SetWindowLong(IntPtr hWnd, WindowLongIndexFlags nIndex, SetWindowLongFlags dwNewLong)
        {
            if (dwNewLong.HasFlag(SetWindowLongFlags.WS_VISIBLE))
                XMapWindow(Display.Value, hWnd);
            else
                XUnmapWindow(Display.Value, hWnd);
            XFlush(Display.Value);
        }

        public static void MoveWindow(IntPtr hWnd, int x, int y, int nWidth, int nHeight, bool bRepaint)
        {
            XMoveResizeWindow(Display.Value, hWnd, x, y, (uint)Math.Max(nWidth, 1), (uint)Math.Max(nHeight, 1));
            XFlush(Display.Value);
        }

        [DllImport("libX11.so.6")]
        private static extern IntPtr XOpenDisplay(string name);

        [DllImport("libX11.so.6")]
        private static extern int XReparentWindow(IntPtr display, IntPtr window, IntPtr parent, int x, int y);

        [DllImport("libX11.so.6")]
        private static extern int XMapWindow(IntPtr display, IntPtr window);

        [DllImport("libX11.so.6")]
        private static extern int XUnmapWindow(IntPtr display, IntPtr window);

        [DllImport("libX11.so.6")]
        private static extern int XMoveResizeWindow(IntPtr display, IntPtr window, int x, int y, uint width, uint height);

        [DllImport("libX11.so.6")]
        private static extern int XFlush(IntPtr display);
    }
}
