// Stand-in for the maker's shared WPF library (JalraLia.NET.Common): the base window of the secondary dialogs.
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace JalraLia.NET.Common.View.SecondaryWindows.Base
{
    public class BaseSecondaryWindow : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public MessageBoxResult WindowResult { get; set; } = MessageBoxResult.None;

        public bool IsEscCloseEnabled { get; set; } = true;

        public BaseSecondaryWindow()
        {
            KeyDown += WindowKeyDown;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OkButton_Click(object sender, RoutedEventArgs e)
        {
            WindowResult = MessageBoxResult.OK;
            Close();
        }

        protected virtual void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            WindowResult = MessageBoxResult.Cancel;
            Close();
        }

        protected virtual void WindowKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape && IsEscCloseEnabled)
                CancelButton_Click(sender, e);
        }
    }
}
