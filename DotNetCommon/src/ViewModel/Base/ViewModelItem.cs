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

        public ViewModelItem(int displayNameId, T value)
        {
            _displayNameId = displayNameId;
            _value = value;
        }

        public ViewModelItem(string displayName, T value)
        {
            _displayName = displayName;
            _value = value;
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
    }
}
