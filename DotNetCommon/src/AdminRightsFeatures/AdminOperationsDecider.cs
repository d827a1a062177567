/*
 * Runs privileged disk, USB, shell-extension and file-association operations either directly in
 * this process or through a separate elevated helper process reached over a WCF named pipe. Each
 * operation first checks IsAdminRigts: when it is true the call goes to the in-process
 * adminOperationsService, otherwise StartWCFService and Ping must both succeed before the same
 * call is sent through PipeProxy. The callback object is shared by both paths, and changing it
 * rebuilds the duplex channel factory so later pipe calls deliver callbacks to the new object.
 * Only InstallBusService, CleanAll and Initialization tell the helper to shut down afterwards;
 * every other operation leaves it running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using UacHelper.SharedClasses;
using JalraLia.NET.Common.Interfaces;
using DotNetCommon.ViewModel.Wizards;
using EngineLib;
using DTUltraHelper;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using DotNetCommon.Utils;
using JalraLia.NET.Common.WCF;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.DSEnums;

namespace DotNetCommon.AdminRightsFeatures
{
    /// <summary>
    /// Fills in the base class's helper settings and implements
    /// IInterProcessCommunicationServiceWCF by choosing, per call, between the in-process service
    /// and the pipe proxy.
    /// </summary>
    public class AdminOperationsDecider : BaseAdminOperationsDecider<IAdminRequiredOperations, DTUltraHelper.AdminOperationsService>, IInterProcessCommunicationServiceWCF
    {
        #region implementation of base class

        /// <summary>
        /// Executable name of the elevated helper process, supplied to the base class.
        /// </summary>
        protected override string UacHelperApplicationName
        {
            get
            {
                return "DTLiteHelper.exe";
            }
        }

        /// <summary>
        /// Mutex name supplied to the base class alongside the helper executable name.
        /// </summary>
        protected override string UacHelperApplicationMutex
        {
            get
            {
                return "DT10MutexName";
            }
        }

        protected override string UacHelperPipeName
        {
            get
            {
                return "DT10PipeBame";
            }
        }

        #endregion

        #region interface IInterProcessCommunicationServiceWCF implementation

        #region properties

        /// <summary>
        /// Backing field; stays null until the getter or setter first runs.
        /// </summary>
        private IWriteUsbProgressCallback _callbackInstance;
        public IWriteUsbProgressCallback CallbackInstance
        {
            get
            {
                // Lazily substitutes a CallbackHandlerDummy, so callers of the getter never
                // receive null even before any callback was set.
                return _callbackInstance ?? (_callbackInstance = new CallbackHandlerDummy());
            }
            set
            {
                _callbackInstance = value;
                // The service is null only if the setter runs before the constructor assigns it;
                // the constructor assigns it first, so the in-process path gets the callback too.
                if (adminOperationsService != null)
                    adminOperationsService.Callback = value;
                // The duplex factory captures the callback object when built, so it must be
                // rebuilt for pipe calls to reach the new callback.
                RecreateFactory();
            }
        }

        #endregion

        #region methods

        public AdminOperationsDecider()
        {
            // Must be assigned before CallbackInstance is set below, otherwise the setter would
            // skip forwarding the callback to the service.
            adminOperationsService = new DTUltraHelper.AdminOperationsService();
            DTUltraHelper.AdminOperationsService.DaemonEngine = EngineHelper.DaemonEngine;
            // Captures the constructing thread's synchronization context into a static shared by
            // every instance; it is null when constructed on a thread without one.
            BaseInterProcessCommunicationServiceWCF.SynchronizationContext = SynchronizationContext.Current;
            // The in-process service gets the no-op callback too, until a caller sets its own.
            CallbackInstance = new CallbackHandlerDummy();
        }

        public override void RecreateFactory()
        {
            // Each of the four timeouts is ten minutes, which bounds how long a single pipe call
            // may run before it fails with a timeout.
            NetNamedPipeBinding binding = new NetNamedPipeBinding();
            binding.SendTimeout = TimeSpan.FromMinutes(10);
            binding.CloseTimeout = TimeSpan.FromMinutes(10);
            binding.OpenTimeout = TimeSpan.FromMinutes(10);
            binding.ReceiveTimeout = TimeSpan.FromMinutes(10);
            pipeFactory = new DuplexChannelFactory<IAdminRequiredOperations>(CallbackInstance, binding, new EndpointAddress("net.pipe://localhost/" + UacHelperPipeName));
            // Clears PipeProxy so no proxy built from the previous factory stays in use after the
            // factory is replaced.
            PipeProxy = null;
        }

        /// <summary>
        /// Shuts down the process where service running
        /// </summary>
        public void SendShutdownCommand()
        {
            try
            {
                // Only the pipe path has a helper process to stop; in admin mode the work ran in
                // this process. Any exception from the call is swallowed, so a helper that is
                // already gone causes no error.
                if (!IsAdminRigts)
                {
                    pipeProxy.SendShutdownCommand();
                }
            }
            catch (Exception) 
            {
            }
        }

        public void InstallBusService()
        {
            // Admin path calls the service directly and never shows a message or sends a shutdown.
            if (IsAdminRigts)
            {
                adminOperationsService.InstallBusService();
            }
            else if (StartWCFService() && Ping())
            {
                try 
                {
                    PipeProxy.InstallBusService();
                }
                catch (TimeoutException)
                {
                    // A timeout shows a localized connection error owned by the application's main
                    // window; other exceptions are not caught here and propagate.
                    DTMessageBox.Show(System.Windows.Application.Current.MainWindow, DTLocalization.GetString((int)LocalizationUacHelperStringIndexes.string_CanNotConnectToUsbDrive), "Initialization Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
                // Runs after both success and a caught timeout, so the helper is stopped once the
                // install attempt ends.
                SendShutdownCommand();
            }
        }

        public void CleanAll(out bool reboot)
        {
            // Stays false when the helper cannot be started or pinged, and when the pipe call
            // times out.
            reboot = false;
            if (IsAdminRigts)
            {
                adminOperationsService.CleanAll(ref reboot);
            }
            else
            {
                if (StartWCFService())
                {
                    if (Ping())
                    {
                        try
                        {
                            // A timeout is swallowed, leaving reboot false, and the shutdown below
                            // still runs.
                            PipeProxy.CleanAll(ref reboot);
                        }
                        catch (TimeoutException)
                        {
                        }
                        SendShutdownCommand();
                    }
                }
            }
        }

        public bool Initialization(IntPtr WndHandle, out int adminRequired, out int rebootRequired)
        {
            // Both outputs stay 0 whenever the method returns false.
            adminRequired = 0;
            rebootRequired = 0;

            if (IsAdminRigts)
            {
                adminOperationsService.Initialization(WndHandle, ref adminRequired, ref rebootRequired);
                // True means the operation ran, either in process or through the helper; false
                // means only that the helper could not be started or pinged, and no message is
                // shown in that case.
                return true;
            }
            else if (StartWCFService() && Ping())
            {
                // Not wrapped in a try, so a pipe exception propagates and the shutdown command is
                // not sent.
                PipeProxy.Initialization(WndHandle, ref adminRequired, ref rebootRequired);
                SendShutdownCommand();
                return true;
            }
            return false;
        }

        public int CreateMBR(string physicalDeviceName, string driveLetter, int mbrType, ulong diskSize)
        {
            // Kept at 1 when the helper starts but fails Ping; a start failure instead returns the
            // WriteFlashErrorWinFormat code, so callers can tell the two apart.
            int result = 1;
            if (IsAdminRigts)
            {
                result = adminOperationsService.CreateMBR(physicalDeviceName, driveLetter, mbrType, diskSize);
            }
            else if (StartWCFService())
            {
                if (Ping())
                {
                    // Exceptions from the pipe call are not caught here, unlike in
                    // CreatePartition.
                    result = PipeProxy.CreateMBR(physicalDeviceName, driveLetter, mbrType, diskSize);
                }
                else
                {
                    DTMessageBox.Show(DTLocalization.GetString((int)LocalizationStringIndexes.string_CantStart_0_).Replace("{0}", "UAC"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }
            else 
            {
                result = (int)WriteFlashResult.WriteFlashErrorWinFormat;
            }

            return result;
        }

        public int CreatePartition(string physicalDeviceName, string driveLetter, string label, bool isWindows, string partitionScheme, string bootType, string fileSystem, ulong diskSize)
        {
            // Returned unchanged when Ping fails or when the pipe call throws, since both catch
            // blocks swallow every exception.
            int result = 1;
            if (IsAdminRigts)
            {
                result = adminOperationsService.CreatePartition(physicalDeviceName, driveLetter, label, isWindows, partitionScheme, bootType, fileSystem, diskSize);
            }
            else if (StartWCFService())
            {
                if (Ping())
                {
                    // TimeoutException is caught on its own first, but both handlers do the same
                    // thing, leaving result at 1.
                    try 
                    {
                        result = PipeProxy.CreatePartition(physicalDeviceName, driveLetter, label, isWindows, partitionScheme, bootType, fileSystem, diskSize);
                    }
                    catch (TimeoutException)
                    {
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    DTMessageBox.Show(DTLocalization.GetString((int)LocalizationStringIndexes.string_CantStart_0_).Replace("{0}", "UAC"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }
            else
            {
                // Same start-failure code as CreateMBR, so callers can handle both the same way.
                result = (int)WriteFlashResult.WriteFlashErrorWinFormat;
            }
            return result;
        }

        public int SetMarkerOfBootablePartition(string driveLetter)
        {
            // Starts at 1 and keeps it when the helper starts but does not answer Ping, as when
            // it cannot start, so the caller sees a nonzero value rather than success.
            int result = 1;
            if (IsAdminRigts)
            {
                result = adminOperationsService.SetMarkerOfBootablePartition(driveLetter);
            }
            else if (StartWCFService())
            {
                if (Ping())
                {
                    result = PipeProxy.SetMarkerOfBootablePartition(driveLetter);
                }
                else
                {
                    DTMessageBox.Show(DTLocalization.GetString((int)LocalizationStringIndexes.string_CantStart_0_).Replace("{0}", "UAC"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }
            else
            {
                result = 1;
            }

            return result;
        }

        public bool CheckShellExtensions()
        {
            // False covers both a negative answer and an unreachable helper; the caller cannot
            // tell them apart from the return value.
            bool result = false;
            if (IsAdminRigts)
            {
                result = adminOperationsService.CheckShellExtensions();
            }
            else if (StartWCFService())
            {
                if (Ping())
                {
                    result = PipeProxy.CheckShellExtensions();
                }
                else
                {
                    DTMessageBox.Show(DTLocalization.GetString((int)LocalizationStringIndexes.string_CantStart_0_).Replace("{0}", "UAC"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }
            return result;
        }

        public bool RegisterShellExtensions(bool bRegister)
        {
            // When the helper fails to start nothing is shown and false is returned, the same
            // value as a failed registration.
            bool result = false;
            if (IsAdminRigts)
            {
                result = adminOperationsService.RegisterShellExtensions(bRegister);
            }
            else
            {
                if (StartWCFService())
                {
                    if (Ping())
                    {
                        result = PipeProxy.RegisterShellExtensions(bRegister);
                    }
                    else
                    {
                        DTMessageBox.Show(DTLocalization.GetString((int)LocalizationStringIndexes.string_CantStart_0_).Replace("{0}", "UAC"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    }
                }
            }
            return result;
        }

        public bool SetFileAssociations(List<ImageExtensionBase> listImageExtensions)
        {
            bool result = false;
            if (IsAdminRigts)
            {
                result = adminOperationsService.SetFileAssociations(listImageExtensions);
            }
            else if (StartWCFService())
            {
                if (Ping())
                {
                    // ToList sends a new list holding the same elements, while the admin path
                    // passes the caller's list itself; a null list throws ArgumentNullException
                    // here.
                    result = PipeProxy.SetFileAssociations(listImageExtensions.ToList());
                }
                else
                {
                    DTMessageBox.Show(DTLocalization.GetString((int)LocalizationStringIndexes.string_CantStart_0_).Replace("{0}", "UAC"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }
            return result;
        }

        public WriteFlashResult FormatDrive(string driveLetter, string fsType, string label, int quickFormat, int clusterSize)
        {
            // FormatCommonError is returned when the helper starts but fails Ping; a start failure
            // returns WriteFlashErrorWinFormat instead.
            WriteFlashResult result = WriteFlashResult.FormatCommonError;
            if (IsAdminRigts)
            {
                result = adminOperationsService.FormatDrive(driveLetter, fsType, label, quickFormat, clusterSize);
            }
            else if (StartWCFService())
            {
                if (Ping())
                {
                    result = PipeProxy.FormatDrive(driveLetter, fsType, label, quickFormat, clusterSize);
                }
                else
                {
                    DTMessageBox.Show(DTLocalization.GetString((int)LocalizationStringIndexes.string_CantStart_0_).Replace("{0}", "UAC"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }
            else
            {
                result = WriteFlashResult.WriteFlashErrorWinFormat;
            }
            return result;
        }

        /// <summary>
        /// Overload with UEFI and OS-index arguments; like the shorter overload, it returns false
        /// both when the operation fails and when the helper is unavailable.
        /// </summary>
        public bool CreateBootableFlash(string imagePath, string drive, string password, BootableImageOS os, int isUEFI, int OSIndex, int async)
        {
            bool result = false;
            if (IsAdminRigts)
            {
                result = adminOperationsService.CreateBootableFlash(imagePath, drive, password, os, isUEFI, OSIndex, async);
            }
            else if (StartWCFService())
            {
                if (Ping())
                {
                    result = PipeProxy.CreateBootableFlash(imagePath, drive, password, os, isUEFI, OSIndex, async);
                }
                else
                {
                    DTMessageBox.Show(DTLocalization.GetString((int)LocalizationStringIndexes.string_CantStart_0_).Replace("{0}", "UAC"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }

            }
            return result;
        }

        /// <summary>
        /// Shorter overload that routes the same way but calls the five-argument service method.
        /// </summary>
        public bool CreateBootableFlash(string imagePath, string drive, string password, 
            BootableImageOS os, int async)
        {
            bool res = false;

            if (IsAdminRigts)
            {
                res = adminOperationsService.CreateBootableFlash(imagePath, drive, password, os, async);
            }
            else
            {
                if (StartWCFService())
                {
                    if (Ping())
                    {
                        res = PipeProxy.CreateBootableFlash(imagePath, drive, password, os, async);
                    }
                    else
                    {
                        DTMessageBox.Show(DTLocalization.GetString((int)LocalizationStringIndexes.string_CantStart_0_).Replace("{0}", "UAC"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Returns nothing, so a helper that fails to start goes unreported, while a failed Ping
        /// shows the localized message.
        /// </summary>
        public void USBGrabImage(string discLetter, string fileName, bool async)
        {
            if (IsAdminRigts)
            {
                adminOperationsService.USBGrabImage(discLetter, fileName, async);
            }
            else if (StartWCFService())
            {
                if (Ping())
                {
                    PipeProxy.USBGrabImage(discLetter, fileName, async);
                }
                else
                {
                    DTMessageBox.Show(DTLocalization.GetString((int)LocalizationStringIndexes.string_CantStart_0_).Replace("{0}", "UAC"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Routes like USBGrabImage, passing the password through unchanged to whichever side runs
        /// the write.
        /// </summary>
        public void USBWriteImage(string discLetter, string fileName, string password, bool async)
        {
            if (IsAdminRigts)
            {
                adminOperationsService.USBWriteImage(discLetter, fileName, password, async);
            }
            else if (StartWCFService())
            {
                if (Ping())
                {
                    PipeProxy.USBWriteImage(discLetter, fileName, password, async);
                }
                else
                {
                    DTMessageBox.Show(DTLocalization.GetString((int)LocalizationStringIndexes.string_CantStart_0_).Replace("{0}", "UAC"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }
        }
        
        public GenericUacOperationResult AddMountPoint(string volumeName, string mountPoint)
        {
            // Kept as access denied when the helper starts but fails Ping; a start failure yields
            // GenericUacCantStart, so the three outcomes stay distinct.
            GenericUacOperationResult result = GenericUacOperationResult.GenericUacAccessDenied;
            if (IsAdminRigts)
            {
                result = adminOperationsService.AddMountPoint(volumeName, mountPoint);
            }
            else if (StartWCFService())
            {
                if (Ping())
                {
                    result = PipeProxy.AddMountPoint(volumeName, mountPoint);
                }
                else
                {
                    DTMessageBox.Show(DTLocalization.GetString((int)LocalizationStringIndexes.string_CantStart_0_).Replace("{0}", "UAC"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }
            else
            {
                result = GenericUacOperationResult.GenericUacCantStart;
            }

            return result;
        }

        /// <summary>
        /// Explicit implementation that exposes the base class Ping to callers holding only the
        /// interface.
        /// </summary>
        bool IInterProcessCommunicationServiceWCF.Ping()
        {
            return base.Ping();
        }

        /// <summary>
        /// Starts and checks the helper without running an operation or showing any message; true
        /// only when both steps succeed, and the helper is left running.
        /// </summary>
        public bool StartWCFServiceManualy()
        {
            if (StartWCFService())
            {
                if (Ping())
                {
                    return true;
                }
            }
            return false;
        }

        public GenericUacOperationResult DeleteMountPoint(string mountPoint)
        {
            // Uses the same result codes as AddMountPoint: access denied after a failed Ping,
            // GenericUacCantStart when the helper cannot start.
            GenericUacOperationResult result = GenericUacOperationResult.GenericUacAccessDenied;
            if (IsAdminRigts)
            {
                result = adminOperationsService.DeleteMountPoint(mountPoint);
            }
            else if (StartWCFService())
            {
                if (Ping())
                {
                    result = PipeProxy.DeleteMountPoint(mountPoint);
                }
                else
                {
                    DTMessageBox.Show(DTLocalization.GetString((int)LocalizationStringIndexes.string_CantStart_0_).Replace("{0}", "UAC"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }
            else
            {
                result = GenericUacOperationResult.GenericUacCantStart;
            }

            return result;
        }

        #endregion

        #endregion //interface IInterProcessCommunicationServiceWCF implementation
    }
}
