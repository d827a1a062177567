/*
 * A WPF control that shows a checkable folder tree for RootPath, backed by an FSExplorerVM that
 * the constructor creates. A change to RootPath or IsRootPathValid calls Reinit. Reinit caches the
 * unchecked paths, then either clears the tree or reloads it, and restores the cached paths on the
 * main dispatcher once the load ends. Setting FSExplorerTransportForVM gives that transport a
 * reference back to this view, and the transport's NumOfRefreshThreads counts loads in flight.
 * Exception folders given before the tree has a root are held and applied after the next load.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.Utils.ExtensionMethods;

namespace DotNetCommon.FSExplorer
{
    /// <summary>
    /// Interaction logic for FSExplorerTreeView.xaml
    /// </summary>
    public partial class FSExplorerTreeView
    {
        /// <summary>
        /// Default null. Every change rebuilds the tree through Reinit.
        /// </summary>
        public static readonly DependencyProperty RootPathProperty =
            DependencyProperty.Register(
                "RootPath", typeof(string), typeof(FSExplorerTreeView), new PropertyMetadata(default(string),OnRootPathChanged));

        private static void OnRootPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var fEt = d as FSExplorerTreeView;
            if (fEt == null)
            {
                return;
            }

            fEt.Reinit();
        }

        public static readonly DependencyProperty FSExplorerTransportForVMProperty =
            DependencyProperty.Register("FSExplorerTransportForVM", typeof(FSExplorerTransportForVM), typeof(FSExplorerTreeView), new PropertyMetadata(default(FSExplorerTransportForVM),FSExplorerTransportChangedCallback));

        private static void FSExplorerTransportChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
           
            var fEt = d as FSExplorerTreeView;
            // A cleared transport has nothing to point back at this view.
            if (fEt == null || fEt.FSExplorerTransportForVM == null)
            {
                return;
            }
            // Nothing clears the reference in a transport that is later replaced; only the newly
            // set one is updated.
            fEt.FSExplorerTransportForVM.FSExplorerTreeView = fEt;
        }

        public FSExplorerTransportForVM FSExplorerTransportForVM
        {
            get { return (FSExplorerTransportForVM) GetValue(FSExplorerTransportForVMProperty); }
            set { SetValue(FSExplorerTransportForVMProperty, value); }
        }

        public string RootPath
        {
            get
            {
                return (string) GetValue(RootPathProperty);
            }
            set { SetValue(RootPathProperty, value); }
        }

        /// <summary>
        /// Defaults to false, so until it is set to true, Reinit only clears the tree and loads
        /// nothing.
        /// </summary>
        public static readonly DependencyProperty IsRootPathValidProperty =
            DependencyProperty.Register(
                "IsRootPathValid", typeof(bool), typeof(FSExplorerTreeView), new PropertyMetadata(false, OnIsRootPathValidChanged));

        private static void OnIsRootPathValidChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var fEt = d as FSExplorerTreeView;
            if (fEt == null)
            {
                return;
            }

            fEt.Reinit();
        }

        public bool IsRootPathValid
        {
            get
            {
                return (bool) GetValue(IsRootPathValidProperty);
            }
            set { SetValue(IsRootPathValidProperty, value); }
        }

        public static readonly DependencyProperty FSExplorerTreeViewDataContextProperty =
            DependencyProperty.Register(
                "FSExplorerTreeViewDataContext", typeof(FSExplorerVM), typeof(FSExplorerTreeView), new PropertyMetadata());

        public FSExplorerVM FSExplorerTreeViewDataContext
        {
            get
            {
                return (FSExplorerVM) GetValue(FSExplorerTreeViewDataContextProperty);
            }
            set { SetValue(FSExplorerTreeViewDataContextProperty, value); }
        }

        public FSExplorerTreeView()
        {
            InitializeComponent();
            // Every other member dereferences this view model without a null check, so it must
            // exist before any of them runs.
            FSExplorerTreeViewDataContext = new FSExplorerVM();
        }

		/// <summary>
		/// Gives the full paths of unchecked items under the first root, or null when the tree has
		/// no root.
		/// </summary>
		public List<string> GetExceptedFileFolders()
		{
		    return FSExplorerTreeViewDataContext.RootItems.FirstOrDefault()?.GetUncheckedChildren();
		}

        private List<string> _pendingSetExceptionList;

		/// <summary>
		/// With no root loaded yet, the list is kept, and Reinit applies it after its next load; a
		/// second call before then replaces the kept list.
		/// </summary>
		public void SetExceptionFolders(List<string> pathList)
	    {
	        if (!FSExplorerTreeViewDataContext.RootItems.Any())
	        {
	            _pendingSetExceptionList = pathList;
	            return;
	        }

            FSExplorerTreeViewDataContext.RootItems.FirstOrDefault()?.SetUncheckedChildren(pathList);
	    }

        public event EventHandler OnInitReinitCancelled;

        private void Reinit()
        {
            // Passing a null path to ReinitInit only stops and clears the tree. The event is
            // raised with a null sender and null arguments.
            Action cancelAction = () =>
            {
                FSExplorerTreeViewDataContext.ReinitInit(null, null);
                OnInitReinitCancelled?.Invoke(null,null);
            };

            // Caching must come before ReinitInit, which clears RootItems, so that check states
            // survive the rebuild.
            FSExplorerTreeViewDataContext.CacheUncheckedItems();

            // An invalid path clears the tree without loading, and the counter is not touched.
            if (!IsRootPathValid)
            {       
                FSExplorerTreeViewDataContext.ReinitInit(null, cancelAction);
                return;
            }
            // A valid flag with a blank RootPath does nothing more, so the tree keeps its current
            // items.
            if (!string.IsNullOrWhiteSpace(RootPath))
            {
                // Counts loads in flight. It is decremented in the continuation whether the load
                // completed, faulted or was cancelled; a fault is traced.
                FSExplorerTransportForVM.NumOfRefreshThreads += 1;

                FSExplorerTreeViewDataContext.ReinitInit(RootPath, cancelAction).ContinueWith(
                    (t) => ThreadHelper.ExecuteInMainDispatcher(() =>
                    {
                        FSExplorerTransportForVM.NumOfRefreshThreads -= 1;
                        if (t.IsFaulted)
                            Tracer.TraceWrite("Loading the folder tree failed: " + t.Exception.InnerException);
                        // Cached unchecked items are restored first, and the pending exception
                        // list is applied after them, so the explicitly set exceptions have the
                        // last word.
                        FSExplorerTreeViewDataContext.RestoreUncheckedItems();

                        if (_pendingSetExceptionList != null)
                        {
                            SetExceptionFolders(_pendingSetExceptionList);
                            _pendingSetExceptionList = null;
                        }
                    }, true)
                );
            }
        }

        /// <summary>
        /// Gives -1 when there is no root; otherwise it gives the root item's Size.
        /// </summary>
        public long GetTotalSizeForSelectedItems()
        {
            return FSExplorerTreeViewDataContext.RootItems.FirstOrDefault()?.Size ?? -1;
        }
    }
}
