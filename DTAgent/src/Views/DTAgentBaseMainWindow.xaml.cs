/*
 * Base window for the agent that wires the main view model, license checks, command-line actions
 * and a shared shutdown path. It registers three window messages by name, so other processes that
 * register the same strings get the same message ids. Subclasses hook WndProc into their window
 * source to handle exit, license and preference messages. Closing is cancelled by default and
 * allowed only after the file-transfer check and the optional exit confirmation pass.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using DotNetCommon.Utils;
using DTAgent.ViewModels;
using System.Windows.Media;
using System.Windows.Interop;
using DTAgent.App;
using System.ComponentModel;
using System.Windows.Media.TextFormatting;
using JalraLia.NET.Common.Utils.Clases;
using Hardcodet.Wpf.TaskbarNotification;

using ToastNotificationControl;
using EngineLib;
using Property = EngineLib.Property;
using ElriNex;


using BaseApp = DTAgent.App.TrayBaseApp;


namespace DTAgent.Views
{
    public class DTAgentBaseMainWindow : Window
    {
        #region DLL API

        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        public static extern uint RegisterWindowMessage(String str);

        #endregion

        #region Properties
        /// <summary>
        /// Statics are registered once, when the type is first used, before any window exists.
        /// </summary>
        protected static uint ExitMessage = RegisterWindowMessage(DotNetCommon.BaseApp.ShutdownAgentMessage);
        protected static uint LicenseChangedMessage = RegisterWindowMessage("{70CE1D07-FF72-4D1A-AAED-F128025ECD57}");
        protected static uint PreferencesChangedMessage = RegisterWindowMessage("{670ea5e2-6f16-4e30-abeb-34649e88a9f6}");

        #endregion

        #region ViewModel
        public MainWindowViewModel Model { get; set; }
        #endregion

        /// <summary>
        /// Runs before a derived constructor body, so Model is set when subclasses subscribe to its
        /// events.
        /// </summary>
        public DTAgentBaseMainWindow()
        {
            ContentRendered += OnContentRendered;
            Closing += MainWindow_Closing;

            // Made globally reachable so dialogs elsewhere can use this window as their owner.
            BaseApp.m_MainWnd = this;
            Model = new MainWindowViewModel();
            DataContext = Model;
        }

        /// <summary>
        /// Runs after the first render, so the license check and command-line actions start once
        /// the window has content.
        /// </summary>
        private void OnContentRendered(object sender, EventArgs e)
        {
            BaseApp.m_License = new DotNetCommon.License.DTLicense(this, true);
            BaseApp.m_License.CheckLicenseAsync();

            ExecuteCommandLineParameters(Model);
            
            // The setting defaults to 1, so the offer check runs unless it has been set to 0.
            if (Convert.ToBoolean(BaseApp.settings.GetInt("ShowOfferNotification", "Config", 1)))
            {
                (DataContext as MainWindowViewModel).CheckOffer();
            }
        }

        /// <summary>
        /// A failed shell mount or encrypted mount shuts the whole application down; autorun only
        /// starts automount and never exits.
        /// </summary>
        public static void ExecuteCommandLineParameters(MainWindowViewModel model)
        {
            if (BaseApp.commandLineParam == TrayBaseApp.CommandLineParam.dcShellMount)
            {
                if (!model.Mount(BaseApp.commandLineAddParam))
                {
                    Application.Current.Shutdown();
                }
            }
            else if (BaseApp.commandLineParam == TrayBaseApp.CommandLineParam.dcShellMountCrypted)
            {
                if (!model.MountAsCrypted(BaseApp.commandLineAddParam))
                {
                    Application.Current.Shutdown();
                }
            }
            else if (BaseApp.commandLineParam == TrayBaseApp.CommandLineParam.dcAutorun)
            {
                model.Automount();
            }
        }

        protected IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            Visual root = HwndSource.FromHwnd(hwnd).RootVisual;
            // Handled only while the source has a root visual. bSilentClose is set first so
            // MainWindow_Closing skips the exit confirmation.
            if (msg == ExitMessage )
            {
                if (root != null)
                {
                    BaseApp.bSilentClose = true;
                    (DataContext as MainWindowViewModel)?.Close();
                    handled = true;
                }
                else
                {
                    handled = false;
                }
            }
            if (msg == LicenseChangedMessage)
            {
                (DataContext as MainWindowViewModel)?.UpdateLicense(wParam, lParam);
                handled = true;
            }

            if (msg == BaseApp.LicenseChangedNotification)
            {
                MainWindowViewModel mainWindowViewModel = DataContext as MainWindowViewModel;
                if (Convert.ToBoolean(BaseApp.settings.GetInt("ShowOfferNotification", "Config", 1)))
                {
                    mainWindowViewModel?.CheckOffer();
                }
                handled = true;
            }

            // Preferences are reloaded, but handled stays as it was.
            if (msg == PreferencesChangedMessage)
            {
                BaseApp.UserPreferencesManager.Reload();
            }

            // Returns zero for every message; the handled flag is the only thing that tells WPF
            // what was consumed.
            return IntPtr.Zero;
        }

        /// <summary>
        /// An active file transfer blocks exit entirely, and so does a "No" to the confirmation;
        /// otherwise the view model unsubscribes and the window closes, which ends the app.
        /// </summary>
        public void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancel starts true, so each early return leaves the window open and only the last
            // line allows the close.
            e.Cancel = true;
            if(BaseApp.IsFileTransfering())
            {
                // The tray stays locked while the modal message is open, so the tray click
                // handlers ignore clicks until it closes.
                BaseApp.bTrayIsLocked = true;
                JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox.DTMessageBox.Show(
                    JalraLia.NET.Common.Localization.DTLocalization.GetString(4388),
                    "DAEMON Tools Ultra",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                BaseApp.bTrayIsLocked = false;

                e.Cancel = true;
                return;
            }

            if (!BaseApp.bSilentClose)
            {
                // Show confirm message
                if (BaseApp.UserPreferencesManager.ConfirmExitTray)
                {
                    BaseApp.bTrayIsLocked = true;
                    if (DTClient.View.SecondaryWindows.MessageBoxWithDoNotShowFromSettings.Show(
                            BaseApp.m_MainWnd,
                            String.Format(JalraLia.NET.Common.Localization.DTLocalization.GetString(6408), "DAEMON Tools Ultra"),
                            null,
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Question,
                            null,
                            BaseApp.UserPreferencesManager.ConfirmExitTray) == MessageBoxResult.No)
                    {
                        BaseApp.bSilentClose = false;
                        BaseApp.bTrayIsLocked = false;
                        e.Cancel = true;
                        return;
                    }
                    BaseApp.bTrayIsLocked = false;
                }
            }
            MainWindowViewModel mainWindowViewModel = DataContext as MainWindowViewModel;
            // The view model is notified only after both checks have passed and just before the
            // close is allowed.
            mainWindowViewModel?.OnClosing();
            e.Cancel = false;
        }
    }
}
