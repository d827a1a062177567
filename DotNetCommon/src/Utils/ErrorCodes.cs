using System;

namespace DotNetCommon.Utils
{
    /// <summary>
    /// Most values below 0x2000 are the same as standard Win32 system error codes, for example 5
    /// for access denied and 0x57 for an invalid parameter. From 0x2002 upward the codes form a
    /// range of their own.
    /// </summary>
    public static class ErrorCodes
    {
        /// <summary>
        /// Success
        /// </summary>
        public const Int32 VIRTUAL_SCSI_SUCCESS = 0x00000000;
        /// <summary>
        /// If the image file you specified in is
        ///  not present.
        /// </summary>
        public const Int32 VIRTUAL_SCSI_FILE_NOT_FOUND = 0x00000002;
        /// <summary>
        /// If the Bus Number is invalid         
        /// </summary>
        public const Int32 VIRTUAL_SCSI_INVALID_BUS = 0x00000003;
        /// <summary>
        /// If there are too many  files open        
        /// </summary>
        public const Int32 VIRTUAL_SCSI_TOO_MANY_OPEN_FILES = 0x00000004;
        /// <summary>
        /// If you don't have the rights to  do the current operation.
        /// </summary>
        public const Int32 VIRTUAL_SCSI_ACCESS_DENIED = 0x00000005;
        /// <summary>
        /// Insufficient resources to complete the operation.
        /// </summary>
        public const Int32 VIRTUAL_SCSI_INSUFFICIENT_RESOURCES = 0x00000008;
        /// <summary>
        /// General failure.
        /// </summary>
        public const Int32 VIRTUAL_SCSI_GEN_FAILURE = 0x0000001F;
        /// <summary>
        /// The kernel level driver is attached to the device        
        /// </summary>
        public const Int32 VIRTUAL_SCSI_SHARING_VIOLATION = 0x00000020;
        /// <summary>
        /// The kernel level driver is not supporting the operation        
        /// </summary>
        public const Int32 VIRTUAL_SCSI_NOT_SUPPORTED = 0x00000032;
        /// <summary>
        /// The virtual device you are trying to delete doesnot exists.
        /// </summary>
        public const Int32 VIRTUAL_SCSI_NOT_EXIST = 0x00000037;
        /// <summary>
        /// The function has got a invalid paramater.         
        /// </summary>
        public const Int32 VIRTUAL_SCSI_INVALID_PARAMETER = 0x00000057;
        /// <summary>
        /// Timed out while adding the new device.        
        /// </summary>
        public const Int32 VIRTUAL_SCSI_IO_TIMEOUT = 0x00000079;
        /// <summary>
        /// The device is already added       
        /// </summary>
        public const Int32 VIRTUAL_SCSI_ALREADY_EXISTS = 0x000000B7;
        /// <summary>
        /// The operation was cancelled.
        /// </summary>
        public const Int32 VIRTUAL_SCSI_OPERATION_ABORTED = 0x000003E3;
        /// <summary>
        /// An I/O operation is pending.
        /// </summary>
        public const Int32 VIRTUAL_SCSI_IO_PENDING = 0x000003E5;
        /// <summary>
        /// The bus was reset.
        /// </summary>
        public const Int32 VIRTUAL_SCSI_ERROR_BUS_RESET = 0x00000457;
        /// <summary>
        /// Nonspecific I/O error.      
        /// </summary>
        public const Int32 VIRTUAL_SCSI_ERROR_IO_DEVICE = 0x0000045D;
        /// <summary>
        /// Incorrect user name or password encountered trying to
        /// connect to a remote drive.
        /// </summary>
        public const Int32 VIRTUAL_SCSI_ERROR_LOGON_FAILURE = 0x0000052E;
        /// <summary>
        /// A password is required to access the resource.
        /// </summary>
        public const Int32 VIRTUAL_SCSI_ERROR_PASSWORD_REQUIRED = 0x000005EA;
        /// <summary>
        /// The specified password is invalid.
        /// </summary>
        public const Int32 VIRTUAL_SCSI_ERROR_INVALID_PASSWORD = 0x000005EB;
        /// <summary>
        /// Unable to recognize the file system on a newly installed
        /// media.
        /// </summary>
        public const Int32 VIRTUAL_SCSI_ERROR_UNRECOGNIZED_MEDIA = 0x000006F9;
        /// <summary>
        /// The specified resource is in use.
        /// </summary>
        public const Int32 VIRTUAL_SCSI_ERROR_IN_USE = 0x00000964;
        /// <summary>
        /// A restart is required to complete the installation. This
        /// message is indicated if ERROR_SUCCESS is returned and a restart
        /// is required.
        /// </summary>
        public const Int32 VIRTUAL_SCSI_ERROR_REBOOT_REQUIRED = 0x00000BC2;
        /// <summary>
        /// Medium not accessible.
        /// </summary>
        public const Int32 VIRTUAL_SCSI_MEDIUM_NOT_ACCESSIBLE = 0x000010E3;
        /// <summary>
        /// Unable to create the device.
        /// </summary>
        public const Int32 VIRTUAL_SCSI_UNABLE_TO_CREATEDEVICE = 0x00002002;
        /// <summary>
        /// SCSI device limit is reached
        /// </summary>
        public const Int32 VIRTUAL_SCSI_MAX_SCSI_DEVICE_ADDED = 0x00002003;
        /// <summary>
        /// A reboot is required.
        /// </summary>
        public const Int32 VIRTUAL_SCSI_REBOOT_REQUIRED = 0x00002004;
        /// <summary>
        /// The physical device is already attached.
        /// </summary>
        public const Int32 VIRTUAL_SCSI_PHYS_DEVICE_ALREADY_ATTACHED = 0x00002005;
        /// <summary>
        /// IDE port limit is reached
        /// </summary>
        public const Int32 VIRTUAL_SCSI_MAX_IDE_DEVICE_ADDED = 0x00002006;
        /// <summary>
        /// DT device limit is reached
        /// </summary>
        public const Int32 VIRTUAL_SCSI_MAX_DT_DEVICE_ADDED = 0x00002007;
        /// <summary>
        /// You have reached the maximum drice to added.
        /// </summary>
        public const Int32 VIRTUAL_SCSI_MAX_HDD_DEVICE_ADDED = 0x00002008;
        /// <summary>
        /// You have reached the maximum  virtual drive to be added.
        /// </summary>
        public const Int32 VIRTUAL_SCSI_MAX_VIRTUAL_DEVICE_ADDED = 0x00002009;

        /// <summary>
        /// Codes after the SCSI limit codes continue the 0x200A and later range. The numbers 0x200E
        /// to 0x2011 are not defined here.
        /// </summary>
        public const Int32 VIRTUAL_ISCSI_TARGET_ALREADY_MOUNTED = 0x0000200A;

        public const Int32 VIRTUAL_SCSI_EMPTY_IMAGE_FILE = 0x0000200B;
        public const Int32 VIRTUAL_SCSI_CUE_NOT_EXIST = 0x0000200C;
        public const Int32 VIRTUAL_SCSI_NO_ARCHIVE_VOLUMES = 0x0000200D;
        public const Int32 VIRTUAL_MASHINE_DISK_NOT_SUPPORTED = 0x00002012;
        public const Int32 VIRTUAL_MASHINE_DISK_SNAPSHOTS_NOT_SUPPORTED = 0x00002013;
        public const Int32 VIRTUAL_MASHINE_DISK_READONLY_NOT_SUPPORED = 0x00002014;
        public const Int32 VIRTUAL_SERVICE_STOPPED = 0x00002015;


    }
}
