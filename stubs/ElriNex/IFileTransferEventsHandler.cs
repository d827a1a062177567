using System;
using System.Runtime.InteropServices;

namespace ElriNex{
   /// <summary>
   /// COM event sink for the file transfer service. TypeIdentifier with this Guid lets it be
   /// matched by type equivalence, so the Guid and the method order must stay as they are.
   /// </summary>
   [ComImport, Guid("5F82AA3E-98CC-4EE1-B21E-7334DED2061A"),TypeIdentifier]
   public interface IFileTransferEventsHandler
   {
       /// <summary>
       /// DispIds run upward by one from 0x60020000, the numbering a type library gives members in
       /// declaration order. A member added or moved must keep this sequence, or calls reach the
       /// wrong handler.
       /// </summary>
       [DispId(1610743808)]
       void OnDeviceRemoved([In][MarshalAs(UnmanagedType.BStr)] string id);
       [DispId(1610743809)]
       void OnDeviceAdded([In] TNetworkDevice device);
       [DispId(1610743810)]
       void OnDeviceFound([In] TNetworkDevice device);
       [DispId(1610743811)]
       void OnDeviceNotFound([In] Int32 err);
       [DispId(1610743812)]
       void OnSendingTaskStarted([In] Int32 taskID, [In][MarshalAs(UnmanagedType.BStr)] string devName);
       [DispId(1610743813)]
       void OnSendingTaskUpdated([In] Int32 taskID, [In] Int32 fileCnt);
       [DispId(1610743814)]
       void OnFileSendingStarted([In] Int32 taskID, [In][MarshalAs(UnmanagedType.BStr)] string path);
       [DispId(1610743815)]
       void OnSendingUpdateProgress([In] Int32 taskID, [In] Int32 value); 
       [DispId(1610743816)]
       void OnFileSendingFinished([In] Int32 taskID, [In] Int32 err, [In][MarshalAs(UnmanagedType.BStr)] string path);
       [DispId(1610743817)]
       void OnSendingTaskFinished([In] Int32 taskID, [In] Int32 err);
       [DispId(1610743818)]
       void OnReceivingTaskStarted([In] Int32 taskID, [In][MarshalAs(UnmanagedType.BStr)] string devName, [In] Int32 fileCnt); 
       [DispId(1610743819)]
       void OnFileReceivingStarted([In] Int32 taskID, [In][MarshalAs(UnmanagedType.BStr)] string path, [In][MarshalAs(UnmanagedType.BStr)] string tmpPath); 
       [DispId(1610743820)]
       void OnReceivingUpdateProgress([In] Int32 taskID, [In] Int32 value); 
       [DispId(1610743821)]
       void OnFileReceivingFinished([In] Int32 taskID, [In] Int32 err, [MarshalAs(UnmanagedType.BStr)] string path);
       [DispId(1610743822)]
       void OnReceivingTaskFinished([In] Int32 taskID, [In] Int32 err); 
       [DispId(1610743823)]
       void OnAuthDeviceAdded([In][MarshalAs(UnmanagedType.BStr)] string devId, [In][MarshalAs(UnmanagedType.BStr)] string devName, [In]Boolean isAllowed); 
   }

  /// <summary>
  /// Field order, types and Pack = 8 must match the unmanaged record exactly. Reordering or
  /// resizing a field shifts every field after it.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Pack = 8), TypeIdentifier("7E6FA6B5-48E9-4941-935E-C0959D86BA9A", "ElriNex.TNetworkDevice")]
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
    [TypeIdentifier("7E6FA6B5-48E9-4941-935E-C0959D86BA9A", "ElriNex.TDeviceEmulationType")]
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
    [StructLayout(LayoutKind.Sequential, Pack = 8), TypeIdentifier("7E6FA6B5-48E9-4941-935E-C0959D86BA9A", "ElriNex.TDeviceParameters")]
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
    [StructLayout(LayoutKind.Sequential, Pack = 8), TypeIdentifier("7E6FA6B5-48E9-4941-935E-C0959D86BA9A", "ElriNex.TCreateHDDImage")]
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
    [StructLayout(LayoutKind.Sequential, Pack = 8), TypeIdentifier("7E6FA6B5-48E9-4941-935E-C0959D86BA9A", "ElriNex.TFTParameters")]
    public struct TFTParameters
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string bsDevName;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsStorage;
        public Int32 port;
    }
    /// <summary>
    /// Fields mirror the unmanaged device record in order. Adding, removing or reordering any of
    /// them breaks the marshalling.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8), TypeIdentifier("7E6FA6B5-48E9-4941-935E-C0959D86BA9A", "ElriNex.TDevice")]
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
