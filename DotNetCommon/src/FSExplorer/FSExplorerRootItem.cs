/*
 * Loads a root folder's tree on a background task, ticks all of it and expands it. The selection
 * can be read back as the topmost unticked paths and set again by path. A path list given before
 * loading ends is kept and applied once the load completes. StopRefresh raises a flag that other
 * code reads through IsStopRequested.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DotNetCommon.FSExplorer
{
    /// <summary>
    /// The folder the tree starts from. Its unticked descendants are the paths excluded from the
    /// selection, and its Size is the total of the ticked files.
    /// </summary>
    public class FSExplorerRootItem : FSExplorerFolderItem
    {
        /// <summary>
        /// Volatile, so a value set by StopRefresh on one thread is seen when IsStopRequested is
        /// read on another thread.
        /// </summary>
        private volatile bool _isStopRequested;
        private bool _isLoaded;
        /// <summary>
        /// Filled only while loading is unfinished. A later call replaces an earlier list, and
        /// CheckAndExpand applies the last one.
        /// </summary>
        private List<string> _pendingUncheckedPaths;

        public FSExplorerRootItem(string path, int indentationLevel, bool isRoot)
            : base(path, path, null, indentationLevel)
        {
            IsRoot = isRoot;
        }

        internal bool IsStopRequested
        {
            get { return _isStopRequested; }
        }

        public void StopRefresh()
        {
            _isStopRequested = true;
        }

        /// <summary>
        /// Reads the tree in the background, ticks everything, expands the root and unticks the
        /// paths set while it was loading.
        /// </summary>
        public async Task CheckAndExpand()
        {
            await Task.Run(() =>
            {
                LoadChildren(this);
                SetCheckedDown(true);
            });
            IsExpanded = true;
            // Set before the pending list is applied, so that SetUncheckedChildren passes its
            // guard instead of storing the list again.
            _isLoaded = true;
            if (_pendingUncheckedPaths != null)
            {
                SetUncheckedChildren(_pendingUncheckedPaths);
            }
        }

        public Task CheckChildren()
        {
            return Task.Run(() => Children?.ForEach(item => item.IsChecked = true));
        }

        public Task UncheckChildren()
        {
            return Task.Run(() => Children?.ForEach(item => item.IsChecked = false));
        }

        /// <summary>
        /// The topmost unticked items: below an unticked folder everything is unticked too.
        /// </summary>
        public List<string> GetUncheckedChildren()
        {
            var result = new List<string>();
            AddUncheckedChildren(this, result);
            return result;
        }

        public void SetUncheckedChildren(List<string> paths)
        {
            if (!_isLoaded)
            {
                _pendingUncheckedPaths = paths;
                return;
            }
            // Paths match without regard to case. A path with no item in the tree is ignored.
            UncheckChildren(this, new HashSet<string>(paths, StringComparer.OrdinalIgnoreCase));
        }

        private static void AddUncheckedChildren(FSExplorerFolderItem folder, List<string> result)
        {
            if (folder.Children == null)
            {
                return;
            }
            foreach (BaseFSExplorerItem item in folder.Children)
            {
                // An unticked item is reported without going below it. For example, ticked folder
                // A holding unticked file a1, plus unticked folder B, yields the paths of a1 and B
                // only.
                if (!item.IsChecked)
                {
                    result.Add(item.FullPath);
                }
                else if (item is FSExplorerFolderItem subFolder)
                {
                    AddUncheckedChildren(subFolder, result);
                }
            }
        }

        private static void UncheckChildren(FSExplorerFolderItem folder, HashSet<string> paths)
        {
            if (folder.Children == null)
            {
                return;
            }
            foreach (BaseFSExplorerItem item in folder.Children)
            {
                if (paths.Contains(item.FullPath))
                {
                    // Setting IsChecked to false unticks this item's whole subtree, so the walk
                    // does not go below it.
                    item.IsChecked = false;
                }
                else if (item is FSExplorerFolderItem subFolder)
                {
                    UncheckChildren(subFolder, paths);
                }
            }
        }
    }
}
