using System.IO;
using DotNetCommon.ViewModel.FileSystem;

namespace DotNetCommon.FSExplorer
{
    /// <summary>
    /// A file in the check-box tree, and the base of its folders.
    /// </summary>
    public class BaseFSExplorerItem : FSItemBase
    {
        private bool _isChecked;
        private readonly long _length;

        public FSExplorerFolderItem Parent { get; }

        public BaseFSExplorerItem(FileInfo file, FSExplorerFolderItem parent, int indentationLevel)
            : this(file.FullName, file.Name, false, parent, indentationLevel)
        {
            _length = file.Length;
        }

        protected BaseFSExplorerItem(string path, string name, bool isFolder, FSExplorerFolderItem parent, int indentationLevel)
        {
            FullPath = path;
            Name = name;
            IsFolder = isFolder;
            Parent = parent;
            IndentationLevel = indentationLevel;
        }

        /// <summary>
        /// A folder passes its new state to everything below it. Ticking an item also ticks the
        /// folders above it, so a ticked item is never inside an unticked folder.
        /// </summary>
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                SetCheckedDown(value);
                for (FSExplorerFolderItem folder = Parent; value && folder != null && !folder.IsChecked; folder = folder.Parent)
                {
                    folder.SetOwnChecked(true);
                }
            }
        }

        /// <summary>
        /// Bytes of this item that are ticked: the file's length, or 0 when it is unticked.
        /// </summary>
        public virtual long Size
        {
            get { return _isChecked ? _length : 0; }
        }

        internal virtual void SetCheckedDown(bool value)
        {
            SetOwnChecked(value);
        }

        private void SetOwnChecked(bool value)
        {
            if (_isChecked == value)
            {
                return;
            }
            _isChecked = value;
            OnPropertyChanged(nameof(IsChecked));
        }
    }
}
