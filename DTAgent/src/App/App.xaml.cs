using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using DotNetCommon.Localization;
using DotNetCommon.Utils;
using DTAgent.Views;
using ElriNex;
using EngineLib;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;

namespace DTAgent.App
{
    /// <summary>
    /// The tray program. Without switches it shows the tray icon, one copy per user session.
    /// "/ShellMount image" and "/ShellMountCrypted image" mount the image in a plain window and
    /// exit; "/Autorun" (logon) shows the tray icon and runs the automount.
    /// </summary>
    public partial class TrayBaseApp : Application
    {
        public enum CommandLineParam
        {
            dcNone,
            dcShellMount,
            dcShellMountCrypted,
            dcAutorun
        }

        private const string TrayMutexName = @"Local\DTAgentTray";

        public static Window m_MainWnd;
        public static DotNetCommon.License.DTLicense m_License;
        public static ISettings settings;
        public static CommandLineParam commandLineParam;
        public static string commandLineAddParam;
        public static bool bTrayIsLocked;
        public static bool bSilentClose;
        public static DSBusService dsBusService;
        public static IDSDeviceManager deviceManager;
        public static IDSFileTransferManager networkDeviceManager;

        private static Mutex trayMutex;
        private static TrayUserPreferences _userPreferencesManager;

        public static string GetOSDisplayString()
        {
            return DotNetCommon.BaseApp.GetOSDisplayString();
        }

        /// <summary>
        /// The message the main program's licence pages broadcast after an activation.
        /// </summary>
        public static uint LicenseChangedNotification = DotNetCommon.BaseApp.RegisterWindowMessage(DotNetCommon.BaseApp.LicenseChangedMessage);

        public static TrayUserPreferences UserPreferencesManager
        {
            get { return _userPreferencesManager ?? (_userPreferencesManager = new TrayUserPreferences()); }
        }

        public static bool IsCommandLineMode()
        {
            return commandLineParam == CommandLineParam.dcShellMount || commandLineParam == CommandLineParam.dcShellMountCrypted;
        }

        public static bool IsFileTransfering()
        {
            return (m_MainWnd as DTAgentBaseMainWindow)?.Model?.IsFileTransfering() == true;
        }

        /// <summary>
        /// Connects to the service again after a call failed and subscribes the tray anew. When that
        /// fails too, the program tells the user and ends, unless exitOnFailure is false.
        /// </summary>
        public static void OnServiceStopped(bool exitOnFailure = true)
        {
            if (!ConnectService())
            {
                if (exitOnFailure)
                {
                    DTMessageBox.Show(DTLocalization.GetString(8737), MessageBoxButton.OK, MessageBoxImage.Error);
                    bSilentClose = true;
                    Current.Shutdown();
                }
                return;
            }
            (m_MainWnd as DTAgentBaseMainWindow)?.Model?.SubscribeToInterfaces();
        }

        private static bool ConnectService()
        {
            try
            {
                dsBusService = new DSBusService();
                deviceManager = dsBusService.DeviceManager;
                networkDeviceManager = dsBusService.FileTransferManager;
            }
            catch (COMException)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// When Windows ends the session the program closes without asking.
        /// </summary>
        protected override void OnSessionEnding(SessionEndingCancelEventArgs e)
        {
            bSilentClose = true;
            base.OnSessionEnding(e);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            commandLineParam = CommandLineParam.dcNone;
            commandLineAddParam = "";
            if ((e.Args.Length > 0) && (e.Args[0] == "/ShellMount"))
            {
                commandLineParam = CommandLineParam.dcShellMount;
            }
            else if ((e.Args.Length > 0) && (e.Args[0] == "/ShellMountCrypted"))
            {
                commandLineParam = CommandLineParam.dcShellMountCrypted;
            }
            else if ((e.Args.Length > 0) && (e.Args[0] == "/Autorun"))
            {
                commandLineParam = CommandLineParam.dcAutorun;
            }
            if (e.Args.Length > 1)
            {
                commandLineAddParam = e.Args[1];
            }

            // The main program's key, so that both read the same values.
            RegistryHelper.strRegKey = @"HKEY_CURRENT_USER\Software\JalraLia\" + DotNetCommon.BaseApp.PRODUCT_NAME + @"\";

            if (!IsCommandLineMode())
            {
                trayMutex = new Mutex(true, TrayMutexName, out bool owned);
                if (!owned)
                {
                    Shutdown();
                    return;
                }
            }

            IDaemonProEngine engine = EngineHelper.DaemonEngine;
            engine.Initialization(IntPtr.Zero, out _, out _);
            ILanguageManager langManager = engine.GetLanguageManager();
            TranslationManager.InitLocalization(new EngineStringsTranslationProvider(langManager));
            langManager.Reinit();
            settings = engine.GetSettings();

            if (!ConnectService())
            {
                DTMessageBox.Show(DTLocalization.GetString(8737), MessageBoxButton.OK, MessageBoxImage.Error);
                Shutdown();
                return;
            }

            // A shell mount ends on its own once done, so its window closes without asking.
            bSilentClose = IsCommandLineMode();
            Window window = IsCommandLineMode() ? (Window)new MainWindow() : new TrayMainWindow();
            MainWindow = window;
            window.Show();
        }
    }
}
