// Stand-in for the main client's message box with a "do not show again" box: the shell's own such box (SHMessageBoxCheck) is shown.
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using Microsoft.Win32;

namespace DTClient.View.SecondaryWindows
{
    public static class MessageBoxWithDoNotShowFromSettings
    {
        // Where the shell records a ticked box, under the value name it was given.
        private const string DoNotShowKey = @"Software\Microsoft\Windows\CurrentVersion\Explorer\DontShowMeThisDialogAgain";

        // Saved when a setting passed to Show changes.
        public static dynamic Preferences { get; set; }

        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        private static extern int SHMessageBoxCheckW(IntPtr hwnd, string text, string caption, uint type, int defaultResult, string regValue);

        public static MessageBoxResult Show(Window owner, string text, string caption, MessageBoxButton button, MessageBoxImage image, object details, dynamic setting)
        {
            return Show(owner, text, caption, button, image, details, setting, MessageBoxResult.None, false, 0d);
        }

        // While setting (bool conversion, Value) is false no box shows; ticking the box sets it false and saves Preferences.
        public static MessageBoxResult Show(Window owner, string text, string caption, MessageBoxButton button, MessageBoxImage image, object details, dynamic setting,
            MessageBoxResult defaultResult, bool option, double value)
        {
            if (!(bool)setting)
                return defaultResult;

            // A fresh value name each time, so the shell never finds the box already suppressed.
            string regValue = Guid.NewGuid().ToString("N");
            IntPtr hwnd = owner != null ? new WindowInteropHelper(owner).Handle : IntPtr.Zero;
            // MessageBoxButton, MessageBoxImage and MessageBoxResult carry the Win32 MB_*/ID* values.
            MessageBoxResult result = (MessageBoxResult)SHMessageBoxCheckW(hwnd, text ?? "", caption ?? "", (uint)button | (uint)image, (int)defaultResult, regValue);

            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(DoNotShowKey, true))
            {
                if (key != null && key.GetValue(regValue) != null)
                {
                    key.DeleteValue(regValue);
                    setting.Value = false;
                    Preferences?.Save();
                }
            }
            return result;
        }
    }
}
