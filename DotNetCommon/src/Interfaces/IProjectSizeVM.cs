/*
 * Two contracts: split-file options with a read-only split size, and size selection pairing a
 * settable size with its SizeMeasurement unit.
 */
using DotNetCommon.Enums;
using DotNetCommon.ViewModel;

namespace DotNetCommon.Interfaces
{
    public interface ISplitFileControls
    {
        bool IsSplitFileChecked { get; set; }
        bool IsSplitFileEnabled { get;  }
        uint SplitSize { get; }
    }

    public interface ISizeSelectionControls
    {
      bool IsSizeSelectionEnabled { get; }
      SizeMeasurement SizeMeasurement { get; set; }
      uint Size { get; set; }
    }

}
