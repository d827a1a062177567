/*
 * Builds a small tree in a temporary folder for each test, with 50 bytes at the top, 100 in Folder
 * and 200 in Folder\Inner, for 350 in all. Each test loads that tree through FSExplorerRootItem
 * and checks how ticking and unticking items changes Size and GetUncheckedChildren. The
 * constructor creates the tree and Dispose deletes it, so no test sees another test's changes.
 */
using System;
using System.IO;
using System.Linq;
using DotNetCommon.FSExplorer;
using Xunit;

namespace DTAgent.Tests
{
    public class FSExplorerTests : IDisposable
    {
        /// <summary>
        /// A new GUID for each test instance gives every test its own root folder.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "FSExplorerTests-" + Guid.NewGuid().ToString("N"));
        private readonly string _folder;
        private readonly string _inner;

        public FSExplorerTests()
        {
            _folder = Path.Combine(_root, "Folder");
            _inner = Path.Combine(_folder, "Inner");
            // CreateDirectory also creates _root and _folder, because they are parents of _inner.
            Directory.CreateDirectory(_inner);
            File.WriteAllBytes(Path.Combine(_root, "top.bin"), new byte[50]);
            File.WriteAllBytes(Path.Combine(_folder, "x.bin"), new byte[100]);
            File.WriteAllBytes(Path.Combine(_inner, "y.bin"), new byte[200]);
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        private FSExplorerRootItem LoadedRoot()
        {
            // Wait blocks until CheckAndExpand has read the tree, so the children and Size are
            // filled in before the tests look at them.
            var root = new FSExplorerRootItem(_root, 0, true);
            root.CheckAndExpand().Wait();
            return root;
        }

        private static BaseFSExplorerItem Find(FSExplorerFolderItem folder, string path)
        {
            // Searches depth first for the first item whose FullPath equals the path exactly,
            // going down into each folder item, and returns null when nothing matches.
            return folder.Children.Select(item => item.FullPath == path ? item : item is FSExplorerFolderItem sub ? Find(sub, path) : null)
                .FirstOrDefault(item => item != null);
        }

        [Fact]
        public void UntickedFolderIsTheOnlyExcludedPathAndLeavesTheSize()
        {
            FSExplorerRootItem root = LoadedRoot();
            Assert.True(root.IsExpanded);
            Assert.Equal(350, root.Size);
            Assert.Empty(root.GetUncheckedChildren());

            // Unticking Folder takes away x.bin and y.bin, 100 + 200 bytes, which leaves 350 - 300
            // = 50.
            Find(root, _folder).IsChecked = false;

            // Only the unticked folder itself is listed, not the files and folder inside it.
            Assert.Equal(new[] { _folder }, root.GetUncheckedChildren());
            Assert.Equal(50, root.Size);
            Assert.False(root.IsAllChildrenChecked());
        }

        [Fact]
        public void TickingAFileInsideAnUntickedFolderTicksOnlyItsFolders()
        {
            FSExplorerRootItem root = LoadedRoot();
            Find(root, _folder).IsChecked = false;

            // Ticking y.bin ticks Inner and Folder again, but x.bin stays unticked, so Size
            // becomes 50 + 200 = 250.
            Find(root, Path.Combine(_inner, "y.bin")).IsChecked = true;

            Assert.Equal(new[] { Path.Combine(_folder, "x.bin") }, root.GetUncheckedChildren());
            Assert.Equal(250, root.Size);
        }

        [Fact]
        public void ExcludedPathsCarryOverToAReloadedTreeInAnyCase()
        {
            FSExplorerRootItem first = LoadedRoot();
            Find(first, _inner).IsChecked = false;
            Find(first, Path.Combine(_root, "top.bin")).IsChecked = false;

            FSExplorerRootItem reloaded = LoadedRoot();
            // The paths are upper-cased before they are passed in, yet the reloaded tree reports
            // them in their first form, so matching ignores case. Inner (200) and top.bin (50) are
            // excluded, which leaves 350 - 250 = 100.
            reloaded.SetUncheckedChildren(first.GetUncheckedChildren().Select(path => path.ToUpperInvariant()).ToList());

            Assert.Equal(first.GetUncheckedChildren(), reloaded.GetUncheckedChildren());
            Assert.Equal(100, reloaded.Size);
        }

        [Fact]
        public void ExclusionsSetBeforeTheChildrenAreLoadedAreKept()
        {
            var root = new FSExplorerRootItem(_root, 0, true);
            // The exclusion is set before CheckAndExpand has created any children, and it must
            // still apply once they are loaded.
            root.SetUncheckedChildren(new[] { _folder }.ToList());
            root.CheckAndExpand().Wait();

            Assert.Equal(new[] { _folder }, root.GetUncheckedChildren());
            Assert.Equal(50, root.Size);
        }

        [Fact]
        public void StoppedRefreshReadsNothing()
        {
            var root = new FSExplorerRootItem(_root, 0, true);
            // Calling StopRefresh before the first expansion leaves the tree unread, with no
            // children and a Size of 0.
            root.StopRefresh();
            root.CheckAndExpand().Wait();

            Assert.Empty(root.Children);
            Assert.Equal(0, root.Size);
        }
    }
}
