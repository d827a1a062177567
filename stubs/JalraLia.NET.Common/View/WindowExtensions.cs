// Stand-in for the maker's shared WPF library (JalraLia.NET.Common): flashing a window's taskbar button through user32's FlashWindowEx.
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace JalraLia.NET.Common.Utils.ExtensionMethods
{
    public static class WindowExtensions
    {
        private const uint FLASHW_STOP = 0;
        private const uint FLASHW_ALL = 3;

        [StructLayout(LayoutKind.Sequential)]
        private struct FLASHWINFO
        {
            public uint cbSize;
            public IntPtr hwnd;
            public uint dwFlags;
            public uint uCount;
            public uint dwTimeout;
        }

        [DllImport("user32.dll")]
        private static extern bool FlashWindowEx(ref FLASHWINFO pwfi);

        // Flashes the caption and the taskbar button count times.
        public static void FlashWindow(this Window window, uint count)
        {
            Flash(window, FLASHW_ALL, count);
        }

        public static void StopFlashingWindow(this Window window)
        {
            Flash(window, FLASHW_STOP, 0);
        }

        private static void Flash(Window window, uint flags, uint count)
        {
            var info = new FLASHWINFO { hwnd = new WindowInteropHelper(window).Handle, dwFlags = flags, uCount = count };
            info.cbSize = (uint)Marshal.SizeOf(info);
            FlashWindowEx(ref info);
        }
    }
}
