using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Reflection;
using System.ServiceModel;
using System.IO;
using System.ServiceModel.Channels;

using DotNetCommon.ViewModel.Wizards;

using UacHelper.SharedClasses;
using EngineLib;
using DotNetCommon.Utils;
using DotNetCommon.Model.ImageCatalog;

namespace DotNetCommon.AdminRightsFeatures
{
    /// <summary>
    /// This class decides which operations should be to run with admin rights and which
    /// of them - only with premissions for current user.
    /// </summary>
    public partial class AdminOperationsDecider
    {
        private System.Diagnostics.Process process;
        private IWriteUsbProgressCallback _callbackInstance;

        /// <summary>
        /// Determines whether the current user has admin rights.
        /// </summary>
        public bool IsAdminRigts
        {
            get { return DTClient.AdminRightsFeatures.UACHelper.IsAdminRights(); }
        }

        public IAdminRequiredOperations PipeProxy
        {
            set
            {
                pipeProxy = value;
            }
            get
            {
                // The cast is taken before the null check; casting null gives null, and the null
                // test below short-circuits before State is read.
                IClientChannel pipeAsClientChannel = (IClientChannel)pipeProxy;
                // A faulted or closed channel cannot be reused, so a fresh one is made from the
                // factory; Created or Opened channels are kept.
                if (pipeProxy == null || pipeAsClientChannel.State == CommunicationState.Faulted ||
                      pipeAsClientChannel.State == CommunicationState.Closed)
                {
                    try
                    {
                        if (pipeProxy != null)
                        {
                            // Only a Closed channel is disposed here; a Faulted one is simply
                            // dropped.
                            if (pipeAsClientChannel.State == CommunicationState.Closed)
                            {
                                pipeAsClientChannel.Dispose();
                            }

                            pipeProxy = null;
                        }
                    }
                    catch (Exception)
                    {
                    }
                    pipeProxy = pipeFactory.CreateChannel();
                }

                // This operation could take a few minutes
                ((IClientChannel)pipeProxy).OperationTimeout = TimeSpan.FromMinutes(10);
                // The timeout is set on every read, so a newly created channel also gets the ten
                // minute limit.
                return pipeProxy;
            }
        }

        public IWriteUsbProgressCallback CallbackInstance
        {
            get { return _callbackInstance; }
            set
            {
                // The dummy callback set in the constructor means this is not null once the
                // constructor has run.
                this._callbackInstance = value;
                if (adminOperationsService != null)
                {
                    // In-process and piped calls report progress to the same callback object.
                    adminOperationsService.Callback = value;
                }
                // The factory binds the callback instance at creation, so a new callback needs a
                // new factory and drops the current proxy.
                RecreateFactory();
            }
        }

        /// <summary>
        /// Startup all needed services (if nessesary) and create their proxies.
        /// </summary>
        public AdminOperationsDecider()
        {
            process = new System.Diagnostics.Process();
            // The helper executable is expected next to the running assembly.
            process.StartInfo = new System.Diagnostics.ProcessStartInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\DTLiteHelper.exe");
            // This runs before adminOperationsService is created, so the setter skips the service
            // assignment here but still builds the pipe factory.
            CallbackInstance = new CallbackHandlerDummy();
            adminOperationsService = new DTUltraHelper.AdminOperationsService();
            // These are static, so every AdminOperationsService instance shares the engine and the
            // UI synchronization context captured here.
            DTUltraHelper.AdminOperationsService.DaemonEngine = EngineHelper.DaemonEngine;
            // SynchronizationContext.Current is null when the constructor runs off a thread
            // without a context.
            DTUltraHelper.AdminOperationsService.SynchronizationContext = SynchronizationContext.Current;
        }

        /// <summary>
        /// All four binding timeouts are ten minutes to match the operation timeout set in
        /// PipeProxy, since disk operations can run that long.
        /// </summary>
        private void RecreateFactory()
        {
            NetNamedPipeBinding pipeBinding = new NetNamedPipeBinding();
            pipeBinding.SendTimeout = TimeSpan.FromMinutes(10);
            pipeBinding.CloseTimeout = TimeSpan.FromMinutes(10);
            pipeBinding.OpenTimeout = TimeSpan.FromMinutes(10);
            pipeBinding.ReceiveTimeout = TimeSpan.FromMinutes(10);
            pipeFactory = new DuplexChannelFactory<IAdminRequiredOperations>(CallbackInstance,
               pipeBinding,
               new EndpointAddress("net.pipe://localhost/DT10PipeBame"));
            // Reset pipeProxy member.
            PipeProxy = null;
        }

        /// <summary>
        /// Tries to ping helper-process on each second some times.
        /// Returns false if can't ping.
        /// </summary>
        public bool Ping()
        {
            // Up to five attempts one second apart, since a freshly started helper may not be
            // listening yet.
            int timeoutSum = 5000;
            int timeout = 1000;
            int timeoutSumExecuted = 0; 
            while (timeoutSumExecuted < timeoutSum)
            {
                try
                {
                    // PipeProxy is read on each attempt, so a channel that faulted on a failed
                    // call is replaced before the next try.
                    return PipeProxy.Ping();
                }
                catch (Exception)
                {}

                timeoutSumExecuted += timeout;
                // The sleep also follows the last failed attempt, so a failing Ping takes about
                // five seconds.
                Thread.Sleep(timeout);
            }

            return false;
        }

        /// <summary>
        /// Try to shutdown helper-process.
        /// </summary>
        public void SendShutdownCommand()
        {
            try
            {
                // When running as administrator no helper process was started, so there is nothing
                // to shut down.
                if (!IsAdminRigts)
                {
                    // The field is used, not PipeProxy, so no new channel is created just to send
                    // the shutdown; a null field throws and is swallowed.
                    pipeProxy.SendShutdownCommand();
                }
            }
            catch (Exception)
            {}
        }

        /// <summary>
        /// Installs bus service if user doesn't have permissions
        /// </summary>
        public void InstallBusService()
        {

            if (IsAdminRigts)
            {
                adminOperationsService.InstallBusService();
            }
            else
            {
                // The helper is started, used once and shut down; a Ping failure skips the call
                // and the shutdown with no message.
                if (StartService() && Ping())
                {
                    try
                    {
                        PipeProxy.InstallBusService();
                    }
                    catch (System.TimeoutException)
                    {
                        DTClient.View.SecondaryWindows.DTMessageBox.Show(System.Windows.Application.Current.MainWindow,
                            DTLocalization.GetString(8737),
                            "Initialization Error",
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    }
                    // Runs after a timeout too, so the helper is asked to exit whatever the
                    // result.
                    SendShutdownCommand();
                }
            }
        }

        /// <summary>
        /// Initializes the DAEMON Tools engine.
        /// Called on the start of the application.
        /// </summary>
        /// <returns>Is process process started successfully.</returns>
        public bool Initialization(IntPtr WndHandle, out int adminRequired, out int rebootRequired)
        {
            // The out values stay zero when the helper cannot be started or reached.
            adminRequired = 0;
            rebootRequired = 0;

            if (IsAdminRigts)
            {
                adminOperationsService.Initialization(WndHandle, ref adminRequired, ref rebootRequired);
                return true;
            }
            else
            {
                if (StartService() && Ping())
                {
                    // Exceptions from the piped call are not caught here, and the shutdown below
                    // is then skipped.
                    PipeProxy.Initialization(WndHandle, ref adminRequired, ref rebootRequired);
                    SendShutdownCommand();
                    return true;
                }
            }

            return false;
        }

        public int CreateMBR(string physicalDeviceName, string driveLetter, int mbrType, ulong diskSize)
        {
            // Stays access denied when the helper started but did not answer the ping.
            int createMBRres = (int)DiskError.MSC_ERR_ACCESSDENIED;
            if (IsAdminRigts)
            {
                createMBRres = adminOperationsService.CreateMBR(physicalDeviceName, driveLetter, mbrType, diskSize);
            }
            else
            {
                if (StartService())
                {
                    if (Ping())
                    {
                        createMBRres = PipeProxy.CreateMBR(physicalDeviceName, driveLetter, mbrType, diskSize);
                    }
                    else
                    {
                        DTClient.View.SecondaryWindows.DTMessageBox.Show(
                            DTLocalization
                                .GetString(NativeResource.E369_ASSISTANT_USB_ADMIN_RIGHTS_REQUIRED)
                                .Replace("{0}", "UAC"),
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    }
                }
                else
                {
                    // A helper that could not be started is reported as an I/O error rather than
                    // access denied.
                    createMBRres = (int)DiskError.MSC_ERR_IO;;
                }
            }
            return createMBRres;
        }

        public int SetMarkerOfBootablePartition(string driveLetter)
        {
            // Zero is returned both on success paths and when the ping fails; only a failed helper
            // start gives one.
            int res = 0;
            if (IsAdminRigts)
            {
                res = adminOperationsService.SetMarkerOfBootablePartition(driveLetter);
            }
            else
            {
                if (StartService())
                {
                    if (Ping())
                    {
                        res = PipeProxy.SetMarkerOfBootablePartition(driveLetter);
                    }
                    else
                    {
                        DTClient.View.SecondaryWindows.DTMessageBox.Show(
                            DTLocalization
                                .GetString(NativeResource.E369_ASSISTANT_USB_ADMIN_RIGHTS_REQUIRED)
                                .Replace("{0}", "UAC"),
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    }
                }
                else
                {
                    res = 1;
                }
            }

            return res;

        }

        public bool SetFileAssociations(List<ImageExtensionBase> listImageExtensions)
        {
            bool res = false;
            if(IsAdminRigts)
            {
                res = adminOperationsService.SetFileAssociations(listImageExtensions);
            }
            else
            {
                if (StartService())
                {
                    if (Ping())
                    {
                        // A copy of the list is sent over the pipe; the in-process path gets the
                        // caller's list itself.
                        res = PipeProxy.SetFileAssociations(listImageExtensions.ToList());
                    }
                    else
                    {
                        DTClient.View.SecondaryWindows.DTMessageBox.Show(
                            DTLocalization
                                .GetString(NativeResource.E369_ASSISTANT_USB_ADMIN_RIGHTS_REQUIRED)
                                .Replace("{0}", "UAC"),
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    }
                }
            }

            return res;
        }

        public WriteFlashResult FormatDrive(string driveLetter, string fsType, 
            string label, int quickFormat, int clusterSize)
        {
            // Stays Failed when the helper started but did not answer the ping.
            WriteFlashResult res = WriteFlashResult.Failed;

            if (IsAdminRigts)
            {
                res = adminOperationsService.FormatDrive(driveLetter, fsType, label, quickFormat, clusterSize);
            }
            else
            {
                if (StartService())
                {
                    if (Ping())
                    {
                        res = PipeProxy.FormatDrive(driveLetter, fsType, label, quickFormat, clusterSize);
                    }
                    else
                    {
                        DTClient.View.SecondaryWindows.DTMessageBox.Show(
                            DTLocalization
                                .GetString(NativeResource.E369_ASSISTANT_USB_ADMIN_RIGHTS_REQUIRED)
                                .Replace("{0}", "UAC"),
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    }
                }
                else
                {
                    res = WriteFlashResult.MSC_ERR_IO;
                }
            }
            
            return res;
        }


        /// <summary>
        /// The named mutex existing is taken as a sign that a helper is already running, so no
        /// second process is started.
        /// </summary>
        private bool StartService()
        {
            try
            {
                System.Threading.Mutex.OpenExisting("DT10MutexName");
                return true;
            }
            catch (System.Threading.WaitHandleCannotBeOpenedException)
            {
                try
                {
                    // The helper is started in the mode that hosts the pipe service.
                    process.StartInfo.Arguments = "wcfMode";
                    // Start does not wait for the service to listen; callers rely on Ping retrying
                    // for that.
                    process.Start();
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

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
                if (StartService())
                {
                    if (Ping())
                    {
                        res = PipeProxy.CreateBootableFlash(imagePath, drive, password, os, async);
                    }
                    else
                    {
                        DTClient.View.SecondaryWindows.DTMessageBox.Show(
                            DTLocalization
                                .GetString(NativeResource.E369_ASSISTANT_USB_ADMIN_RIGHTS_REQUIRED)
                                .Replace("{0}", "UAC"),
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    }
                }
            }

            return res;
        }

        public GenericUacOperationResult AddMountPoint(string volumeName, string mountPoint)
        {
            // Starts as OK, so a helper that starts but fails the ping still returns OK after
            // showing the error message.
            GenericUacOperationResult result = GenericUacOperationResult.GENERIC_RESULT_OK;

            if (IsAdminRigts)
            {
                result = adminOperationsService.AddMountPoint(volumeName, mountPoint);
            }
            else
            {
                if (StartService())
                {
                    if (Ping())
                    {
                        result = PipeProxy.AddMountPoint(volumeName, mountPoint);
                    }
                    else
                    {
                        DTClient.View.SecondaryWindows.DTMessageBox.Show(
                            DTLocalization
                                .GetString(NativeResource.E369_ASSISTANT_USB_ADMIN_RIGHTS_REQUIRED)
                                .Replace("{0}", "UAC"),
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    }
                }
                else
                {
                    result = GenericUacOperationResult.GENERIC_RESULT_START_HELPER;
                }
            }
            return result;
        }

        public GenericUacOperationResult DeleteMountPoint(string mountPoint)
        {
            // Starts as OK, so a failed ping returns OK after the error message, as in
            // AddMountPoint.
            GenericUacOperationResult result = GenericUacOperationResult.GENERIC_RESULT_OK;

            if (IsAdminRigts)
            {
                result = adminOperationsService.DeleteMountPoint(mountPoint);
            }
            else
            {
                if (StartService())
                {
                    if (Ping())
                    {
                        result = PipeProxy.DeleteMountPoint(mountPoint);
                    }
                    else
                    {
                        DTClient.View.SecondaryWindows.DTMessageBox.Show(
                            DTLocalization
                                .GetString(NativeResource.E369_ASSISTANT_USB_ADMIN_RIGHTS_REQUIRED)
                                .Replace("{0}", "UAC"),
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    }
                }
                else
                {
                    result = GenericUacOperationResult.GENERIC_RESULT_START_HELPER;
                }
            }
            return result;
        }
    }
}
