using System.Runtime.InteropServices;

namespace ElriNex
{
    /// <summary>
    /// Marshalled COM structure, laid out in declaration order with 8-byte packing.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8), TypeIdentifier("6FE0FCBC-62C7-463B-9774-338B026FF43E", "ElriNex.TBackupTaskBaseInfo")]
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
