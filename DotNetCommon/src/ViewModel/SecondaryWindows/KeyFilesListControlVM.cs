using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace DotNetCommon.ViewModel.SecondaryWindows
{
    /// <summary>
    /// Key file paths shown by KeyFilesListControl, with the paths selected in its list.
    /// </summary>
    public class KeyFilesListControlVM
    {
        private readonly List<string> _selectedItems = new List<string>();

        public ObservableCollection<string> KeyFilesItemsControlCollection { get; } = new ObservableCollection<string>();

        public void Select(IList selectedItems)
        {
            _selectedItems.Clear();
            _selectedItems.AddRange(selectedItems.Cast<string>());
        }

        public void DeSelectAll()
        {
            _selectedItems.Clear();
        }

        /// <summary>
        /// Removes the selected paths. Each removal changes the list's selection, which calls Select
        /// again, so a copy is walked.
        /// </summary>
        public void RemoveItem()
        {
            foreach (string item in _selectedItems.ToList())
            {
                KeyFilesItemsControlCollection.Remove(item);
            }
            _selectedItems.Clear();
        }
    }
}
