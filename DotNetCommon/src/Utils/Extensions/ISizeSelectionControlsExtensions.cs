/*
 * Turns a byte count into a size and unit on a size-selection control, rounding up. Anything under
 * 1 MiB falls back to 64 MB, anything over 10 GiB is given in whole GB, and everything else is
 * given in whole MB.
 */
using System;

using DotNetCommon.Enums;
using DotNetCommon.Interfaces;

namespace DotNetCommon.Utils.Extensions {
    public static class ISizeSelectionControlsExtensions
    {
        public static void SetSize(this ISizeSelectionControls controls, long size)
        {
            if (size < Math.Pow(1024, 2))
            {
                controls.Size = 64;
                controls.SizeMeasurement = SizeMeasurement.MB;
            }
            else if (size > Math.Pow(1024, 3) * 10)
            {
                // For example, 12,000,000,000 bytes is over 10 GiB, so it becomes 12 GB (about
                // 11.18 rounded up). 5,000,000 bytes stays in MB and becomes 5 MB.
                controls.Size = (uint)Math.Ceiling(size / Math.Pow(1024, 3));
                controls.SizeMeasurement = SizeMeasurement.GB;
            }
            else
            {
                controls.Size = (uint)Math.Ceiling(size / Math.Pow(1024, 2));
                controls.SizeMeasurement = SizeMeasurement.MB;
            }
        }
    }
}
