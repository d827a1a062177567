/*
 * A view model for a checkable folder tree whose commands act on the first item of RootItems;
 * ReinitInit leaves at most one root there. ReinitInit stops and clears the old roots, and for an
 * existing directory it adds a new root and scans it under a cancellable wait dialog. The
 * check-all command toggles between checking and unchecking every child and updates its label
 * through a Localizable's TranslationId. CacheUncheckedItems and RestoreUncheckedItems carry
 * unchecked full paths across a rebuild, so they must be called before and after ReinitInit.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.Utils.Clases;
using JalraLia.NET.Common.View.SecondaryWindows.WaitDialog;
using JalraLia.NET.Common.Utils.ExtensionMethods;
using System.Linq;
using System.Collections.Generic;

namespace DotNetCommon.FSExplorer
{
    public class FSExplorerVM:NotifyPropertyChangedObject
    {
        ObservableCollection<FSExplorerRootItem> _rootItems = new ObservableCollection<FSExplorerRootItem>();

        private Localizable _checkAllLocalizable;
        
        public ICommand CheckAllCommand
        {
            get
            {
                // Created on the first get and reused afterwards; UnCheckAllCommand works the same
                // way.
                return _checkAll ?? (_checkAll =
                    new RelayCommand(CheckAll, CheckAllCanExecute));
            }
        }
 
        public Localizable CheckAllLocalizable
        {
            get { return _checkAllLocalizable; }
        }
 
        private void CheckAll()
        {
            // The task is not awaited, so CheckAll returns at the first await inside
            // CheckAllAsync.
            CheckAllAsync();
        }

        bool _isAnyItemChecked;
        public bool IsAnyItemChecked
        {
            get { return _isAnyItemChecked; }
            set
            {
                if (_isAnyItemChecked == value)
                {
                    return;
                }
                _isAnyItemChecked = value;
                OnPropertyChanged("IsAnyItemChecked");
            }
        }

        /// <summary>
        /// The label is set to the state that follows the action. When not every child is checked,
        /// it sets 5086 and checks all, which is the id CheckAllCanExecute shows once every child
        /// is checked.
        /// </summary>
        private async Task CheckAllAsync()
        {
            if (!RootItems.FirstOrDefault().IsAllChildrenChecked())
            {
                _checkAllLocalizable.TranslationId = 5086;
                WaitDialog.ShowDialogStatic();
                await RootItems?.FirstOrDefault()?.CheckChildren(); 
                WaitDialog.TryCloseWaitDialog();
            }
            else
            {
                _checkAllLocalizable.TranslationId = 5085;
                WaitDialog.ShowDialogStatic();
                await RootItems?.FirstOrDefault()?.UncheckChildren();
                WaitDialog.TryCloseWaitDialog();
            }
        }   
 
        /// <summary>
        /// Besides deciding whether the command can run, each query also rewrites the label id:
        /// 5085 while some child is unchecked, 5086 when all are checked.
        /// </summary>
        private bool CheckAllCanExecute()
        {
            if (!RootItems.Any())
            {
                return false;
            }

            if (!RootItems.FirstOrDefault().IsAllChildrenChecked())
            {
                _checkAllLocalizable.TranslationId = 5085;                
            }
            else
            {
                _checkAllLocalizable.TranslationId = 5086;
            }

            return true;
        }

        private RelayCommand _checkAll;
        private RelayCommand _unCheckAll;

        public ICommand UnCheckAllCommand
        {
            get
            {
                return _unCheckAll ?? (_unCheckAll =
                    new RelayCommand(UnCheckAll, UnCheckAllCanExecute));
            }
        }
 
        private void UnCheckAll()
        {
            // UncheckChildren is used in CheckAllAsync with await; here its result is not awaited.
            RootItems.FirstOrDefault()?.UncheckChildren();
        }
 
        private bool UnCheckAllCanExecute()
        {
            if (RootItems?.FirstOrDefault() == null) 
                return false;
 
            // The command is enabled only when every child of the root is checked.
            if (RootItems.FirstOrDefault().IsAllChildrenChecked())
                return true;
 
            return false;
        }

        public ObservableCollection<FSExplorerRootItem> RootItems
       {
           get { return _rootItems; }
           set
           {
               if (_rootItems == value)
                   return;
               _rootItems = value;
               OnPropertyChanged("RootItems");
           }
       }

        public FSExplorerVM()
        {
            _checkAllLocalizable = new Localizable();
        }

        public async Task ReinitInit(string rootPath, Action cancelAction)
        {
            // Old roots are told to stop refreshing before they are dropped, so their scans do not
            // keep running.
            RootItems.ForEach(ri => ri.StopRefresh());
            RootItems.Clear();

            // A blank path or a folder that does not exist leaves the tree empty, and the method
            // finishes without showing a dialog.
            if (!string.IsNullOrWhiteSpace(rootPath) && new DirectoryInfo(rootPath).Exists)
            {
                var rootItem = new FSExplorerRootItem(rootPath, 0,true);
                RootItems.Add(rootItem);

                // The dialog's cancel action calls cancelAction with no null check, so a caller
                // that passes an existing path must supply one.
                WaitDialog.ShowDialogStatic(DTLocalization.GetString(8278),DTLocalization.GetString(5005),() =>
                {
                    rootItem.StopRefresh();
                    cancelAction();
                }, true);

                // The wait dialog closes even when the scan fails.
                try
                {
                    await rootItem.CheckAndExpand();
                }
                finally
                {
                    WaitDialog.TryCloseWaitDialog();
                }
                // After a finished scan, the label id is reset to 5086 and a change for
                // CheckAllLocalizable is raised.
                _checkAllLocalizable.TranslationId = 5086;
                OnPropertyChanged("CheckAllLocalizable");
            }
        }

        public void CacheUncheckedItems()
        {
            // With no roots, the earlier list is kept rather than replaced, so a later
            // RestoreUncheckedItems reapplies the older cache.
            if (RootItems.Count > 0)
            {
                _uncheckedList = new List<string>();
            }

            foreach (var rootItem in RootItems)
            {
                _uncheckedList.AddRange(GetUnCheckedItems(rootItem));
            }
        }

        public void RestoreUncheckedItems()
        {
            if (_uncheckedList == null)
                return;

            foreach (var rootItem in RootItems)
            {
                UncheckCachedItemsInFolder(rootItem);
            }
        }

        /// <summary>
        /// Walks the loaded tree depth-first and collects the full path of every unchecked item,
        /// including items under unchecked folders. The as cast expects a folder item, and the
        /// method is called only with a root or with items whose IsFolder is true.
        /// </summary>
        private List<string> GetUnCheckedItems(BaseFSExplorerItem folder)
	    {
	        var result = new List<string>();
	        if ((folder as FSExplorerFolderItem).Children!= null)
	        {
	            foreach (var item in (folder as FSExplorerFolderItem).Children)
	            {
	                if (!item.IsChecked)
	                {
	                    result.Add(item.FullPath);
	                }

	                if (item.IsFolder)
	                {
	                    result.AddRange(GetUnCheckedItems(item));
	                }
	            }
	        }

	        return result;
	    }

        private List<string> _uncheckedList;

        /// <summary>
        /// Unchecks every loaded item whose full path is in the cache; cached paths that are
        /// missing from the new tree are ignored. Each Contains scans the whole list, so the cost
        /// grows with the number of cached paths times the number of items.
        /// </summary>
        private void UncheckCachedItemsInFolder(BaseFSExplorerItem folder)
        {
            var children = (folder as FSExplorerFolderItem).Children;
            if (children == null)
                return;

            foreach (var item in children)
            {
                if (_uncheckedList.Contains(item.FullPath))
                {
                    item.IsChecked = false;
                }

                if (item.IsFolder)
                {
                    UncheckCachedItemsInFolder(item);
                }
            }
        }
	}
}
