using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using DotNetCommon.ViewModel.FileSystem;

namespace DotNetCommon.FSExplorer
{
    /// <summary>
    /// This class implements <see cref="FSItemBase"/> and extends filesystem items
    /// with ability of showing it within <see cref="FSExplorerItem"/>.
    /// </summary>
    public class FSExplorerItem : FSItemBase
    {
        /// <summary>
        /// Parent item.
        /// </summary>
        private FSExplorerItem _parent;

        /// <summary>
        /// Filesystem children items.
        /// </summary>
        private ObservableCollection<FSExplorerItem> _children;

        /// <summary>
        /// Specifies if current item is expanded or not.
        /// </summary>
        private bool _isExpanded;

        /// <summary>
        /// Specifies if item is virtualized.
        /// </summary>
        private bool _isVirtualizationEnabled;

        /// <summary>
        /// Specifies if item is refreshing.
        /// </summary>
        private bool _isRefreshing;

        /// <summary>
        /// Gets or sets parent.
        /// </summary>
        public FSExplorerItem Parent
        {
            get
            {
                return _parent;
            }
            set
            {
                // The equality guard keeps a repeated assignment from raising a change
                // notification.
                if (_parent == value)
                {
                    return;
                }
                _parent = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets children.
        /// </summary>
        public ObservableCollection<FSExplorerItem> Children
        {
            get
            {
                return _children;
            }
        }

        /// <summary>
        /// Gets if this item has children.
        /// </summary>
        public bool HasItems
        {
            get
            {
                // While the children are not loaded, Children is null; null compared with 0 yields
                // false, so an unloaded folder reports no items.
                return Children?.Count > 0;
            }
        }

        /// <summary>
        /// Gets or sets an indicator if item is expanded.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                // Skipping unchanged values also avoids re-running the refresh check.
                if (_isExpanded == value)
                {
                    return;
                }
                _isExpanded = value;
                OnPropertyChanged();

                // Expanding is what triggers lazy loading of the contents; collapsing also passes
                // through here but is filtered out by the IsExpanded check.
                CheckRulesAndRefresh();
            }
        }

        /// <summary>
        /// Gets or sets an indicator if virtualization is enabled.
        /// </summary>
        public bool IsVirtualizationEnabled
        {
            get
            {
                return _isVirtualizationEnabled;
            }
            set
            {
                if (_isVirtualizationEnabled == value)
                {
                    return;
                }
                _isVirtualizationEnabled = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets an indicator if item is refreshing now.
        /// </summary>
        public bool IsRefreshing
        {
            get
            {
                return _isRefreshing;
            }
            set
            {
                if (_isRefreshing == value)
                {
                    return;
                }
                _isRefreshing = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The FSExplorer item constructor.
        /// </summary>
        /// <param name="path">The filesystem path of the item.</param>
        /// <param name="isFolder">Specifies if this item is a folder.</param>
        /// <param name="parent">Parent item.</param>
        /// <param name="indentationLevel">Depth level of this item.</param>
        /// <param name="isVirtualizationEnabled">Specifies if virtualization is enabled.</param>
        /// <param name="isRoot">Specifies if this item is root.</param>
        public FSExplorerItem(string path, bool isFolder, FSExplorerItem parent, int indentationLevel, bool isVirtualizationEnabled = false, bool isRoot = false)
        {
            FullPath = path;
            // Name starts as the full path, not just the last path segment.
            Name = path;
            IndentationLevel = indentationLevel;
            IsFolder = isFolder;
            Parent = parent;
            IsRoot = isRoot;
            // This is set last so the refresh below sees the final path, folder flag and depth.
            IsVirtualizationEnabled = isVirtualizationEnabled;

            // If virtualization is disabled - refresh child items of a folder immidately; a file
            // has none to read.
            if (!IsVirtualizationEnabled && IsFolder)
            {
                // The returned task is not awaited; since InitChildren contains no await, the
                // whole load runs synchronously here, and an exception from reading the folder is
                // stored in the task instead of being thrown from the constructor.
                RefreshViewAndChildren();
            }
        }

        /// <summary>
        /// Method to refresh current item view and its children.
        /// </summary>
        private async Task RefreshViewAndChildren()
        {
            // Children initialization.
            await InitChildren();
            
            // Children items gather and addition.
            foreach (string folder in Directory.EnumerateDirectories(FullPath))
            {
                // Folders are added before files, so they come first in the list; each child is
                // one level deeper and inherits this item's virtualization mode.
                Children.Add(new FSExplorerItem(folder, true, this, IndentationLevel + 1, IsVirtualizationEnabled));
            }

            foreach (string file in Directory.EnumerateFiles(FullPath))
            {
                Children.Add(new FSExplorerItem(file, false, this, IndentationLevel + 1, IsVirtualizationEnabled));
            }

            // Children view initialization - in case if virtualization is disabled.
            if (!IsVirtualizationEnabled)
            {
                // Without virtualization the whole subtree under this path is read eagerly, which
                // can take long on a deep folder.
                await RefreshChildrenForChildren();
            }
        }

        /// <summary>
        /// Method to refresh child items for child items.
        /// </summary>
        private async Task RefreshChildrenForChildren()
        {
            // Only folders are descended into, because a file has no directory entries to
            // enumerate.
            foreach (FSExplorerItem child in Children)
            {
                // *Child* item view and its children refresh.
                if (child.IsFolder)
                {
                    await child.RefreshViewAndChildren();
                }
            }
        }

        /// <summary>
        /// Method which checks expand off *current* item - and if virtualization is enabled, and if children is null.
        /// </summary>
        private async Task CheckRulesAndRefresh()
        {
            // Checking: is this virtualized item?
            // Checking: is current item expanded?
            // Checking: do children not exist?
            if (IsVirtualizationEnabled && IsExpanded && Children == null)
            {
                // Checking: is current item root? OR is its parent expanded?
                if (IsRoot || Parent.IsExpanded)
                {
                    // This runs at most once per item, because Children is non-null after loading
                    // and the check above then fails.
                    await RefreshViewAndChildren();
                }
            }
        }

        /// <summary>
        /// Method which initialize <see cref="Children"/> and add subscribe new instance of <see cref="Children"/> to
        /// count check event. 
        /// </summary>
        private async Task InitChildren()
        {
            // Replacing the collection means bindings still point at the old instance, so Children
            // is raised below and the count handler is attached to this new instance only.
            _children = new ObservableCollection<FSExplorerItem>();
            Children.CollectionChanged += (sender, args) =>
            {
                // HasItems is derived from Count, so it must be re-raised on every add or remove
                // for the expander to show or hide.
                OnPropertyChanged(nameof(HasItems));
            };
            OnPropertyChanged(nameof(Children));
        }
    }
}
