/*
 * A folder node of the check-box file tree. Reading fills Children depth-first, so each subfolder
 * is complete before its next sibling, and both loops check the root's stop flag. Ticking cascades
 * down through SetCheckedDown, while Size and IsAllChildrenChecked walk the loaded subtree
 * recursively.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DotNetCommon.FSExplorer
{
    public class FSExplorerFolderItem : BaseFSExplorerItem
    {
        private bool _isExpanded;

        public FSExplorerFolderItem(string path, string name, FSExplorerFolderItem parent, int indentationLevel)
            : base(path, name, true, parent, indentationLevel)
        {
        }

        /// <summary>
        /// Null until the folder has been read; subfolders first, then files.
        /// </summary>
        public List<BaseFSExplorerItem> Children { get; private set; }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded == value)
                {
                    return;
                }
                _isExpanded = value;
                OnPropertyChanged();
            }
        }

        public override long Size
        {
            // Sums ticked bytes below; e.g. a ticked 100-byte file and an unticked 50-byte one
            // give 100, and an unread folder gives 0.
            get { return Children?.Sum(item => item.Size) ?? 0; }
        }

        public bool IsAllChildrenChecked()
        {
            // An unread folder counts as fully ticked; otherwise every child must be ticked and,
            // for folders, fully ticked down to its leaves.
            return Children == null || Children.All(item => item.IsChecked && (!(item is FSExplorerFolderItem folder) || folder.IsAllChildrenChecked()));
        }

        internal override void SetCheckedDown(bool value)
        {
            // Sets its own state first, then each loaded child's; unread parts of the tree are not
            // touched.
            base.SetCheckedDown(value);
            Children?.ForEach(item => item.SetCheckedDown(value));
        }

        /// <summary>
        /// Reads the whole subtree. A folder that cannot be read keeps what was read before the
        /// error; a stop request of the root ends the reading where it is.
        /// </summary>
        internal void LoadChildren(FSExplorerRootItem root)
        {
            // Items are gathered in a local list and published only at the end, so Children stays
            // null until this folder's subtree is read; new items start unticked even below a
            // ticked folder.
            var children = new List<BaseFSExplorerItem>();
            try
            {
                var directory = new DirectoryInfo(FullPath);
                foreach (DirectoryInfo subDirectory in directory.EnumerateDirectories())
                {
                    if (root.IsStopRequested)
                    {
                        break;
                    }
                    var folder = new FSExplorerFolderItem(subDirectory.FullName, subDirectory.Name, this, IndentationLevel + 1);
                    // Recursion reads each subfolder fully before the next sibling is enumerated.
                    folder.LoadChildren(root);
                    children.Add(folder);
                }
                foreach (FileInfo file in directory.EnumerateFiles())
                {
                    if (root.IsStopRequested)
                    {
                        break;
                    }
                    children.Add(new BaseFSExplorerItem(file, this, IndentationLevel + 1));
                }
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (IOException)
            {
            }
            // After an access or I/O error or a stop, the partial list is still assigned, so the
            // folder counts as read.
            Children = children;
            OnPropertyChanged(nameof(Children));
        }
    }
}
