using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils.Clases;

namespace DotNetCommon.ViewModel.Base
{
    /// <summary>
    /// A value with the text a list shows for it. A translation id is looked up on every read, so
    /// the text follows the current language; a plain string is shown as given.
    /// </summary>
    public class ViewModelItem<T> : NotifyPropertyChangedObject
    {
        private readonly int _displayNameId;
        private readonly string _displayName;
        private T _value;

        public ViewModelItem(int displayNameId, T value) : this(displayNameId, value, 0)
        {
        }

        public ViewModelItem(int displayNameId, T value, int sortValue)
        {
            _displayNameId = displayNameId;
            _value = value;
            SortValue = sortValue;
        }

        public ViewModelItem(string displayName, T value) : this(displayName, value, 0)
        {
        }

        public ViewModelItem(string displayName, T value, int sortValue)
        {
            _displayName = displayName;
            _value = value;
            SortValue = sortValue;
        }

        public string DisplayName
        {
            get { return _displayName ?? DTLocalization.GetString(_displayNameId); }
        }

        public T Value
        {
            get { return _value; }
            set { SetProperty(ref _value, value, "Value"); }
        }

        public int SortValue { get; private set; }
    }
}
