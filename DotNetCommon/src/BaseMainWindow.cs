/*
 * Hosts the application's main WPF window and ties it to a BaseMainWindowVM that owns the wizard
 * host. The constructor subscribes to window, system and localization events. Once the window is
 * loaded, two message hooks are added: one for this class and one for subclasses. They handle the
 * system-wide registered uninstall-exit and restore messages and device arrival or removal. Wizard
 * buttons and the Backspace key step the current wizard and report to EventAggregator which
 * catalog is shown. A close must pass RequestClose and an optional exit confirmation before
 * OnClosingAllowed fires the closing event and saves preferences.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Microsoft.Win32;
using JalraLia.NET.Common;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.Utils.ExtensionMethods;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using JalraLia.NET.Common.DSBaseWindow;
using DotNetCommon.Utils;
using DotNetCommon.ViewModel.Wizards.Base;
using DotNetCommon.ViewModel.Base;
using System.Linq;

namespace DotNetCommon
{
    public class BaseMainWindow : PositionStateRememberingWindow
    {
        #region External functions



        /// <summary>
        /// RegisterWindowMessage returns the same id for the same string in every process, so
        /// another program can post these messages to this window. The ids are assigned at runtime
        /// and stored in the two static fields below.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern uint RegisterWindowMessage(string lpString);

        protected static uint UninstallExit;
        protected static uint RestoreWindow;
        private const uint WM_CLOSE = 0x0010;
        private const uint WM_QUERYENDSESSION = 0x0011;
        private const uint WM_ENDSESSION = 0x0016;
        private const uint WM_GETMINMAXINFO = 0x0024;
        private const Int32 WS_DISABLED = 0x08000000;
        /// <summary>
        /// When true, WindowClosing skips the exit confirmation prompt. It is set by Close(true)
        /// and never cleared here.
        /// </summary>
        public bool ForceClose;
        private const uint WM_DEVICECHANGE = 0x0219;
        /// <summary>
        /// These are the wParam values of WM_DEVICECHANGE that WndProc reacts to: a device has
        /// arrived, or its removal is complete.
        /// </summary>
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, Int32 dwNewLong);

        /// <summary>
        /// Index of the window style word for GetWindowLong and SetWindowLong, used to read and
        /// reapply the WS_DISABLED bit.
        /// </summary>
        const int GWL_STYLE = -16;
        /// <summary>
        /// Stays false until content has rendered and is cleared while a restore message is
        /// handled. Restore requests that arrive before the first render or during a restore are
        /// therefore ignored.
        /// </summary>
        bool CanRestoreWindow = false;
        #endregion


        #region Constructors

        public BaseMainWindow(BaseMainWindowVM dataContext)
        {
            BaseMainWindowVM = dataContext;
            DataContext = dataContext;

            UninstallExit = RegisterWindowMessage(BaseApp.UninstallExitMessage);
            RestoreWindow = RegisterWindowMessage(BaseApp.MainWindowRestoreMessage);
            // Every language change calls the virtual UpdateLicense, so subclasses can refresh
            // license text in the new language.
            TranslationManager.Instance.LanguageChanged += (s, a) => UpdateLicense();
            // The OS session may end only while no device operation is in progress; see
            // SystemEvents_SessionEnding.
            SystemEvents.SessionEnding+=SystemEvents_SessionEnding;
            Loaded+=(o, s) =>
            {
                // The native handle exists only once the window is loaded, so the message hooks
                // are attached here rather than in the constructor.
                var source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
                source.AddHook(new HwndSourceHook(WndProc));
                source.AddHook(new HwndSourceHook(WndProcVirtual));
                // Show runs only if the window is still hidden. PutWindowOnTop then restores and
                // activates it on a later dispatcher pass.
                if (!IsVisible)
                    Show();
                PutWindowOnTop();
                BaseApp.TraceWrite("*** Launched ***");                
            };
            // Any activation, whether by the user or by PutWindowOnTop, stops the taskbar
            // flashing.
            Activated += (sender, args) => WindowExtensions.StopFlashingWindow(this);
            ContentRendered += OnContentRendered;
            Closing += WindowClosing;
            DragEnter += MainWindow_OnDragEnter;
            KeyDown+=MainWindow_OnKeyDown;
        }
        private void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
        {
            int deviceCount;
            // The device count comes back through the out parameter; the return value is not used.
            // Any nonzero count cancels the session end so a running operation is not cut off.
            EngineHelper.DaemonEngine.GetMediaManager().IsDeviceInProgress(out deviceCount);
            if(deviceCount!=0)
                e.Cancel = true;
        }

        /// <summary>
        /// Backspace acts like the first visible navigation button of the current page, checked in
        /// the order reopen, previous, main window. Nothing happens when the wizard panel is hidden
        /// or none of the three is visible.
        /// </summary>
        protected void MainWindow_OnKeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key==Key.Back && !BaseMainWindowVM.WizardHost.IsHideWizardPanel)
            {
                if (BaseMainWindowVM.WizardHost.CurrentWizard.CurrentPage.Model.ReopenWizardButtonVisibility == Visibility.Visible)
                {
                    ReopenWizardButton_Click(null, null);
                }
                else if (BaseMainWindowVM.WizardHost.CurrentWizard.CurrentPage.Model.PreviousButtonVisibility == Visibility.Visible)
                {
                    BackButton_Click(null, null);
                }
                else if (BaseMainWindowVM.WizardHost.CurrentWizard.CurrentPage.Model.MainWindowButtonVisibility ==Visibility.Visible)
                {
                    MainWindowButton_Click(null, null);
                }
            }
        }

        public void MainWindowButton_Click(object sender, RoutedEventArgs e)
        {
            // Hides the current wizard without resetting it, since resetWizard defaults to false.
            RequestHideWizard(BaseMainWindowVM.WizardHost.CurrentWizard.WizardType);
        }

        public void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // PreviousPressed is true only while this handler runs, so page code it triggers can
            // tell a backward move from a forward one.
            BaseApp.PreviousPressed = true;
            BaseApp.NextPressed = false;
            DTWizardBase wizard = BaseMainWindowVM.WizardHost.CurrentWizard;
            ProjectType projectType = wizard.WizardType;
            // Leaving the first page steps back and hides the wizard unconditionally. On other
            // pages the wizard moves only if the command allows it, and hides the panel only when
            // the wizard model asks for it.
            bool isFirstPage = wizard.CurrentPage == wizard.Pages[0];
            bool result = false;
            if (isFirstPage)
            {
                wizard.MovePreviousCommand.Execute(null);
                HideWizard();
                result = true;
            }
            else
            {
                result = wizard.MovePreviousCommand.CanExecute(null);
                if (result)
                {
                    wizard.MovePreviousCommand.Execute(null);
                    if (wizard.WizardModel.IsHideWizardPanel)
                    {
                        HideWizard();
                    }
                }
            }
            // After a step, listeners learn which catalog is now shown. The listed project types
            // report "IC", with ScanThisPC included only when its first page was left, since &&
            // binds before ||. Every other type reports the catalog type mapped from its project
            // type.
            if (result)
            {
                if (projectType == ProjectType.WritableROM || 
                    projectType == ProjectType.AdvancedMount || 
                    projectType == ProjectType.EditAudioImage || 
                    projectType == ProjectType.EditDataImage || 
                    projectType == ProjectType.AddDrive ||
                    projectType== ProjectType.CatchSettings ||
                    projectType==ProjectType.ScanThisPC && isFirstPage)
                {
                    EventAggregator.FireWizardChanged("IC");
                }
                else
                {
                    EventAggregator.FireWizardChanged(BaseApp.GetWizardCatalogTypeFromProjectType(projectType).ToString());
                }
            }
            BaseApp.PreviousPressed = false;
        }

        public void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // A failed feature check returns here, before either press flag is set.
            if(!BaseMainWindowVM.WizardHost.CurrentWizard.CheckFeatureState())
            {
                return;
            }
            BaseApp.NextPressed = true;
            BaseApp.PreviousPressed = false;
            // A single-page wizard's only page is shown explicitly here. It then always passes the
            // last-page test below.
            if (BaseMainWindowVM.WizardHost.CurrentWizard.Pages.Count == 1)
            {
                BaseMainWindowVM.WizardHost.CurrentWizard.OnShowPage(BaseMainWindowVM.WizardHost.CurrentWizard.CurrentPage, null);
            }
            if (BaseMainWindowVM.WizardHost.CurrentWizard != null)
            {
                // On the last page, Next acts as Finish, but only when the page accepts the move.
                // The wizard then finishes, hides that page, rewinds to its first page, returns
                // the window to its first main page, hides the wizard with its progress bar and
                // reports "IC". On any other page, Next just moves forward.
                if (BaseMainWindowVM.WizardHost.CurrentWizard.CurrentPage == BaseMainWindowVM.WizardHost.CurrentWizard.Pages[BaseMainWindowVM.WizardHost.CurrentWizard.Pages.Count - 1])
                {
                    if (BaseMainWindowVM.WizardHost.CurrentWizard.CurrentPage.Model.MoveNextPageCommandExecute())
                    {
                        BaseMainWindowVM.WizardHost.CurrentWizard.OnFinish();
                        BaseMainWindowVM.WizardHost.CurrentWizard.CurrentPage.Model.OnHidePage();
                        BaseMainWindowVM.WizardHost.CurrentWizard.CurrentPage = BaseMainWindowVM.WizardHost.CurrentWizard.FirstPage;
                        BaseMainWindowVM.SetFirstMainPage();
                        HideWizard(true);
                        EventAggregator.FireWizardChanged("IC");
                    }
                }
                else
                {

                    BaseMainWindowVM.WizardHost.CurrentWizard.MoveNextCommand.Execute(null);
                }
            }
            BaseApp.NextPressed = false;
        }

        public void ReopenWizardButton_Click(object sender, RoutedEventArgs e)
        {
            BaseApp.NextPressed = true;
            BaseApp.PreviousPressed = false;
            // Acts only on the last page: if the page accepts the move, it is hidden, the wizard
            // rewinds to its first page and the view model reopens it. Otherwise nothing changes.
            if (BaseMainWindowVM.WizardHost.CurrentWizard.CurrentPage == BaseMainWindowVM.WizardHost.CurrentWizard.Pages.Last())
            {
                if (BaseMainWindowVM.WizardHost.CurrentWizard.CurrentPage.Model.MoveNextPageCommandExecute())
                {
                    BaseMainWindowVM.WizardHost.CurrentWizard.CurrentPage.Model.OnHidePage();
                    BaseMainWindowVM.WizardHost.CurrentWizard.CurrentPage = BaseMainWindowVM.WizardHost.CurrentWizard.FirstPage;
                    ReopenWizard();
                }
            }
            BaseApp.NextPressed = false;
        }
        public void RequestShowWizard(ProjectType wizardType)
        {
            BaseMainWindowVM.RequestShowWizard(wizardType);
        }

        #region Hide ShowWizard Section

        /// <summary>
        /// These wrappers forward to the view model, which owns wizard visibility.
        /// removeWizardProgressBar is passed as true only after a finished wizard in
        /// NextButton_Click.
        /// </summary>
        public void RequestHideWizard(ProjectType wizardType, bool resetWizard = false)
        {
            BaseMainWindowVM.RequestHideWizard(wizardType, resetWizard);
        }

        private void HideWizard(bool removeWizardProgressBar = false)
        {
            BaseMainWindowVM.HideWizard(removeWizardProgressBar);
        }

        private void ShowWizard()
        {
            BaseMainWindowVM.ShowWizard();
        }

        private void ReopenWizard()
        {
            BaseMainWindowVM.ReopenWizard();
        }
        #endregion

        #endregion


        #region Close Section

        /// <summary>
        /// Setting ForceClose skips only the exit confirmation. RequestClose must still pass here,
        /// and WindowClosing checks it again when Close raises Closing.
        /// </summary>
        public void Close(bool forceClose)
        {
            if (forceClose)
                ForceClose = true;

            if (RequestClose())
                Close();
        }
        /// <summary>
        /// Runs for every close, including the system menu and Close(bool). The wizard host can
        /// veto first; then the user is asked to confirm unless ForceClose is set; only after both
        /// does OnClosingAllowed run.
        /// </summary>
        protected void WindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!RequestClose())
            {
                e.Cancel = true;
                return;
            }
            if (BaseApp.UserPreferencesManager.ConfirmExit && !ForceClose)
            {
                MessageBoxResult result = DTMessageBox.Show(DTLocalization.GetString(4056), MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result != MessageBoxResult.Yes)
                {
                    e.Cancel = true;

                    return;
                }
            }
            OnClosingAllowed();
        }
        /// <summary>
        /// Called only once closing is certain. Overrides that still want the closing event and the
        /// preference save must call this base version.
        /// </summary>
        protected virtual void OnClosingAllowed()
        {
            EventAggregator.FireApplicationClosing();
            BaseApp.UserPreferencesManager.Save();
        }
        /// <summary>
        /// Only decides and never closes the window. With requestUserPermission, it asks one yes/no
        /// question chosen by the flags, where a reboot prompt takes precedence over a restart
        /// prompt, and on yes sets the matching BaseApp flag. The wizard host is not consulted on
        /// that path. Without permission the flags are ignored and the result comes from
        /// RequestClose, which shows the unable-to-close message on failure.
        /// </summary>
        public bool RequestCloseWithPermissions(bool requestUserPermission,bool applicationRestartRequired=false, bool systemRebootRequired=false)
        {
            if(IsAnyDialogOpened)
            {
                return false;
            }
            if(requestUserPermission)
            {
                if(applicationRestartRequired && !systemRebootRequired)
                {
                    if(DTMessageBox.Show(DTLocalization.GetString(8462), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        BaseApp.RestartApplication = true;
                        return true;
                    }
                }
                else if(systemRebootRequired)
                {
                    if(DTMessageBox.Show(DTLocalization.GetString(8461), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        BaseApp.RestartSystem = true;
                        return true;
                    }
                }
                else if(DTMessageBox.Show(DTLocalization.GetString(4056), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    return true;
                }
                return false;
            }
            else
            {
                return RequestClose();
            }
        }
        /// <summary>
        /// Returns false while any dialog is open and true when the wizard host agrees to close.
        /// Otherwise it may show a modal or non-blocking message, then clears both restart flags so
        /// a declined close leaves no pending restart or reboot.
        /// </summary>
        public bool RequestClose(bool showUnableToCloseMessage=true,bool isModalUnableToCloseMessage=true)
        {
            if(IsAnyDialogOpened)
            {
                return false;
            }
            if (BaseMainWindowVM.WizardHost.RequestClose())
            {
                return true;
            }
            if(showUnableToCloseMessage)
            {
                if(isModalUnableToCloseMessage)
                    DTMessageBox.Show(DTLocalization.GetString(4388), MessageBoxButton.OK, MessageBoxImage.Hand);
                else
                    DTMessageBox.ShowNonBlocking(DTLocalization.GetString(4388), MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            BaseApp.RestartSystem = false;
            BaseApp.RestartApplication = false;
            return false;
        }
        #endregion
        #region Rendering
        private void OnContentRendered(object sender, EventArgs e)
        {
           // The license check is started without waiting. Restore messages are served from this
           // point on.
           BaseApp.m_License.CheckLicenseAsync();
            CanRestoreWindow = true;
        }

        #endregion

        #region Update methods
        /// <summary>
        /// Empty hook for subclasses, called on every language change.
        /// </summary>
        public virtual void UpdateLicense()
        {
           /*What to do when on localization changed*/
        }
        #endregion

        #region WndProcs
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            var window = (BaseMainWindow)HwndSource.FromHwnd(hwnd).RootVisual;
            // Registered ids are unsigned, so msg is compared as uint.
            if ((uint)msg == UninstallExit)
            {
                // daemonTools Pro installer is trying to update application

                if (window != null && BaseMainWindowVM != null && BaseMainWindowVM.WizardHost!=null && BaseMainWindowVM.WizardHost.RequestClose())
                {
                    if (RequestCloseWithPermissions(false, true))
                    {
                        window.Close(true);
                        handled = true;
                    }
            }
                else
                    handled = false;
            }

            if ((uint)msg == RestoreWindow)
            {
                // A restore that arrives before the first render, or while another restore is
                // running, is dropped.
                if (!CanRestoreWindow)
                {
                    return IntPtr.Zero;
                }
                CanRestoreWindow = false;
                // daemonTools Pro installer is trying to restore a window
                bool saveDisableState = false;
                // The disabled style bit is read before activation and set again afterwards, so a
                // window that was disabled ends up disabled again after being brought forward.
                if ((GetWindowLong(hwnd, GWL_STYLE) & WS_DISABLED)!=0)
                {
                    saveDisableState = true;
                }
                window.PutWindowOnTop();

                // Toggling Topmost on and then off raises the window above others without leaving
                // it always on top.
                window.Topmost = true;  // important
                window.Topmost = false; // important
                // The license is checked again on every restore handled here.
                BaseApp.m_License.CheckLicenseAsync();
                if (saveDisableState)
                {
                    SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) | WS_DISABLED);
                }
                CanRestoreWindow = true;
            }

            if (msg == WM_DEVICECHANGE)
            {
                // Only arrival and complete removal raise the event. It goes through the main
                // dispatcher so handlers run on the UI thread.
                var wparam = wParam.ToInt32();
                if (wparam == DBT_DEVICEARRIVAL || wparam == DBT_DEVICEREMOVECOMPLETE)
                {
                    ThreadHelper.ExecuteInMainDispatcher(EventAggregator.FireDiskAddedRemoved);                    
                }
            }
            // Zero is returned for every message, and handled is touched only for the
            // uninstall-exit message, so other hooks and default processing still see everything
            // else.
            return IntPtr.Zero;
        }
        /// <summary>
        /// Added as a second hook after WndProc so subclasses can handle further messages; the base
        /// version does nothing.
        /// </summary>
        protected virtual IntPtr WndProcVirtual(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            return IntPtr.Zero;
        }
        #endregion
        protected virtual void PutWindowOnTop()
        {
            // Queued at Background priority so it runs after pending input and layout work. A
            // minimized window is restored first, then activated, and its flashing stopped.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                    new Action(() =>
                    {
                        if (WindowState == WindowState.Minimized)
                            WindowState = WindowState.Normal;
                        Activate();
                        this.StopFlashingWindow();
                    }));
        }
        protected void MainWindow_OnDragEnter(object sender, DragEventArgs e)
        {
            // Dragging something over the window brings it to the foreground.
            Activate();
        }

        /// <summary>
        /// Set by the constructor. Wizard and close handlers read it without a null check; only
        /// WndProc checks it.
        /// </summary>
        public BaseMainWindowVM BaseMainWindowVM { get;  set; }
    }
}
