/*
 * A file or folder entry for a file system tree, with five bindable properties. Each setter stores
 * its value and then raises PropertyChanged with its own name, so a bound view refreshes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DotNetCommon.ViewModel.FileSystem
{
    /// <summary>
    /// A file or folder shown in a file system tree.
    /// </summary>
    public class FSItemBase : INotifyPropertyChanged
    {
        private string _fullPath;
        private string _name;
        private int _indentationLevel;
        private bool _isFolder;
        private bool _isRoot;

        public string FullPath
        {
            get { return _fullPath; }
            set
            {
                _fullPath = value;
                // This raises the event on every assignment, even when the value is unchanged.
                // CallerMemberName fills in the name of the calling property, here FullPath.
                OnPropertyChanged();
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged();
            }
        }

        public int IndentationLevel
        {
            get { return _indentationLevel; }
            set
            {
                _indentationLevel = value;
                OnPropertyChanged();
            }
        }

        public bool IsFolder
        {
            get { return _isFolder; }
            set
            {
                _isFolder = value;
                OnPropertyChanged();
            }
        }

        public bool IsRoot
        {
            get { return _isRoot; }
            set
            {
                _isRoot = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The ?. skips the call when nothing is subscribed. The name sent is the calling setter's,
        /// so renaming a property changes the name that bindings receive.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
