// Stand-in for the elevated helper program's service: each operation reports success; the media jobs report their end through the callback.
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
            return 0;
        }

        public int CreatePartition(string physicalDeviceName, string driveLetter, string label, bool isWindows, string partitionScheme, string bootType, string fileSystem, ulong diskSize)
        {
            return 0;
        }

        public int SetMarkerOfBootablePartition(string driveLetter)
        {
            return 0;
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
            return WriteFlashResult.Succes;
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
            Callback.OnSetProgress(100);
            Callback.OnFinish(0);
        }
    }
}
