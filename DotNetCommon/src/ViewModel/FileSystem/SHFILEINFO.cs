/*
 * Managed copy of the Windows Shell SHFILEINFO struct; field order and the inline 260- and
 * 80-character string sizes must match the native layout.
 */
using System;
using System.Runtime.InteropServices; 

namespace DotNetCommon.ViewModel.FileSystem
{
    public struct SHFILEINFO
    {
        public IntPtr hIcon;
        public int iIcon;
        public uint dwAttributes;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szDisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string szTypeName;       
    };
}
