// Stand-in for the maker's shared WPF library (JalraLia.NET.Common): the main window's base, which tells whether a dialog it owns is open.
using System.Linq;
using System.Windows;

namespace JalraLia.NET.Common.DSBaseWindow
{
    public class PositionStateRememberingWindow : Window
    {
        // Read through the window's Dispatcher: the session-end worker thread asks too.
        public bool IsAnyDialogOpened => Dispatcher.Invoke(() => OwnedWindows.OfType<Window>().Any(w => w.IsVisible));
    }
}
