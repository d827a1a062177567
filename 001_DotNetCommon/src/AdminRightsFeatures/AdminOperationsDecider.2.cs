using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using JalraLia.NET.Common;
using JalraLia.NET.Common.DSEnums;
using JalraLia.NET.Common.Interfaces;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using JalraLia.NET.Common.WCF;
using DotNetCommon.Utils;
using DotNetCommon.ViewModel.Wizards;
using DTUltraHelper;
using EngineLib;
using UacHelper.SharedClasses;

namespace DotNetCommon.AdminRightsFeatures
{
    /// <summary>
    /// Every operation runs in process when already elevated. Otherwise it starts the helper, pings
    /// it, and then calls the same operation over the named pipe. A failed ping shows an error
    /// message and leaves the default result in place.
    /// </summary>
    public class AdminOperationsDecider : BaseAdminOperationsDecider<IAdminRequiredOperations, AdminOperationsService>, IInterProcessCommunicationServiceWCF
    {
        protected override string UacHelperApplicationName
        {
            get
            {
                return "DTUltraHelper.exe";
            }
        }

        protected override string UacHelperApplicationMutex
        {
            get
            {
                return "DTUltraMutexName";
            }
        }
        protected override string UacHelperPipeName
        {
            get
            {
                return "DTUltraPipeBame";
            }
        }

        private IWriteUsbProgressCallback _callbackInstance;
        public IWriteUsbProgressCallback CallbackInstance
        {
            get
            {
                if (_callbackInstance == null)
                {
                    // Falls back to a do-nothing handler so the duplex factory always has a
                    // callback object even when no caller has set one.
                    _callbackInstance = new CallbackHandlerDummy();
                }
                return _callbackInstance;
            }
            set
            {
                _callbackInstance = value;
                if (adminOperationsService != null)
                {
                    adminOperationsService.Callback = value;
                }
                // Setting the callback rebuilds the pipe factory because a duplex factory binds
                // its callback object when it is built; an older factory would keep sending
                // progress to the previous instance.
                RecreateFactory();
            }
        }
        public AdminOperationsDecider()
        {
            adminOperationsService = new AdminOperationsService();
            // The elevated path gets the same engine instance the rest of the program uses.
            AdminOperationsService.DaemonEngine = EngineHelper.DaemonEngine;
            // The shared synchronization context is captured from the constructing thread, so this
            // object should be built on the UI thread if callbacks are to land there.
            JalraLia.NET.Common.WCF.BaseInterProcessCommunicationServiceWCF.SynchronizationContext = SynchronizationContext.Current;
        }
        public override void RecreateFactory()
        {
            var wsBinding = new NetNamedPipeBinding();
            // All four timeouts are ten minutes because formatting, imaging or writing a flash
            // drive can keep one call open that long; shorter defaults would time out work that is
            // still running.
            wsBinding.SendTimeout = TimeSpan.FromMinutes(10);
            wsBinding.CloseTimeout = TimeSpan.FromMinutes(10);
            wsBinding.OpenTimeout = TimeSpan.FromMinutes(10);
            wsBinding.ReceiveTimeout = TimeSpan.FromMinutes(10);

            try
            {
                // If building the factory throws, it is left null instead of the exception going
                // to the caller. The address must match UacHelperPipeName so the helper and this
                // side meet on the same pipe.
                pipeFactory = new DuplexChannelFactory<IAdminRequiredOperations>(CallbackInstance, wsBinding, new EndpointAddress("net.pipe://localhost/DTUltraPipeBame"));
            }
            catch (Exception)
            {
                pipeFactory = null;
            }
            // Clearing the proxy makes the next call open a channel from the new factory rather
            // than reuse one tied to the old callback or binding.
            PipeProxy = null;
        }

        public void SendShutdownCommand()
        {
            try
            {
                //If app is has admin rigts there is no sense to send shutdown command.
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
            if (IsAdminRigts)
            {
                adminOperationsService.InstallBusService();
            }
            else
            {
                if (StartWCFService())
                {
                    if (Ping())
                    {
                        try
                        {
                            PipeProxy.InstallBusService();
                        }
                        catch (TimeoutException)
                        {
                            /*You can cancel dialog, so it throw a timeout exception. Please, don`t remove the try construction*/
                            DTMessageBox.Show(Application.Current.MainWindow, DTLocalization.GetString(8737), "Initialization Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        // The helper is shut down even after a timeout, so a cancelled prompt
                        // leaves no stray elevated process.
                        SendShutdownCommand();
                    }
                    else
                    {
                        DTMessageBox.Show(string.Format(DTLocalization.GetString(6527), "UAC", "DAEMON Tools Ultra"), MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        public void CleanAll(out bool reboot)
        {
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
                            PipeProxy.CleanAll(ref reboot);
                        }
                        catch (TimeoutException)
                        {
                        }
                        // A timeout leaves reboot false, and the helper is still shut down
                        // afterwards.
                        SendShutdownCommand();
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when the work ran, either in process or through the helper. The out
        /// values are zero when it returns false.
        /// </summary>
        public bool Initialization(IntPtr WndHandle, out int adminRequired, out int rebootRequired)
        {
            adminRequired = 0;
            rebootRequired = 0;
            if (IsAdminRigts)
            {
                adminOperationsService.Initialization(WndHandle, ref adminRequired, ref rebootRequired);
                return true;
            }
            else
            {
                if (StartWCFService())
                {
                    if (Ping())
                    {
                        // This call has no timeout handler, so a timeout or a pipe failure goes to
                        // the caller and the helper is not shut down.
                        PipeProxy.Initialization(WndHandle, ref adminRequired, ref rebootRequired);
                        SendShutdownCommand();
                        return true;
                    }
                }
            }
            return false;
        }

        public int CreateMBR(string physicalDeviceName, string driveLetter, int mbrType, ulong diskSize)
        {
            // The starting value 1 is returned when the helper starts but does not answer a ping;
            // 4 is returned when the helper cannot be started at all.
            int result = 1;
            if (IsAdminRigts)
            {
                result = adminOperationsService.CreateMBR(physicalDeviceName, driveLetter, mbrType, diskSize);
            }
            else
            {
                if (StartWCFService())
                {
                    if (Ping())
                    {
                        result = PipeProxy.CreateMBR(physicalDeviceName, driveLetter, mbrType, diskSize);
                    }
                    else
                    {
                        DTMessageBox.Show(string.Format(DTLocalization.GetString(6527),"UAC", "DAEMON Tools Ultra"), MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    result = 4;
                }
            }
            return result;
        }

        public int CreatePartition(string physicalDeviceName, string driveLetter, string label, bool isWindows, string partitionScheme, string bootType,
            string fileSystem, ulong diskSize)
        {
            // Same codes as CreateMBR. Any exception from the helper call is swallowed, so the
            // caller sees the starting value 1 and not an exception.
            int result = 1;
            if (IsAdminRigts)
            {
                result = adminOperationsService.CreatePartition(physicalDeviceName, driveLetter, label, isWindows, partitionScheme, bootType, fileSystem, diskSize);
            }
            else
            {
                if (StartWCFService())
                {
                    if (Ping())
                    {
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
                        DTMessageBox.Show(string.Format(DTLocalization.GetString(6527), "UAC", "DAEMON Tools Ultra"), MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    result = 4;
                }
            }
            return result;
        }

        public int SetMarkerOfBootablePartition(string driveLetter)
        {
            // Here 0 is the starting value and 1 means the helper could not be started, the
            // reverse of the codes in CreateMBR.
            int result = 0;
            if (IsAdminRigts)
            {
                result = adminOperationsService.SetMarkerOfBootablePartition(driveLetter);
            }
            else
            {
                if (StartWCFService())
                {
                    if (Ping())
                    {
                        result = PipeProxy.SetMarkerOfBootablePartition(driveLetter);
                    }
                    else
                    {
                        DTMessageBox.Show(string.Format(DTLocalization.GetString(6527),"UAC", "DAEMON Tools Ultra"), MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    // A helper that cannot be started reports 1, but a helper that fails the ping
                    // leaves the result at 0.
                    result = 1;
                }
            }
            return result;
        }

        public bool RegisterShellExtensions(bool bRegister)
        {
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
                        DTMessageBox.Show(string.Format(DTLocalization.GetString(6527),"UAC", "DAEMON Tools Ultra"), MessageBoxButton.OK, MessageBoxImage.Error);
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
            else
            {
                if (StartWCFService())
                {
                    if (Ping())
                    {
                        // A copy of the list is sent through the helper, while the elevated path
                        // passes the caller's list itself.
                        result = PipeProxy.SetFileAssociations(listImageExtensions.ToList());
                    }
                    else
                    {
                        DTMessageBox.Show(string.Format(DTLocalization.GetString(6527), "UAC", "DAEMON Tools Ultra"), MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            return result;
        }

        public WriteFlashResult FormatDrive(string driveLetter, string fsType, string label, int quickFormat, int clusterSize)
        {
            // A failed ping leaves the generic error, while a helper that cannot be started
            // reports missing admin rights, so callers can tell the two apart.
            WriteFlashResult result = WriteFlashResult.WriteFlash_Error;
            if (IsAdminRigts)
            {
                result = adminOperationsService.FormatDrive(driveLetter, fsType, label, quickFormat, clusterSize);
            }
            else
            {
                if (StartWCFService())
                {
                    if (Ping())
                    {
                        result = PipeProxy.FormatDrive(driveLetter, fsType, label, quickFormat, clusterSize);
                    }
                    else
                    {
                        DTMessageBox.Show(string.Format(DTLocalization.GetString(6527), "UAC", "DAEMON Tools Ultra"), MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    // Only this branch reports missing rights; the elevated path never returns it
                    // from this method.
                    result = WriteFlashResult.WriteFlash_NoAdminRights;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns false both when the work fails and when the helper cannot be reached; only a
        /// failed ping shows a message.
        /// </summary>
        public bool CreateBootableFlash(string imagePath, string drive, string password, BootableImageOS os, int isUEFI, int OSIndex, int async)
        {
            bool result = false;
            if (IsAdminRigts)
            {
                result = adminOperationsService.CreateBootableFlash(imagePath, drive, password, os, isUEFI, OSIndex, async);
            }
            else
            {
                if (StartWCFService())
                {
                    if (Ping())
                    {
                        result = PipeProxy.CreateBootableFlash(imagePath, drive, password, os, isUEFI, OSIndex, async);
                    }
                    else
                    {
                        DTMessageBox.Show(string.Format(DTLocalization.GetString(6527), "UAC", "DAEMON Tools Ultra"), MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// When async is true, progress and completion are expected to arrive through the callback
        /// rather than as a return value.
        /// </summary>
        public void USBGrabImage(string discLetter, string fileName, bool async)
        {
            if (IsAdminRigts)
            {
                adminOperationsService.USBGrabImage(discLetter, fileName, async);
            }
            else
            {
                if (StartWCFService())
                {
                    if (Ping())
                    {
                        PipeProxy.USBGrabImage(discLetter, fileName, async);
                    }
                    else
                    {
                        DTMessageBox.Show(string.Format(DTLocalization.GetString(6527), "UAC", "DAEMON Tools Ultra"), MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        public void USBWriteImage(string discLetter, string fileName, string password, bool async)
        {
            if (IsAdminRigts)
            {
                adminOperationsService.USBWriteImage(discLetter, fileName, password, async);
            }
            else
            {
                if (StartWCFService())
                {
                    if (Ping())
                    {
                        PipeProxy.USBWriteImage(discLetter, fileName, password, async);
                    }
                    else
                    {
                        DTMessageBox.Show(string.Format(DTLocalization.GetString(6527), "UAC", "DAEMON Tools Ultra"), MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        public GenericUacOperationResult AddMountPoint(string volumeName, string mountPoint)
        {
            // None stays as the result when the ping fails, while OperationFailed means the helper
            // could not be started.
            GenericUacOperationResult genericUacOperationResult = GenericUacOperationResult.None;
            if (IsAdminRigts)
            {
                genericUacOperationResult = adminOperationsService.AddMountPoint(volumeName, mountPoint);
            }
            else
            {
                if (StartWCFService())
                {
                    if (Ping())
                    {
                        genericUacOperationResult = PipeProxy.AddMountPoint(volumeName, mountPoint);
                    }
                    else
                    {
                        DTMessageBox.Show(string.Format(DTLocalization.GetString(6527), "UAC", "DAEMON Tools Ultra"), MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    genericUacOperationResult = GenericUacOperationResult.OperationFailed;
                }
            }

            return genericUacOperationResult;
        }

        /// <summary>
        /// The explicit interface member hands on to the base ping, so callers reaching this class
        /// through the interface get the same check used before each operation.
        /// </summary>
        bool IInterProcessCommunicationServiceWCF.Ping()
        {
            return base.Ping();
        }

        /// <summary>
        /// Returns true only when the helper is both started and answering, so callers can bring it
        /// up before the first real operation.
        /// </summary>
        public bool StartWCFServiceManualy()
        {
            if (StartWCFService() && Ping())
            {
                return true;
            }
            return false;
        }

        public GenericUacOperationResult DeleteMountPoint(string mountPoint)
        {
            GenericUacOperationResult genericUacOperationResult = GenericUacOperationResult.None;
            if (IsAdminRigts)
            {
                genericUacOperationResult = adminOperationsService.DeleteMountPoint(mountPoint);
            }
            else
            {
                if (StartWCFService())
                {
                    if (Ping())
                    {
                        genericUacOperationResult = PipeProxy.DeleteMountPoint(mountPoint);
                    }
                    else
                    {
                        DTMessageBox.Show(string.Format(DTLocalization.GetString(6527), "UAC", "DAEMON Tools Ultra"), MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    genericUacOperationResult = GenericUacOperationResult.OperationFailed;
                }
            }

            return genericUacOperationResult;
        }
    }
}
