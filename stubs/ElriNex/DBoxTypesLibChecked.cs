namespace ElriNex {
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// Embedded interop types matched to the COM type library by the identifier. Names and numeric
    /// values must match the library exactly.
    /// </summary>
    [System.Runtime.InteropServices.TypeIdentifierAttribute("7E6FA6B5-48E9-4941-935E-C0959D86BA9A", "ElriNex.EDeviceType")]
    public enum EDeviceType {
        
        enNotDefined = -1,
        
        enODD = 0,
        
        enHDD = 1,
        
        enUSB = 2,
        
        enOther = 3,
    }
    
    [System.Runtime.InteropServices.TypeIdentifierAttribute("7E6FA6B5-48E9-4941-935E-C0959D86BA9A", "ElriNex.EHDDFSType")]
    public enum EHDDFSType {
        
        enNone = 0,
        
        enFAT = 1,
        
        enNTFS = 2,
    }
    
    /// <summary>
    /// The values are not contiguous. They are fixed by the type library and must not be
    /// renumbered.
    /// </summary>
    [System.Runtime.InteropServices.TypeIdentifierAttribute("7E6FA6B5-48E9-4941-935E-C0959D86BA9A", "ElriNex.EWritebleDiscType")]
    public enum EWritebleDiscType {
        
        enCDR = 1,
        
        enDVDR = 5,
        
        enBDR = 13,
    }

    /// <summary>
    /// A COM interface matched by its GUID. Calls go through the listed DispIds, so these must stay
    /// as in the type library.
    /// </summary>
    [ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("84D77B83-E2A7-42B0-B382-640E30A96AD9")]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    public interface IDSFileTransferManager {

        [DispId(0x60020001)]
        EFTServiceStatus ServiceStatus {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [DispId(0x60020001)]
            get;
        }

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(0x60020007)]
        void AddEventHandler([MarshalAs(UnmanagedType.Interface), In] IFileTransferEventsHandler pEventHandler);

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(0x60020009)]
        void GetParameters(out TFTParameters pParameters);
    }


    [ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("0895902C-131B-4AA1-98B4-2A5B1CEA3EA6")]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    public interface IDSAsyncResultHandler {
        
        /// <summary>
        /// The handler receives progress as a percentage. It reports cancellation through the out
        /// int, which is nonzero to cancel.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(0x60020000)]
        void OnActionProcess([In] int nPercent, out int pbIsCanceled);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(0x60020001)]
        void OnActionFinished([In] int nErrorCode);
    }

    /// <summary>
    /// No explicit values, so the members are 0, 1 and 2 by declaration order. Reordering them
    /// would change the meaning of values coming from COM.
    /// </summary>
    [System.Runtime.InteropServices.TypeIdentifierAttribute("7E6FA6B5-48E9-4941-935E-C0959D86BA9A", "ElriNex.EFTServiceStatus")]
    public enum EFTServiceStatus {
        efsStarted,
        efsStopped,
        efsFailedInit,
    }   
}
