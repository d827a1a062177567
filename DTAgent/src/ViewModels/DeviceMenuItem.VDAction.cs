/*
 * Holds the action last started on a device-menu item's device.
 */
using DTAgent.Utilities;

namespace DTAgent.ViewModels
{
    public partial class DeviceMenuItem
    {
        private DeviceUtils.VDAction _vdAction;
    }
}
