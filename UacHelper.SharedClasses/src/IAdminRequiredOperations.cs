/*
 * Declares the operations a process asks of the elevated helper over WCF: setup and shutdown, disk
 * partitioning and formatting, shell registration and file associations, bootable flash writing,
 * USB image reads and writes, and mount points. The contract is duplex, so a client must connect
 * with a binding and instance context that supply an IWriteUsbProgressCallback for the helper to
 * call back on.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using EngineLib;
using JalraLia.NET.Common.Interfaces;

namespace UacHelper.SharedClasses
{
    /// <summary>
    /// The elevated helper's pipe contract: the operations the admin-rights decider asks it for.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IWriteUsbProgressCallback))]
    public interface IAdminRequiredOperations : IInterProcessCommunicationServiceWCF
    {
        [OperationContract]
        void SendShutdownCommand();

        [OperationContract]
        void InstallBusService();

        /// <summary>
        /// WCF returns ref parameters in the reply, so the helper's value of reboot reaches the
        /// caller.
        /// </summary>
        [OperationContract]
        void CleanAll(ref bool reboot);

        /// <summary>
        /// The helper fills adminRequired and rebootRequired, and they come back to the caller
        /// through ref, as with CleanAll.
        /// </summary>
        [OperationContract]
        void Initialization(IntPtr WndHandle, ref int adminRequired, ref int rebootRequired);

        [OperationContract]
        int CreateMBR(string physicalDeviceName, string driveLetter, int mbrType, ulong diskSize);

        [OperationContract]
        int CreatePartition(string physicalDeviceName, string driveLetter, string label, bool isWindows, string partitionScheme, string bootType, string fileSystem, ulong diskSize);

        [OperationContract]
        int SetMarkerOfBootablePartition(string driveLetter);

        [OperationContract]
        bool CheckShellExtensions();

        [OperationContract]
        bool RegisterShellExtensions(bool bRegister);

        [OperationContract]
        bool SetFileAssociations(List<ImageExtensionBase> listImageExtensions);

        [OperationContract]
        WriteFlashResult FormatDrive(string driveLetter, string fsType, string label, int quickFormat, int clusterSize);

        [OperationContract]
        bool CreateBootableFlash(string imagePath, string drive, string password, BootableImageOS os, int isUEFI, int OSIndex, int async);

        /// <summary>
        /// A pipe contract cannot hold two operations of one name, so this overload has its own.
        /// </summary>
        [OperationContract(Name = "CreateBootableFlashWithoutIndex")]
        bool CreateBootableFlash(string imagePath, string drive, string password, BootableImageOS os, int async);

        /// <summary>
        /// No operation here is marked one-way, so each is request-reply: even a void call such as
        /// USBGrabImage blocks the caller until the helper answers.
        /// </summary>
        [OperationContract]
        void USBGrabImage(string discLetter, string fileName, bool async);

        [OperationContract]
        void USBWriteImage(string discLetter, string fileName, string password, bool async);

        [OperationContract]
        GenericUacOperationResult AddMountPoint(string volumeName, string mountPoint);

        [OperationContract]
        GenericUacOperationResult DeleteMountPoint(string mountPoint);
    }
}
