// Stand-in for the device/backup/file-transfer service's COM type library (ElriNex): device enums and the file-transfer manager.
namespace ElriNex {
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// Declarations of the COM type library's types. Names and numeric
    /// values must match the library exactly.
    /// </summary>
    public enum EDeviceType {
        
        enNotDefined = -1,
        
        enODD = 0,
        
        enHDD = 1,
        
        enUSB = 2,
        
        enOther = 3,
    }
    
    public enum EHDDFSType {
        
        enNone = 0,
        
        ctDEF = enNone,
        
        enFAT = 1,
        
        enNTFS = 2,
    }
    
    /// <summary>
    /// The values are not contiguous. They are fixed by the type library and must not be
    /// renumbered.
    /// </summary>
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
    public interface IDSFileTransferManager {

        [DispId(0x60020001)]
        EFTServiceStatus ServiceStatus {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [DispId(0x60020001)]
            get;
        }

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(0x60020007)]
        void AddEventHandler([MarshalAs(UnmanagedType.Interface), In] IFileTransferEventsHandler pEventHandler, [In] int nFlags = 0);

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(0x60020009)]
        void GetParameters(out TFTParameters pParameters);

        void RemoveEventHandler(IFileTransferEventsHandler pEventHandler);
        void SetAuthHandler(IFileTransferAuthHandler pAuthHandler);
        TBackupTaskInfo GetBackupTaskById(TBackupTaskBaseInfo info);
        void AddAuthDevice(string bsDevId, int nAuthType, bool bAllow, bool bSave);
        void UpdateAuthDevice(string bsDevId, int nBrowseLevel, int nTransferLevel);
        void CancelTask(int nTaskId);
        void CancelBackupTask(TBackupTaskBaseInfo info);
        void ResendTask(int nTaskId);
        void CancelResend(int nTaskId);
        void StopBrowsingMe(string bsDevId);
    }


    [ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("0895902C-131B-4AA1-98B4-2A5B1CEA3EA6")]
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
    public enum EFTServiceStatus {
        efsStarted,
        efsStopped,
        efsFailedInit,
    }   
}
