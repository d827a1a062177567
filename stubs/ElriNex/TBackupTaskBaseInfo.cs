// Stand-in for the device/backup/file-transfer service's COM type library (ElriNex): the key of a backup task.
using System.Runtime.InteropServices;

namespace ElriNex
{
    /// <summary>
    /// Marshalled COM structure, laid out in declaration order with 8-byte packing.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct TBackupTaskBaseInfo
    {
        /// <summary>
        /// Each field crosses the interop boundary as a BSTR.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string bsId;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsDestDevId;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsSourceDevId;
    }
}
