// Stand-in for the maker's shared WPF library (JalraLia.NET.Common): the message box, handed on to WPF's MessageBox.
using System;
using System.Windows;

namespace JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox
{
    public class DTMessageBox
    {
        // Without an owner the main window owns the box, unless useMainWindowAsOwner is false.
        public static MessageBoxResult Show(string text, MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage image = MessageBoxImage.None,
            string caption = null, bool useMainWindowAsOwner = true)
        {
            Application app = Application.Current;
            Window owner = useMainWindowAsOwner && app != null && app.CheckAccess() ? app.MainWindow : null;
            return Show(owner, text, caption, button, image);
        }

        public static MessageBoxResult Show(string text, string caption, MessageBoxButton button, MessageBoxImage image)
        {
            return Show(text, button, image, caption);
        }

        public static MessageBoxResult Show(Window owner, string text, MessageBoxButton button, MessageBoxImage image, string caption = null)
        {
            return Show(owner, text, caption, button, image);
        }

        public static MessageBoxResult Show(Window owner, string text, string caption, MessageBoxButton button, MessageBoxImage image = MessageBoxImage.None)
        {
            if (owner != null && !owner.CheckAccess())
                return owner.Dispatcher.Invoke(() => Show(owner, text, caption, button, image));

            return owner != null && owner.IsVisible
                ? MessageBox.Show(owner, text ?? "", caption ?? "", button, image)
                : MessageBox.Show(text ?? "", caption ?? "", button, image);
        }

        public static void ShowNonBlocking(string text, MessageBoxButton button, MessageBoxImage image)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() => Show(text, button, image)));
        }

        // A link as plain message text: the words followed by the address.
        public static string GetLinkText(string url, string text)
        {
            return string.IsNullOrEmpty(text) ? url : text + " (" + url + ")";
        }
    }
}
