/*
 * Builds a list of file paths from files dropped onto a list view or picked in a file dialog, and
 * removes selected entries on Delete or a menu item. The control creates its own
 * KeyFilesListControlVM as DataContext, and every add, select and remove goes through it;
 * GetKeyFilesListCollection hands the resulting collection to callers. Additions run on a worker
 * thread behind a wait dialog, with each Add sent back to the UI dispatcher.
 * BaseApp.bFileDialogOpened is shared state: the browse handler sets it while its dialog is open,
 * and the drag handler refuses drops while it is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.View.SecondaryWindows.WaitDialog;
using DotNetCommon.ViewModel.SecondaryWindows;
using ComboBox = System.Windows.Controls.ComboBox;
using ListBox = System.Windows.Controls.ListBox;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;
using Control = System.Windows.Controls.Control;
using Microsoft.Win32;
using Action = System.Action;


namespace DotNetCommon.View.Controls
{

    /// <summary>
    /// Interaction logic for KeyFilesListControl.xaml
    /// </summary>
    public partial class KeyFilesListControl : UserControl
    {
        /// <summary>
        /// Resolves to null whenever DataContext is not a KeyFilesListControlVM.
        /// </summary>
        private KeyFilesListControlVM _dataContext => DataContext as KeyFilesListControlVM;

        public KeyFilesListControl()
        {
            InitializeComponent();

            DataContext = new KeyFilesListControlVM();
        }
        public ObservableCollection<string> GetKeyFilesListCollection()
        {
            return (_dataContext).KeyFilesItemsControlCollection;
        }

        private void lvKeyFileControl_PreviewDragOver(object sender, DragEventArgs e)
        {
            // Drops are refused while the host window owns another window or a file dialog is
            // open.
            if (Window.GetWindow(this).OwnedWindows.Count != 0 ||  BaseApp.bFileDialogOpened)
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }

            // If any dropped path is a folder, the whole drop is refused and not only that entry;
            // dropping a.txt together with a folder shows the no-drop cursor.
            StringCollection strCollection = ((DataObject)e.Data).GetFileDropList();

            foreach (string item in strCollection)
            {
                if (Directory.Exists(item))
                {
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                    return;
                }
            }

            e.Effects = DragDropEffects.Copy;
            e.Handled = true;
        }

        private void lvKeyFileControl_PreviewDrop(object sender, System.Windows.DragEventArgs e)
        {
            // The wait dialog is shown before the worker starts, and the worker closes it after it
            // has queued every add.
            WaitDialog.ShowDialogStatic(DTLocalization.GetString(523));

            StringCollection strCollection = ((DataObject)e.Data).GetFileDropList();
            Thread thread = new Thread(() =>
            {
                foreach (string strData in strCollection)
                {
                    // Only existing files are added; paths that are folders, or that no longer
                    // exist, are skipped without notice.
                    if (File.Exists(strData))
                    {
                        // The bound collection is changed only on the main dispatcher, never
                        // directly from the worker thread.
                        ThreadHelper.ExecuteInMainDispatcher(() =>
                        {
                            _dataContext.KeyFilesItemsControlCollection.Add(strData);
                        });
                    }
                }
                WaitDialog.TryCloseWaitDialog();
            });
            thread.Start();
        }

        /// <summary>
        /// Returns the full path of every file under a folder, recursing into subfolders first, so
        /// nested files come before the folder's own files; a missing folder yields an empty
        /// collection, and no file type is filtered out.
        /// </summary>
        private StringCollection AddImagesFromFolder(string strData)
        {
            StringCollection strCollection = new StringCollection();
            DirectoryInfo di = new DirectoryInfo(strData);

            if (di.Exists)
            {
                List<FileInfo> fileInfoList = new List<FileInfo>();
                fileInfoList = (di.GetFiles()).ToList();

                List<DirectoryInfo> dirInfoSubList = new List<DirectoryInfo>();

                dirInfoSubList = (di.GetDirectories()).ToList();
                foreach (DirectoryInfo diSub in dirInfoSubList)
                {
                    foreach (string strFileName in AddImagesFromFolder(diSub.FullName))
                    {
                        strCollection.Add(strFileName);
                    }
                }

                foreach (FileInfo fiFile in fileInfoList)
                {
                    strCollection.Add(fiFile.FullName);
                }
            }

            return strCollection;
        }

        private void KeyFileBrowseButton_Click(object sender, RoutedEventArgs e)
        {
            // Open a new openFileDialog, show it, store the filename in a variable and close the dialog
            OpenFileDialog openDialog = new OpenFileDialog();

            // The flag is set before ShowDialog so that drag-over is rejected while the dialog is
            // open, and it is cleared after the dialog returns whether or not files were chosen.
            BaseApp.bFileDialogOpened = true;
            openDialog.Filter = "*.* |*.*";
            openDialog.CheckFileExists = true;
            openDialog.Multiselect = true;
            if (openDialog.ShowDialog() == true)
            {
                WaitDialog.ShowDialogStatic(DTLocalization.GetString(523));
                // Chosen files are added without a further existence check beyond the dialog's
                // CheckFileExists.
                Thread thread = new Thread(() =>
                {

                    foreach (string name in openDialog.FileNames)
                    {

                        ThreadHelper.ExecuteInMainDispatcher(() =>
                        {
                            _dataContext.KeyFilesItemsControlCollection.Add(name);
                        });

                    }
                    WaitDialog.TryCloseWaitDialog();
                });
                thread.Start();
            }
            BaseApp.bFileDialogOpened = false;
        }

        private void lvKeyFilesControl_KeyDown(object sender, KeyEventArgs e)
        {
            // The list is refocused after RemoveItem so that later key presses still reach it.
            if (e.Key == Key.Delete && DataContext != null)
            {
                _dataContext.RemoveItem();
                lvKeyFilesControl.Focus();
            }
        }


        private void DeleteItem_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext != null)
            {
                _dataContext.RemoveItem();
                lvKeyFilesControl.Focus();
            }
        }

        private void lvKeyFilesControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps the view model's selection in step with the list's SelectedItems.
            if (_dataContext != null)
                _dataContext.Select(lvKeyFilesControl.SelectedItems);

        }

        private void lvKeyFilesControl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A left press anywhere on the list clears both the list's selection and the view
            // model's before the list handles the click.
            lvKeyFilesControl.SelectedItems.Clear();
            _dataContext.DeSelectAll();
        }

        private void lvKeyFilesControl_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A right click on empty space clears the selection; a right click on an item keeps
            // the current selection.
            var item = JalraLia.NET.Common.Utils.VisualTreeHelperExt.HitTestTreeViewItem(lvKeyFilesControl, e.GetPosition(lvKeyFilesControl));
            if (item == null)
            {
                lvKeyFilesControl.SelectedItems.Clear();
                _dataContext.DeSelectAll();
            }
        }

        private void lvKeyFilesControl_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
        }
    }
}
