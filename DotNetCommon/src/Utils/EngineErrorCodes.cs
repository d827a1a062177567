namespace DotNetCommon.Utils
{
    /// <summary>
    /// Result codes of the engine and device service that ErrorHandler turns into text. Values below
    /// 0x2000 are the Win32 codes listed in ErrorCodes; the engine's own codes follow its last one.
    /// </summary>
    public enum EngineErrorCodes
    {
        None = ErrorCodes.VIRTUAL_SCSI_SUCCESS,
        FileNotFound = ErrorCodes.VIRTUAL_SCSI_FILE_NOT_FOUND,
        AccessDenied = ErrorCodes.VIRTUAL_SCSI_ACCESS_DENIED,
        WriteFault = 0x1D,
        VirtualDrivesBusy = ErrorCodes.VIRTUAL_SCSI_SHARING_VIOLATION,
        NotSupported = ErrorCodes.VIRTUAL_SCSI_NOT_SUPPORTED,
        NoDevice = ErrorCodes.VIRTUAL_SCSI_NOT_EXIST,
        SemaphoreTimeout = ErrorCodes.VIRTUAL_SCSI_IO_TIMEOUT,
        AlreadyExist = ErrorCodes.VIRTUAL_SCSI_ALREADY_EXISTS,
        OperationCanceled = ErrorCodes.VIRTUAL_SCSI_OPERATION_ABORTED,
        LogonFailure = ErrorCodes.VIRTUAL_SCSI_ERROR_LOGON_FAILURE,
        DeviceBusy = ErrorCodes.VIRTUAL_SCSI_ERROR_IN_USE,
        UnknownSCSI = ErrorCodes.VIRTUAL_SCSI_MAX_SCSI_DEVICE_ADDED,
        RequiredAdditionalRebootParam = ErrorCodes.VIRTUAL_SCSI_REBOOT_REQUIRED,
        UnknownIDE = ErrorCodes.VIRTUAL_SCSI_MAX_IDE_DEVICE_ADDED,
        UnknownDT = ErrorCodes.VIRTUAL_SCSI_MAX_DT_DEVICE_ADDED,
        UnknownHDD = ErrorCodes.VIRTUAL_SCSI_MAX_HDD_DEVICE_ADDED,
        DriverNotInstalled = ErrorCodes.VIRTUAL_SERVICE_STOPPED + 1,
        ClearDeviceConfigurationError,
        NotForLicense,
        TrueCryptRootVolumeEncrypted,
        USBEmulation,
        HDDConversionError,
        WrongEmuType,
        DTLSendError,
        DTLRunError,
        DTLStopError,
        DTLRestartError,
        HDDLetterNotFound
    }
}
