// Stand-in for the maker's shared WPF library (JalraLia.NET.Common): a window that keeps its bounds and state between runs.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using JalraLia.NET.Common.Utils;

namespace JalraLia.NET.Common.DSBaseWindow
{
    public class PositionStateRememberingWindow : Window
    {
        private const string RegSubKey = "WindowPosition";

        public bool IsAnyDialogOpened => OwnedWindows.OfType<Window>().Any(w => w.IsVisible);

        // Restores what OnClosing saved under the program's registry key, per window type.
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            string[] saved = RegistryHelper.GetString(RegSubKey, GetType().Name, "").Split(';');
            if (saved.Length != 2)
                return;
            Rect bounds = Rect.Parse(saved[0]);
            if (!bounds.IsEmpty)
            {
                Left = bounds.Left;
                Top = bounds.Top;
                Width = bounds.Width;
                Height = bounds.Height;
            }
            if (System.Enum.TryParse(saved[1], out WindowState state) && state != WindowState.Minimized)
                WindowState = state;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (!e.Cancel)
                RegistryHelper.SetString(RegSubKey, GetType().Name, RestoreBounds.ToString(CultureInfo.InvariantCulture) + ";" + WindowState);
        }
    }
}
