// Stand-in for the device/backup/file-transfer service's COM type library (ElriNex): the file-transfer sinks and their structs.
using System;
using System.Runtime.InteropServices;

namespace ElriNex{
   /// <summary>
   /// The file transfer service's authorization and network device callbacks.
   /// </summary>
   public interface IFileTransferAuthHandler
   {
       void AuthorizeRequest(string devId, string devName, string ip, Int32 authType);
       void OnAuthorizeWasStopped(string devId, string devName, Int32 err, Int32 authType);
       /// <summary>
       /// DispIds are those of the first type library version; members added since carry none.
       /// </summary>
       [DispId(1610743808)]
       void OnDeviceRemoved([In][MarshalAs(UnmanagedType.BStr)] string id);
       [DispId(1610743809)]
       void OnDeviceAdded([In] TNetworkDevice device);
       [DispId(1610743810)]
       void OnDeviceFound([In] TNetworkDevice device);
       [DispId(1610743811)]
       void OnDeviceNotFound([In] Int32 err);
       void OnDeviceRenamed(string devID, string devName);
   }

   [ComImport, Guid("5F82AA3E-98CC-4EE1-B21E-7334DED2061A")]
   public interface IFileTransferEventsHandler
   {
       void OnPreparingSendingTask(Int32 taskID, string devName);
       [DispId(1610743812)]
       void OnSendingTaskStarted([In] Int32 taskID, [In][MarshalAs(UnmanagedType.BStr)] string devName, Int32 fileCnt);
       [DispId(1610743814)]
       void OnFileSendingStarted([In] Int32 taskID, [In][MarshalAs(UnmanagedType.BStr)] string path);
       [DispId(1610743815)]
       void OnSendingUpdateProgress([In] Int32 taskID, [In] Int32 value); 
       [DispId(1610743816)]
       void OnFileSendingFinished([In] Int32 taskID, [In] Int32 err, Int32 warn, string originalPath, string savedToPath);
       [DispId(1610743817)]
       void OnSendingTaskFinished([In] Int32 taskID, [In] Int32 err, bool repeat);
       [DispId(1610743818)]
       void OnReceivingTaskStarted([In] Int32 taskID, [In][MarshalAs(UnmanagedType.BStr)] string devName, [In] Int32 fileCnt); 
       [DispId(1610743819)]
       void OnFileReceivingStarted([In] Int32 taskID, [In][MarshalAs(UnmanagedType.BStr)] string path, [In][MarshalAs(UnmanagedType.BStr)] string tmpPath); 
       [DispId(1610743820)]
       void OnReceivingUpdateProgress([In] Int32 taskID, string originalPath, [In] Int32 value); 
       [DispId(1610743821)]
       void OnFileReceivingFinished([In] Int32 taskID, [In] Int32 err, Int32 warn, string savedToPath, string originalPath);
       [DispId(1610743822)]
       void OnReceivingTaskFinished([In] Int32 taskID, [In] Int32 err); 
       [DispId(1610743823)]
       void OnAuthDeviceAdded([In][MarshalAs(UnmanagedType.BStr)] string devId, [In][MarshalAs(UnmanagedType.BStr)] string devName, Int32 browseAccessLevel, Int32 transferAccessLevel); 
       void OnAuthDeviceUpdated(string devId, string devName, Int32 browseAccLevel, Int32 transferAccLevel);
       void OnCategoriesRequestStarted(string devId);
       void OnCategoryFound(string devId, TFSCategory cat);
       void OnCategoriesRequestFinished(string devId, string devName, Int32 err);
       void OnRequestContent(string devId, string path, bool foldersOnly);
       void OnRequestContentStarted(string devId);
       void OnRequestContentFinished(string devId, TFSList list, Int32 err);
       void OnSmbStartedBrowsingMe(string devId, string devName);
       void OnSmbFinishedBrowsingMe(string devId, Int32 err);
       void OnStartedBrowsingSmb(string devId, string devName);
       void OnFinishedBrowsingSmb(string devId, Int32 err);
       void OnRemoveFilesStarted(string devId);
       void OnFileRemoved(string devId, Int32 err, string path);
       void OnRemoveFilesFinished(string devId, Int32 err);
       void OnMkDirStarted(string devId);
       void OnMkDirFinished(string devId, Int32 err);
       void OnDownloadTaskStarted(Int32 taskID, string devName);
       void OnOpenInAssociatedApp(string fileUri);
       void OnDownloadTaskFinished(Int32 taskId, Int32 err);
       void OnThumbnailGot(string devId, string forFileUri, string thumbnailPath, Int32 err);

       #region IClientFileTransferEventsHandler
       void OnBackupCreationInitStarted(string devId);
       void OnBackupCategoriesGot(string devId, TFTCategoriesList catList, Int32 err);
       void OnBackupCreationInitFinished(string devId, string devName, Int32 err);
       void OnBackupTaskCreationStarted(string devId, string devName);
       void OnBackupTaskCreationFinished(string devId, Int32 err);
       void OnSmbStartedBackupTaskCreation(string devId, string devName);
       void OnSmbFinishedBackupTaskCreation(string devId, Int32 err);
       #endregion

       #region IFileTransferEventsHandler_1
       void OnRequestFoldersStarted(string devId);
       void OnRequestFoldersFinished(string devId, TFSList list, Int32 err);
       #endregion

       #region IFileTransferEventsHandler_2
       void OnBackupTaskRemoved(TBackupTaskBaseInfo info);
       void OnBackupTaskAdded(TBackupTaskInfo info);
       void OnBackupTaskCurrentStatusUpdated(TBackupTaskBaseInfo info, EBackupTaskStatus status);
       void OnBackupTaskLastStatusUpdated(TBackupTaskBaseInfo info, EBackupTaskChangingEvent status, Int32 err);
       void OnBackupTaskLastBackupTimeUpdated(TBackupTaskBaseInfo info, UInt32 time);
       void OnBackupTaskCommitFinished(TBackupTaskBaseInfo info, Int32 err);
       void OnBackupTasksRemoveFinished(Int32 err);
       void OnBackupTaskStarted(TBackupTaskBaseInfo info);
       void OnBackupTaskFinished(TBackupTaskBaseInfo info, Int32 err);
       void OnSendingBackupProgress(TBackupTaskBaseInfo info, TTaskProgressInfo progress);
       void OnReceivingBackupProgress(TBackupTaskBaseInfo info, TTaskProgressInfo progress);
       #endregion
   }

  /// <summary>
  /// Field order, types and Pack = 8 must match the unmanaged record exactly. Reordering or
  /// resizing a field shifts every field after it.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct TNetworkDevice
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string bsId;
        [MarshalAs(UnmanagedType.BStr)] 
        public string bsName;
        [MarshalAs(UnmanagedType.BStr)] 
        public string bsIp;
        /// <summary>
        /// port and the Int32 flags stay 32-bit to match the unmanaged layout. Fields with a b
        /// prefix are held as Int32 values, not as bool.
        /// </summary>
        public Int32 port; 
        public Int32 type;
        public Int32 bIsFavorite;
    }
    /// <summary>
    /// The numbers are shared with unmanaged code. The enum has no value 1, so there is no member
    /// to stand for it.
    /// </summary>
    public enum TDeviceEmulationType
    {
        etNotDefine = -1, 
        etStandard = 0,
        etSCSI = 2,
        etIDE = 3
    } 
    /// <summary>
    /// Each bSet* field is an Int32 that sits just before the value it concerns. Keep each pair
    /// together and in this order so the layout still matches.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct TDeviceParameters
    {
        public Int32 bSetDvdRegion;
        public Int32 nDvdRegion;
        public Int32 bSetLetter;
        /// <summary>
        /// sbyte is one byte. Widening it to char changes the size and offsets of every field after
        /// it.
        /// </summary>
        public sbyte cLetter;
        public Int32 bSetMountFolder;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsMountFolder;
        public Int32 bSetAttachment;
        [MarshalAs(UnmanagedType.BStr)]
        public string  sAttchedDeviceId;
        public Int32 bVirtualDevicePriority;
        public Int32 bSetMVR;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsVendor;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsModel;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsRevision;
        public Int32 bSetAutoplay;
        public Int32 bAutoplayNotification;
        public Int32 bSetWorkAfterEject;
        public Int32 bWorkAfterEject;
        public Int32 bSetXML;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsPathXML;
    }
    /// <summary>
    /// Layout must match the unmanaged record. nImageSize is 64-bit so sizes above 2 GB fit.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct TCreateHDDImage
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string bsFileName;
        public Int64 nImageSize;
        public Int32 bDynamicSizeImage;
        public Int32 bIsFixed;
        public Int32 bCrypted;
        public Int32 nHashAlgId;
        public Int32 nCryptAlgId;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsPassword;
        /// <summary>
        /// This enum field takes the size of its underlying type in the layout. Changing that type
        /// moves every later field.
        /// </summary>
        public EHDDFSType formatFS;
        public Int32 bQuickFormat;
        public Int32 DriveBootRecord;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsLabel;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsKeyfiles;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsSID;
    }
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct TFTParameters
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string bsDevName;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsStorage;
        public Int32 port;
        // A map of device id to a map of name, bal (browse level) and tal (transfer level).
        [MarshalAs(UnmanagedType.BStr)]
        public string bsDevicesAuth;
    }
    /// <summary>
    /// Fields mirror the unmanaged device record in order. Adding, removing or reordering any of
    /// them breaks the marshalling.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct TDevice
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string bsId;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsName;
        public EDeviceType edDeviceType;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsDeviceType;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsDevicePath;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsSource;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsMountedFolder;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsVolumeName;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsMediaLabel;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsInterface;
        /// <summary>
        /// Takes the values of TDeviceEmulationType above, including -1.
        /// </summary>
        public TDeviceEmulationType emulationType;
        public Int32 bIsAdvancedDevice;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsAttachedId;
        public Int32 bVirtualDevPriority;
        public Int32 nDvdRegion;
        public Int32 bAutoplayNotification;
        public Int32 bIsWritable;
        public Int32 bIsiSCSI;
        public Int32 bWorkAfterEject;
        public Int32 bIsCrypted;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsPathXML;
    }

}
