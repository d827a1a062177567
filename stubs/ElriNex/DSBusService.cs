// Stand-in for the device/backup/file-transfer service's COM type library (ElriNex): the bus service, its device and backup managers and their types.
using System;
using System.Runtime.InteropServices;

namespace ElriNex
{
    // new DSBusService() makes the in-memory stand-in DSBusServiceClass.
    [ComImport, Guid("1BB2CAF7-8881-4CE8-B16A-3CA37C7C6F33"), CoClass(typeof(DSBusServiceClass))]
    public interface DSBusService
    {
        IDSDeviceManager DeviceManager { get; }
        IDSBackupManager BackupManager { get; }
        IDSFileTransferManager FileTransferManager { get; }
        void CreateHDDImage(TCreateHDDImage pParams, int nFlags, IDSAsyncResultHandler pHandler);
    }

    public interface IDSDeviceManager
    {
        int DevicesCount { get; }
        TDevice GetDevice(int nIndex);
        TDevice GetDeviceById(string bsId);
        void AddEventHandler(IDSDeviceManagerEvents pEventHandler);
        void RemoveEventHandler(IDSDeviceManagerEvents pEventHandler);
        void Mount(string bsPath, string bsPassword, int nFlags, TDeviceEmulationType emulationType, IDSAsyncResultHandler pHandler, string bsParams);
        void MountAsCryptedHDDImage(string bsPath, string bsPassword, int nFlags, IDSAsyncResultHandler pHandler, string bsParams);
        void MountRAM(int nSizeMB, EHDDFSType fsType, string bsParams, IDSAsyncResultHandler pHandler);
        void CreateWritebleODDDevice(string bsPath, string bsPassword, int nFlags, IDSAsyncResultHandler pHandler, EWritebleDiscType discType, string bsParams);
        void ChangeMedia(string bsId, string bsPath, string bsPassword, int nFlags, int nReserved, IDSAsyncResultHandler pHandler);
        void UnmountDevice(string bsId, int nFlags, IDSAsyncResultHandler pHandler);
        void EmptyAllMedia(int nFlags, IDSAsyncResultHandler pHandler);
        void UnmountAll(TIgnoreLock ignoreLock, IDSAsyncResultHandler pHandler);
        void ExecAutomount(IDSAsyncResultHandler pHandler);
    }

    public interface IDSDeviceManagerEvents
    {
        void OnDeviceAdded(string bsDeviceId);
        void OnDeviceRemove(string bsDeviceId);
        void OnDeviceChanged(string bsDeviceId);
    }

    public interface IDSBackupManager
    {
        int TasksCount { get; }
        void GetTaskName(string bsTaskId, out string pbsTaskName);
        void AddEventHandler(IDSBackupManagerEvents pEventHandler);
        void RemoveEventHandler(IDSBackupManagerEvents pEventHandler);
        void EnableAll(IDSAsyncResultHandler pHandler);
        void DisableAll(IDSAsyncResultHandler pHandler);
        void RestoreAllTasks(int nFlags, IDSAsyncResultHandler pHandler);
    }

    public interface IDSBackupManagerEvents
    {
        void OnTaskAdded(string bsTaskId);
        void OnTaskRemoved(string bsTaskId);
        void OnTaskChanged(string bsTaskId, EBackupTaskChangingEvent changeType);
    }

    public enum TIgnoreLock
    {
        ilNone,
        ilFirst,
        ilAll,
    }

    // Keys of the parameter map a mount takes.
    public enum EAttributes
    {
        MountFolderPath,
        ChapTargetLogin,
        ChapTargetPassword,
    }

    public enum EBackupTaskChangingEvent
    {
        ebcStarted,
        ebcSuccessFinish,
        ebcFailedCantMount = 100,
        ebcFailedSourceUnreachable,
        ebcFailedDestinationUnreachable,
        ebcFailedNoFreeSpace,
        ebcFailedBackupProcess,
        ebcFailedInvalidPassword,
    }

    public enum EBackupTaskStatus
    {
        ebtsProcessing,
    }

    // bsDestination is a map with path and name, bsConnDeviceInfo a map with name.
    public struct TBackupTaskInfo
    {
        public string bsName;
        public string bsDestination;
        public string bsConnDeviceInfo;
        public Int32 isDoNotShowNotificationOnPc;
    }

    public struct TTaskProgressInfo
    {
        public Int32 currentFileNumb;
        public Int32 filesNumb;
        public Int32 percentage;
        public string bsCurrFilePath;
    }

    public struct TFSList
    {
    }

    public struct TFSCategory
    {
    }

    public struct TFTCategoriesList
    {
    }
}
