/*
 * Two disc type enums whose Description attributes hold display labels; WritableDiscType repeats
 * the CD and DVD values and labels of DiscType.
 */
using System.ComponentModel; 

namespace DotNetCommon.Enums
{
    public enum DiscType      
    {
        [Description("CD - 700 Mb")]
        CD = 1,
        [Description("DVD - 4,448 Mb")]
        DVD = 2,
        [Description("DVD DL - 8,140 Mb")]
        DVD_DL = 3,
        [Description("BD - 25,000 Mb")]
        BD = 4,
        [Description("CUSTOM")]
        CUSTOM = 5
    }

    public enum WritableDiscType
    {
        [Description("CD - 700 Mb")]
        CD = 1,
        [Description("DVD - 4,448 Mb")]
        DVD = 2,
    }
}
