/*
 * Queries the X server directly through one display connection, opened when the class loads and
 * shared by every call, so all queries go to the display that XOpenDisplay(null) picks from the
 * DISPLAY environment variable. Children lists a window's direct children, and Names walks that
 * tree depth first to collect window names. SizeOf reads a window's size, and PixelAt samples a
 * single pixel. Every buffer Xlib returns is copied into managed values and then released before
 * the method returns.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;

namespace MilestonePlugin.Tests
{
    /// <summary>
    /// What the X server shows. The video window that a player control holds belongs to the helper
    /// process: only the server knows it is inside the control.
    /// </summary>
    internal static class X11
    {
        private static readonly IntPtr Display = XOpenDisplay(null);

        /// <summary>The windows directly inside window.</summary>
        public static IntPtr[] Children(IntPtr window)
        {
            XQueryTree(Display, window, out _, out _, out IntPtr children, out int count);
            // The array holds count pointer-sized window ids, so the third one is read at offset 2
            // * 8 = 16 on a 64-bit process.
            IntPtr[] result = Enumerable.Range(0, count).Select(i => Marshal.ReadIntPtr(children, i * IntPtr.Size)).ToArray();
            // The ids are copied out first because this frees Xlib's array.
            XFree(children);
            return result;
        }

        /// <summary>The names of all the windows inside window.</summary>
        public static IEnumerable<string> Names(IntPtr window) =>
            Children(window).SelectMany(child =>
            {
                XFetchName(Display, child, out IntPtr name);
                // A window without a name yields null here, which the Where below drops. Each name
                // comes before the names of its descendants.
                string text = Marshal.PtrToStringAnsi(name);
                XFree(name);
                return Names(child).Prepend(text);
            }).Where(name => name != null);

        public static Size SizeOf(IntPtr window)
        {
            XGetGeometry(Display, window, out _, out _, out _, out uint width, out uint height, out _, out _);
            return new Size((int)width, (int)height);
        }

        /// <summary>The colour shown at a point of window, on the 24-bit screen that xvfb-run makes.</summary>
        public static Color PixelAt(IntPtr window, int x, int y)
        {
            IntPtr image = XGetImage(Display, window, x, y, 1, 1, ulong.MaxValue, ZPixmap);
            // A 24-bit pixel such as 0xFF0000 has a zero top byte, which FromArgb would read as
            // alpha 0. The outer call forces alpha to 255, giving opaque red.
            Color color = Color.FromArgb(255, Color.FromArgb((int)XGetPixel(image, 0, 0)));
            XDestroyImage(image);
            return color;
        }

        /// <summary>
        /// Xlib's value for a packed-pixel image format.
        /// </summary>
        private const int ZPixmap = 2;

        [DllImport("libX11.so.6")]
        private static extern IntPtr XOpenDisplay(string name);

        [DllImport("libX11.so.6")]
        private static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);

        [DllImport("libX11.so.6")]
        private static extern int XFetchName(IntPtr display, IntPtr window, out IntPtr name);

        [DllImport("libX11.so.6")]
        private static extern int XGetGeometry(IntPtr display, IntPtr drawable, out IntPtr root, out int x, out int y,
                                               out uint width, out uint height, out uint border, out uint depth);

        [DllImport("libX11.so.6")]
        private static extern IntPtr XGetImage(IntPtr display, IntPtr drawable, int x, int y, uint width, uint height, ulong planes, int format);

        [DllImport("libX11.so.6")]
        private static extern ulong XGetPixel(IntPtr image, int x, int y);

        [DllImport("libX11.so.6")]
        private static extern int XDestroyImage(IntPtr image);

        [DllImport("libX11.so.6")]
        private static extern int XFree(IntPtr data);
    }
}
