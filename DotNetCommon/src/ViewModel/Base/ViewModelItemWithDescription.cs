/*
 * Adds to the base item a description, fetched from its translation id on each read, and a
 * selection flag whose changes are reported to bindings through the base's property notification.
 */
using JalraLia.NET.Common.Localization;

namespace DotNetCommon.ViewModel.Base
{
    /// <summary>
    /// A selectable option with a name and a longer description, both translation ids.
    /// </summary>
    public class ViewModelItemWithDescription<T> : ViewModelItem<T>
    {
        private readonly int _descriptionId;
        private bool _isSelected;

        public ViewModelItemWithDescription(int displayNameId, int descriptionId, T value) : base(displayNameId, value)
        {
            _descriptionId = descriptionId;
        }

        public string Description
        {
            // Nothing is cached, so a language switch shows up on the next read, as with the
            // base's display name.
            get { return DTLocalization.GetString(_descriptionId); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value, "IsSelected"); }
        }
    }
}
