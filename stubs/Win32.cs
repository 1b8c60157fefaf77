// Stand-in host side of the Windows API stand-in (win32/win32.c, built as libwin32.so): what the
// host tells the OS, and the hot key the OS would fire for a key press.
using System;
using System.Runtime.InteropServices;

namespace VBEHost
{
    public static class Win32
    {
        public const int WM_HOTKEY = 0x312;

        [DllImport("libwin32.so")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("libwin32.so")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("libwin32.so")]
        public static extern IntPtr SetParent(IntPtr child, IntPtr parent);

        [DllImport("libwin32.so")]
        public static extern bool MoveWindow(IntPtr hWnd, int x, int y, int width, int height, bool repaint);

        [DllImport("libwin32.so")]
        public static extern bool DestroyWindow(IntPtr hWnd);

        [DllImport("libwin32.so")]
        public static extern int HotKeyId(uint modifiers, uint key, out IntPtr hWnd);
    }
}
