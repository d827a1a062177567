// Stand-in for the elevated helper program's service: with no drive access, each disk operation reports that it could not reach the drive; the media jobs report that end through the callback.
using System;
using System.Collections.Generic;
using EngineLib;
using UacHelper.SharedClasses;

namespace DTUltraHelper
{
    public class AdminOperationsService : IAdminRequiredOperations
    {
        public static IDaemonProEngine DaemonEngine { get; set; }

        public IWriteUsbProgressCallback Callback { get; set; }

        public bool Ping()
        {
            return true;
        }

        public void SendShutdownCommand()
        {
        }

        public void InstallBusService()
        {
        }

        public void CleanAll(ref bool reboot)
        {
            reboot = false;
        }

        public void Initialization(IntPtr WndHandle, ref int adminRequired, ref int rebootRequired)
        {
            DaemonEngine.Initialization(WndHandle, out adminRequired, out rebootRequired);
        }

        public int CreateMBR(string physicalDeviceName, string driveLetter, int mbrType, ulong diskSize)
        {
            return (int)WriteFlashResult.DriveNotFound;
        }

        public int CreatePartition(string physicalDeviceName, string driveLetter, string label, bool isWindows, string partitionScheme, string bootType, string fileSystem, ulong diskSize)
        {
            return (int)WriteFlashResult.DriveNotFound;
        }

        public int SetMarkerOfBootablePartition(string driveLetter)
        {
            return (int)WriteFlashResult.DriveNotFound;
        }

        public bool CheckShellExtensions()
        {
            return true;
        }

        public bool RegisterShellExtensions(bool bRegister)
        {
            return true;
        }

        public bool SetFileAssociations(List<ImageExtensionBase> listImageExtensions)
        {
            return true;
        }

        public WriteFlashResult FormatDrive(string driveLetter, string fsType, string label, int quickFormat, int clusterSize)
        {
            return WriteFlashResult.DriveNotFound;
        }

        public bool CreateBootableFlash(string imagePath, string drive, string password, BootableImageOS os, int isUEFI, int OSIndex, int async)
        {
            Finish();
            return true;
        }

        public bool CreateBootableFlash(string imagePath, string drive, string password, BootableImageOS os, int async)
        {
            return CreateBootableFlash(imagePath, drive, password, os, 0, 0, async);
        }

        public void USBGrabImage(string discLetter, string fileName, bool async)
        {
            Finish();
        }

        public void USBWriteImage(string discLetter, string fileName, string password, bool async)
        {
            Finish();
        }

        public GenericUacOperationResult AddMountPoint(string volumeName, string mountPoint)
        {
            return GenericUacOperationResult.GenericUacOk;
        }

        public GenericUacOperationResult DeleteMountPoint(string mountPoint)
        {
            return GenericUacOperationResult.GenericUacOk;
        }

        private void Finish()
        {
            Callback.OnFinish((int)WriteFlashResult.DriveNotFound);
        }
    }
}
