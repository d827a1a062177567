/*
 * Contract for a device space panel: one Visibility per fill area and legend entry, display
 * strings, and Int64 space figures with double usage percentages. It extends
 * INotifyPropertyChanged, so implementers raise PropertyChanged for bound views when values
 * change. InfoPanelStatus takes the DiscInfoPanelStatus states, and RefreshDeviceGraphicalInfo is
 * its only method.
 */
using DotNetCommon.Enums; 
using System;
using System.ComponentModel;

namespace DotNetCommon.Interfaces
{
    public interface IDeviceGraphicalInfo : INotifyPropertyChanged
    {
        System.Windows.Visibility VisibilityFinalized { get; }
        System.Windows.Visibility VisibilityNoDeviceFill { get; }
        System.Windows.Visibility VisibilityCustomDeviceFill { get; }
        System.Windows.Visibility VisibilityEmptyDeviceFill { get; }
        System.Windows.Visibility VisibilityUsedSpaceFill { get; }
        System.Windows.Visibility VisibilityPlannedSpaceFill {get; }
        System.Windows.Visibility VisibilityExceededSpaceFill {get; }
        System.Windows.Visibility VisibilityLegend { get; }
        System.Windows.Visibility VisibilityFreeSpaceLegend { get; }
        System.Windows.Visibility VisibilityUsedSpaceLegend { get; }
        System.Windows.Visibility VisibilityPlannedSpaceLegend { get; }
        System.Windows.Visibility VisibilityExceededSpaceLegend { get; }
        string MediaTypeStr { get; }
        string MediaSizeStr { get; }
        string FileSystemStr { get; }
        string AvailableSpaceStr { get; }
        string PlannedSpaceStr { get; }
        string ExceededSpaceStr { get; }
        string UsedSpaceStr { get; }
        string DT10YouAreUsingSpaceStr { get; }
        DiscInfoPanelStatus InfoPanelStatus { get; set; }
        /// <summary>
        /// Of the space figures, FreeSpace, UsedSpace and PlannedSpace are settable, while
        /// MaxSpace, AvailableSpace and ExceededSpace are read-only and come from the implementer
        /// alone.
        /// </summary>
        Int64 MaxSpace { get; } 
        Int64 FreeSpace { get; set; }
        Int64 AvailableSpace { get; }
        Int64 UsedSpace { get; set; }
        Int64 PlannedSpace { get; set; } 
        Int64 ExceededSpace { get; }
        double UsedSpacePercentage { get; }
        double PlannedSpacePercentage { get; }
        void RefreshDeviceGraphicalInfo();
    }
}
