using System;
using EngineLib;

namespace DotNetCommon.ViewModel.Base
{
    /// <summary>
    /// A ViewModelItem that wraps a physical device, with the same constructors as the base class.
    /// </summary>
    public class ViewModelItemIPhysicalDevice : ViewModelItem<IPhysicalDevice>
    {
        public ViewModelItemIPhysicalDevice(int displayNameCode, IPhysicalDevice value) : base(displayNameCode, value)
        {
        }

        public ViewModelItemIPhysicalDevice(int displayNameCode, IPhysicalDevice value, int sortValue) : base(displayNameCode, value, sortValue)
        {
        }

        public ViewModelItemIPhysicalDevice(string displayName, IPhysicalDevice value) : base(displayName, value)
        {
        }

        public ViewModelItemIPhysicalDevice(string displayName, IPhysicalDevice value, int sortValue) : base(displayName, value, sortValue)
        {
        }

        /// <summary>
        /// Controls that display items through ToString show the display name rather than the
        /// device object.
        /// </summary>
        public override String ToString()
        {
            return base.DisplayName;
        }
    }
}
