// Stand-in for the maker's shared WPF library (JalraLia.NET.Common): the modeless wait window, one at a time.
using System;
using System.Windows;
using System.Windows.Controls;

namespace JalraLia.NET.Common.View.SecondaryWindows.WaitDialog
{
    public class WaitDialog : Window
    {
        private static WaitDialog _current;
        private static Action _showPrevious;

        private WaitDialog(string text, string cancelCaption, Action onCancel, bool cancellable)
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            ShowInTaskbar = false;
            BorderThickness = new Thickness(1);
            BorderBrush = SystemColors.ActiveBorderBrush;

            var panel = new StackPanel { Margin = new Thickness(20), MinWidth = 250 };
            panel.Children.Add(new TextBlock { Text = text ?? "", TextWrapping = TextWrapping.Wrap, MaxWidth = 400 });
            panel.Children.Add(new ProgressBar { IsIndeterminate = true, Height = 16, Margin = new Thickness(0, 10, 0, 0) });
            if (cancellable)
            {
                // The caller closes the window once its work has stopped.
                var cancel = new Button { Content = cancelCaption, MinWidth = 80, Margin = new Thickness(0, 10, 0, 0), HorizontalAlignment = HorizontalAlignment.Right };
                cancel.Click += (s, e) =>
                {
                    cancel.IsEnabled = false;
                    onCancel?.Invoke();
                };
                panel.Children.Add(cancel);
            }
            Content = panel;

            Window main = Application.Current.MainWindow;
            if (main != null && main.IsVisible)
                Owner = main;
            WindowStartupLocation = Owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
        }

        // Shows the wait window in place of any open one and returns at once; callable from any thread.
        public static void ShowDialogStatic(string text = null, string cancelCaption = null, Action onCancel = null, bool cancellable = false)
        {
            _showPrevious = () => ShowDialogStatic(text, cancelCaption, onCancel, cancellable);
            InMainThread(() =>
            {
                _current?.Close();
                _current = new WaitDialog(text, cancelCaption, onCancel, cancellable);
                _current.Show();
            });
        }

        public static void TryCloseWaitDialog()
        {
            InMainThread(() =>
            {
                _current?.Close();
                _current = null;
            });
        }

        public static bool WaitDialogExist()
        {
            return _current != null;
        }

        // Shows again the last wait window that was asked for.
        public static void ShowPreviousWaitDialog()
        {
            _showPrevious?.Invoke();
        }

        private static void InMainThread(Action action)
        {
            if (Application.Current.Dispatcher.CheckAccess())
                action();
            else
                Application.Current.Dispatcher.Invoke(action);
        }
    }
}
