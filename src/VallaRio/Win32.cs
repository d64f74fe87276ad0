/*
 * Imports user32's SetForegroundWindow, which brings the window with the given handle to the
 * front.
 */
using System;
using System.Runtime.InteropServices;

namespace VallaRio
{
    internal static class Win32
    {
        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
