/*
 * Wraps an engine IPhysicalDevice in a ViewModelItem built from either a display-name code or a
 * display-name string. Its ToString returns that display name, so text-based displays show the
 * name.
 */
using System;
using EngineLib;

namespace DotNetCommon.ViewModel.Base
{
    public class ViewModelItemIPhysicalDevice : ViewModelItem<IPhysicalDevice>
    {
        public ViewModelItemIPhysicalDevice(int displayNameCode, IPhysicalDevice value) : base(displayNameCode, value)
        {
        }

        public ViewModelItemIPhysicalDevice(string displayName, IPhysicalDevice value) : base(displayName, value)
        {
        }

        public override String ToString()
        {
            return base.DisplayName;
        }
    }
}
