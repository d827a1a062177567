/*
 * Connects the application to a COM bus service and publishes the service object and its device
 * and file-transfer managers through static fields that all callers share. At startup, a failed
 * connection leads to installing the bus service and trying once more. A second failure shows a
 * localized error, and OnStartupAfterEngineInited returns false. When the service stops,
 * OnServiceStopped reconnects without installing, shuts the application down if that fails, and
 * otherwise raises onServiceStoppedEvent.
 */
using System;
using System.Runtime.InteropServices;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using ElriNex;
using DotNetCommon.Utils;
using System.Windows;
using DotNetCommon;

namespace DotNetCommon.App
{
    public abstract class BaseDSServiceApp : BaseApp
    {

        /// <summary>
        /// Each CreateDeviceManager run writes these three fields, so a reconnect replaces the
        /// references for every reader.
        /// </summary>
        public static DSBusService dsBusService;
        public static IDSDeviceManager deviceManager;
        public static IDSFileTransferManager networkDeviceManager;
        public delegate void OnServiceStoppedDelegate();
        public static event OnServiceStoppedDelegate onServiceStoppedEvent;

        protected override bool OnStartupAfterEngineInited()
        {
            base.OnStartupAfterEngineInited();

            if (!CreateDeviceManager())
            {
                TraceWrite("Failed to CreateDeviceManager");
                TraceWrite("AdminOperationsDecider.InstallBusService()");
                // The install is tried only here, at startup; the second CreateDeviceManager call
                // is the only retry.
                AdminOperationsDecider.InstallBusService();
                TraceWrite("Trying to CreateDeviceManager after InstallBusService");
                if (!CreateDeviceManager())
                {
                    TraceWrite("Failed to CreateDeviceManager. Showing message");
                    DTMessageBox.Show(Application.Current.MainWindow, DTLocalization.GetString(8737), "Initialization Error",
                      MessageBoxButton.OK,MessageBoxImage.Error);
                    return false;
                }

            }
            return true;          
        }

	    static private bool CreateDeviceManager()
        {
            try
            {
                // A class that cannot be created throws COMException, which is caught below. An
                // object that is not a DSBusService gives null through the as cast instead of
                // throwing.
                dsBusService =
                        Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("1BB2CAF7-8881-4CE8-B16A-3CA37C7C6F33")))
                        as
                        DSBusService;
                if (dsBusService == null)
                {
                    return false;
                }

                deviceManager = dsBusService.DeviceManager;
                networkDeviceManager = dsBusService.FileTransferManager;

                // The storage folder is read and added to favorites only while the file-transfer
                // service is not stopped. A stopped service still counts as connected.
                if (networkDeviceManager.ServiceStatus != EFTServiceStatus.efsStopped)
                {
                    TFTParameters transportParametrers;
                    networkDeviceManager.GetParameters(out transportParametrers);
                    ShellUtils.AddToFavorites(transportParametrers.bsStorage);
                }
            }
            catch (COMException)
            {
                return false;
            }
            catch (InvalidCastException)
            {
                return false;
            }
            return true;

        }

        /// <summary>
        /// Called when the service stops. It reconnects, and if that fails it shuts the application
        /// down; after a reconnect the subscribers, if any, are told.
        /// </summary>
        public static void OnServiceStopped()
        {
	        if (!CreateDeviceManager())
	        {
		        DTMessageBox.Show(Application.Current.MainWindow, DTLocalization.GetString(8737), "Initialization Error",
					MessageBoxButton.OK, MessageBoxImage.Error);
				Application.Current.Shutdown();
	            return;
	        }
            onServiceStoppedEvent?.Invoke();
        }
    }
}
