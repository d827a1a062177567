/*
 * Internal device picker contract: an ICommand named RefreshDevicesCommand, an observable list of
 * ViewModelItemIPhysicalDevice entries, and the settable current entry.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using DotNetCommon.ViewModel.Base;
using EngineLib;

namespace DotNetCommon.Interfaces
{
    internal interface IPhysicalDeviceSelectionModel
    {
        ICommand RefreshDevicesCommand { get; }       
        ViewModelItemIPhysicalDevice CurrentPhysicalDevice { get; set; }
        ObservableCollection<ViewModelItemIPhysicalDevice> PhysicalDevices { get; }
    }
}
