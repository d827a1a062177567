// Stand-in for the maker's shared WPF library (JalraLia.NET.Common): view-model base with change notification.
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace JalraLia.NET.Common.ViewModel.BindableBase
{
    public abstract class ZBindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;
            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
