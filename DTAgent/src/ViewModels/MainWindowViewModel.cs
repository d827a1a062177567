/*
 * Drives the tray icon's menu and notifications by binding WPF menu items to an image catalog, a
 * device list and backup-task commands, and by reacting to device, backup and async-operation
 * callbacks from the engine's COM services. The constructor fills the image and device lists,
 * captures the creating thread's dispatcher and then subscribes to the services, so events arrive
 * only after the collections exist. Mounting records the file, target device, emulation type,
 * crypt flag and serialized attribute map in fields before issuing the asynchronous request.
 * OnActionFinished later reads those fields to retry with a password, resolve a busy device or
 * report the result. Callbacks that may come from other threads are posted to the captured
 * dispatcher before touching bound state.
 */
#region Using directives

using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.Utils.Clases;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using JalraLia.NET.Common.View.SecondaryWindows.WaitDialog;
using ElriNex;
using DotNetCommon.Enums;
using DotNetCommon.Utils;
using DTAgent.App;
using EngineLib;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Hardcodet.Wpf.TaskbarNotification;
using DotNetCommon.View.SecondaryWindows;
using Timer = System.Timers.Timer;
using DTAgent.Utilities;
using DTClient.View.SecondaryWindows;

#endregion

namespace DTAgent.ViewModels
{
    /// <summary>
    /// View model for the tray icon and its menu
    /// </summary>
    public class MainWindowViewModel : NotifyPropertyChangedObject, ElriNex.IDSAsyncResultHandler, ElriNex.IDSDeviceManagerEvents, ElriNex.IDSBackupManagerEvents
    {
        #region Member variables

        /// <summary>
        /// Set only by Automount while autorun is blocked; OnActionFinished releases the block and
        /// clears it after a successful operation.
        /// </summary>
        private IDTAutoplayHandler autoplayHandler = null;
        /// <summary>
        /// Interval in milliseconds between animation frames, passed to the timer by CheckOffer.
        /// </summary>
        private int AnimateSpeed = 170;
        private ToastActionHandler _toastActionHandler = null;
        private FileTransferHandler _fileTransferhandler = null;
        private bool IsCryptImage = false;
        /// <summary>
        /// Re-entrancy guard for UpdateLicense: set for the duration of one license check so a
        /// nested call returns at once.
        /// </summary>
        private bool OfferNotificationShown = false;
        /// <summary>
        /// Backing store for ImagesListMenuItems; FillICList clears and refills it in place rather
        /// than replacing it.
        /// </summary>
        public SortableObservableCollection<ImageMenuItem> _imagesListMenuItems = new SortableObservableCollection<ImageMenuItem>();
        /// <summary>
        /// Device menu entries; changed only by FillDeviceCollection and by the device event
        /// handlers on the dispatcher thread.
        /// </summary>
        private ObservableCollection<DeviceMenuItem> _devicesCollection = new ObservableCollection<DeviceMenuItem>();

        private RelayCommand _manualHelpCommand;
        private RelayCommand _supportRequestCommand;
        private RelayCommand _newBackupTask;
        private RelayCommand _enableAllBackupTasks;
        private RelayCommand _disableAllBackupTasks;
        private RelayCommand _showBackupLog;
        private RelayCommand _close;
        private RelayCommand _openGui;
        /// <summary>
        /// One dialog instance is reused, so the last chosen folder and file name persist between
        /// quick mounts.
        /// </summary>
        private OpenFileDialog openDialog = new OpenFileDialog();
        private RelayCommand _quickMount;
        private ICommand _mountImageCommand;
        private RelayCommand _unmountAll;
        private RelayCommand _removeAll;

        /// <summary>
        /// Serialized attribute map of the latest mount request; ProcessPasswordRequired reloads it
        /// so a password retry keeps attributes such as ReadOnly.
        /// </summary>
        private string sMap;
        /// <summary>
        /// Image path of the pending mount, read by OnActionFinished and the password handlers to
        /// retry or report the result; it holds only the latest request's value.
        /// </summary>
        protected string currentFileMount = null;
        /// <summary>
        /// Device id the pending mount targets; empty or null means a new mount rather than a media
        /// change.
        /// </summary>
        protected string currentDeviceMount = null;
        protected ElriNex.TDeviceEmulationType currentMountEmulationType;
        /// <summary>
        /// Dispatcher of the thread that built this view model; engine callbacks post UI work here.
        /// </summary>
        protected Dispatcher CurrDispatcher;

        #region Icons Animation

        /// <summary>
        /// Index into iconList of the frame TrayIcon shows while the animation timer runs.
        /// </summary>
        private int currentIconNumber = 0;
        /// <summary>
        /// Animation length in seconds; values of zero or below mean the timer runs until stopped.
        /// </summary>
        private int animationPeriod = -1;

        /// <summary>
        /// UTC time the current animation started, used to end it after animationPeriod seconds.
        /// </summary>
        private DateTime startTime;

        /// <summary>
        /// The Animation  timer
        /// </summary>
        private Timer animationTimer = null;

        /// <summary>
        /// Animation frames loaded by FillIconList; TrayIcon indexes it with currentIconNumber.
        /// </summary>
        private List<ImageSource> iconList = new List<ImageSource>();

        #endregion Icons Animation

        #endregion Member variables

        #region Dlls

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int BroadcastSystemMessage(uint flags, ref uint lpInfo, uint Msg, uint wParam, uint lParam);

        [DllImport("DTCommonRes.dll")]
        private static extern bool CheckSPTDInstallation(IntPtr handle, IDaemonProEngine pDaemonEngine, ref bool reboot);

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string Section, string Key, string Default, StringBuilder RetVal, int Size, string FilePath);

        [DllImport("USER32.DLL", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32", EntryPoint = "SetForegroundWindow")]
        public static extern int SetForegroundWindow(IntPtr hwnd);

        #endregion

        /// <summary>
        /// Raised to show a tray balloon; the args carry details text, balloon type, title and
        /// icon.
        /// </summary>
        public event EventHandler<OnShowBalloonEventArgs> OnShowBalloon;
        /// <summary>
        /// Raised before handling a balloon click so the view can drop its balloon of that type.
        /// </summary>
        public event EventHandler<OnShowBalloonEventArgs> OnUnsubscribeBalloon;

        #region Binding Properties

        /// <summary>
        /// Catalog images listed in the tray menu; setting a different collection raises change
        /// notification.
        /// </summary>
        public SortableObservableCollection<ImageMenuItem> ImagesListMenuItems
        {
            get { return _imagesListMenuItems; }
            set
            {
                if (_imagesListMenuItems == value)
                    return;

                _imagesListMenuItems = value;
                OnPropertyChanged("ImagesListMenuItems");
            }
        }

        /// <summary>
        /// Hides the images submenu when the catalog yields no root items.
        /// </summary>
        public Visibility ImagesMenuVisibility
        {
            get
            {
                if (ImagesListMenuItems.Count > 0)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        public ObservableCollection<DeviceMenuItem> DevicesCollection
        {
            get => _devicesCollection;
        }

        /// <summary>
        /// Hides the devices submenu while no devices are known; the device event handlers raise
        /// its change notification.
        /// </summary>
        public Visibility DevicesMenuVisibility
        {
            get
            {
                if (DevicesCollection.Count > 0)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Visible only when devices exist and IsDTLite is true.
        /// </summary>
        public Visibility DevicesMenuVisibilityLite
        {
            get
            {
                if (DevicesCollection.Count > 0 && IsDTLite)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        public bool IsDTLite
        {
            get
            {
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Construction order matters: the lists are filled and the dispatcher captured before
        /// SubscribeToInterfaces, so device events that post to CurrDispatcher always find it set.
        /// </summary>
        public MainWindowViewModel()
        {
            iconList = new List<ImageSource>();

            FillICList();
            FillDeviceCollection();

            CurrDispatcher = Dispatcher.CurrentDispatcher;

            FillIconList();

            SubscribeToInterfaces();
            // Gives the do-not-show-again message box the shared preferences object that stores
            // its suppression flags.
            MessageBoxWithDoNotShowFromSettings.Preferences = TrayBaseApp.UserPreferencesManager;
        }

        /// <summary>
        /// Registers the file-transfer handler as network event and auth handler, and this object
        /// for device and backup events; skipped entirely in command-line mode.
        /// </summary>
        public void SubscribeToInterfaces()
        {
            if (TrayBaseApp.IsCommandLineMode()) return;
            try
            {
                // Handlers are created once; on a later call the existing registrations are
                // removed first so the same handlers are not registered twice.
                if (_toastActionHandler == null && _fileTransferhandler == null)
                {
                    _toastActionHandler = new ToastActionHandler(this);
                    _fileTransferhandler = new FileTransferHandler(_toastActionHandler);
                }
                else
                    UnsubscribeFromInterfaces();

                TrayBaseApp.networkDeviceManager.AddEventHandler(_fileTransferhandler, 0);
                TrayBaseApp.networkDeviceManager.SetAuthHandler(_fileTransferhandler);
                TrayBaseApp.dsBusService.DeviceManager.AddEventHandler(this);
                TrayBaseApp.dsBusService.BackupManager.AddEventHandler(this);
            }
            catch (COMException) { }
        }

        /// <summary>
        /// Reverses SubscribeToInterfaces; any COM failure stops the remaining removals silently.
        /// </summary>
        public void UnsubscribeFromInterfaces()
        {
            if (TrayBaseApp.IsCommandLineMode()) return;
            try
            {
                TrayBaseApp.dsBusService.BackupManager.RemoveEventHandler(this);
                TrayBaseApp.networkDeviceManager.RemoveEventHandler(_fileTransferhandler);
                TrayBaseApp.networkDeviceManager.SetAuthHandler(null);
                
                TrayBaseApp.dsBusService.DeviceManager.RemoveEventHandler(this);
            }
            catch (COMException) {}
        }

        #region Binding Properties

        /// <summary>
        /// Handles the license-changed message: unless wParam is 1 it runs an offline license
        /// check, then refreshes the tooltip, which reads the license text anew.
        /// </summary>
        public void UpdateLicense(IntPtr wParam, IntPtr lparam)
        {
            if (OfferNotificationShown) return;
            OfferNotificationShown = true;

            if (wParam.ToInt32() != 1)
                LicenseChecking(true);

            OfferNotificationShown = false;
            OnPropertyChanged("TrayToolTip");

        }

        /// <summary>
        /// Checks the license through the app's license object, then broadcasts the app's
        /// license-changed message so other windows can refresh; returns the check's result, which
        /// the mount paths use as permission to continue.
        /// </summary>
        private bool LicenseChecking(bool bOfflineCheck = false)
        {
            var needUpdateIcon = TrayBaseApp.m_License.CheckLicense(bOfflineCheck);

            uint info = 0x00000018;
            BroadcastSystemMessage(0x00000010, ref info, TrayBaseApp.LicenseChangedNotification, 0, 0);
            return needUpdateIcon;
        }

        /// <summary>
        /// Builds the license line for the tooltip from the engine's instance info. Trial with days
        /// left and verified shows a text plus the day count; trial unverified with days left,
        /// expired trial, paid and free each map to one text. Any non-free license that is not
        /// verified gets one more text appended. Example: trial, 5 days left, VerifiedLicense 0
        /// gives the unverified-trial text, a space, then the appended text; a subscription license
        /// unverified gives only the appended text, with no leading space since res was empty.
        /// </summary>
        private string GetLicenseInfoText()
        {
            var res = "";

            var info = EngineHelper.DaemonEngine.GetInstanceInfo(0);
            if (info.License == LicenseType.ltTrial)
            {
                if (info.TrialDaysLeft >= 0)
                {
                    if (info.VerifiedLicense == 1)
                    {
                        res = JalraLia.NET.Common.Localization.DTLocalization.GetString(9087) + " " + info.TrialDaysLeft.ToString();
                    }
                    else
                    {
                        res = JalraLia.NET.Common.Localization.DTLocalization.GetString(4459);
                    }
                }
                else
                {
                    res = JalraLia.NET.Common.Localization.DTLocalization.GetString(4940);
                }
            }
            else if (info.License == LicenseType.ltPaid)
            {
                res = JalraLia.NET.Common.Localization.DTLocalization.GetString(4458);
            }
            else if (info.License == LicenseType.ltFree)
            {
                res = JalraLia.NET.Common.Localization.DTLocalization.GetString(4460);
            }
            if ((info.License != LicenseType.ltFree) && (info.VerifiedLicense != 1))
            {
                string addText = JalraLia.NET.Common.Localization.DTLocalization.GetString(64516);
                if (res.Length > 0)
                    res += " ";
                res += addText;
            }
            return res;
        }

        /// <summary>
        /// While the animation timer is enabled returns the current frame; otherwise returns the
        /// static app icon resource, or null if that resource is absent.
        /// </summary>
        public ImageSource TrayIcon
        {
            get
            {
                if (IsAnimationRun())
                {
                    return iconList[currentIconNumber];
                }

                return Application.Current.TryFindResource("UltraAppIcon") as ImageSource;
            }
        }

        /// <summary>
        /// Returns the fixed product name, followed on a new line by the license text when
        /// GetLicenseInfoText gives one.
        /// </summary>
        public string TrayToolTip
        {
            get
            {
                var res = "DAEMON Tools Ultra";

                var text = GetLicenseInfoText();
                if (!string.IsNullOrEmpty(text))
                {
                    res += "\n";
                    res += text;
                }

                return res;
            }
        }

        public string OpenGuiMenuText
        {
            get
            {
                return "DAEMON Tools Ultra";
            }
        }

        /// <summary>
        /// Clears the log balloon first, then opens the main window on its backup page.
        /// </summary>
        public void OnLogBalloonClicked(object sender, RoutedEventArgs e)
        {
            OnUnsubscribeBalloon?.Invoke(this, new OnShowBalloonEventArgs("", OnShowBalloonEventArgs.BalloonType.Log, "", BalloonIcon.None));
            GeneralUtils.LaunchMainWindow("/BackupPage");
        }

        /// <summary>
        /// Clears the offer balloon first, then opens the main window, which also stops the icon
        /// animation.
        /// </summary>
        public void OnOfferExistsBalloonClicked(object sender, RoutedEventArgs e)
        {
            OnUnsubscribeBalloon?.Invoke(this, new OnShowBalloonEventArgs("", OnShowBalloonEventArgs.BalloonType.Offer, "", BalloonIcon.None));
            OpenGui();
        }

        /// <summary>
        /// Visit Community
        /// </summary>
        public ICommand ManualHelpCommand => _manualHelpCommand ?? (_manualHelpCommand = new RelayCommand(VisitCommunity));
        
        public void VisitCommunity()
        {
            System.Diagnostics.Process.Start("https://help.example/");
        }

        /// <summary>
        /// Support Request
        /// </summary>
        public ICommand SupportRequestCommand => _supportRequestCommand ?? (_supportRequestCommand = new RelayCommand(OnSupportRequest));
        
        /// <summary>
        /// Opens the support contact page in the default browser with a query built from the
        /// product, the OS text when available, and the hardware id. The hardware id and email
        /// arrive as character-code arrays; zero codes are dropped and, for the email, also the
        /// 0xFEFE code. The email is added only for a verified subscription license and is
        /// URI-escaped.
        /// </summary>
        public void OnSupportRequest()
        {
            var proc = new Process();
            proc.StartInfo.FileName = "https://support.example/contacts/producttechnicalsupport";
            proc.StartInfo.FileName += "?&product=DAEMON Tools Ultra%205.5.1.1072";
            var sos = App.TrayBaseApp.GetOSDisplayString();
            if (sos != null)
                proc.StartInfo.FileName += $"&os={sos}";
            var info = EngineHelper.DaemonEngine.GetInstanceInfo(0);
            proc.StartInfo.FileName += "&hwkey=";
            StringBuilder hwkey = new StringBuilder();
            foreach (var ch in info.HardwareId)
            {
                if (ch != 0)
                    hwkey.Append((char)ch);
            }
            proc.StartInfo.FileName += hwkey.ToString();
            if ((info.License == LicenseType.ltSubscription) && (info.VerifiedLicense != 0))
            {
                proc.StartInfo.FileName += "&email=";
                StringBuilder mail = new StringBuilder();
                foreach (var ch in info.Email)
                {
                    if ((ch != 0) && (ch != 0xFEFE))
                        mail.Append((char)ch);
                }
                proc.StartInfo.FileName += Uri.EscapeUriString(mail.ToString());
            }

            proc.Start();
        }

        /// <summary>
        /// Create new Backup Task
        /// </summary>
        public ICommand NewBackupTaskCommand => _newBackupTask ?? (_newBackupTask = new RelayCommand(NewBackupTask));
        public void NewBackupTask()
        {
            GeneralUtils.LaunchMainWindow("/BackupWizard");
        }

        /// <summary>
        /// EnableAllBackupTasks
        /// </summary>
        /// 
        public ICommand EnableAllBackupTasksCommand => _enableAllBackupTasks ?? (_enableAllBackupTasks = new RelayCommand(EnableAllBackupTasks, EnableAllTasksCanExecute));
        
        /// <summary>
        /// Enables every backup task, after a Yes/No confirmation when the preference asks for it;
        /// a COM failure is treated as the service having stopped.
        /// </summary>
        public void EnableAllBackupTasks()
        {
            bool proceed = true;
            if (App.TrayBaseApp.UserPreferencesManager.ConfirmEnableBackupTasks)
            {
                if (MessageBoxResult.Yes != DTMessageBox.Show(Application.Current.MainWindow, DTLocalization.GetString(6108), MessageBoxButton.YesNo, MessageBoxImage.Question, null))
                    proceed = false;
            }
            if (proceed)
            {
                try
                {
                    TrayBaseApp.dsBusService.BackupManager.EnableAll(null);
                }
                catch (COMException)
                {
                    TrayBaseApp.OnServiceStopped(false);
                }
            }
        }

        /// <summary>
        /// The command stays disabled while the backup manager reports no tasks; WPF re-queries
        /// this, so it reads the live count.
        /// </summary>
        private bool EnableAllTasksCanExecute()
        {
            return App.TrayBaseApp.dsBusService.BackupManager.TasksCount > 0;
        }

        /// <summary>
        /// DisableAllBackupTasks
        /// </summary>
        public ICommand DisableAllBackupTasksCommand => _disableAllBackupTasks ?? (_disableAllBackupTasks = new RelayCommand(DisableAllBackupTasks, DisableAllTasksCanExecute));
        
        /// <summary>
        /// Uses the same confirmation preference as enabling, with its own prompt text.
        /// </summary>
        public void DisableAllBackupTasks()
        {
            bool proceed = true;
            if (App.TrayBaseApp.UserPreferencesManager.ConfirmEnableBackupTasks)
            {
                if (MessageBoxResult.Yes != DTMessageBox.Show(Application.Current.MainWindow, DTLocalization.GetString(6107), MessageBoxButton.YesNo, MessageBoxImage.Question, null))
                    proceed = false;
            }
            if (proceed)
            {
                try
                {
                    TrayBaseApp.dsBusService.BackupManager.DisableAll(null);
                }
                catch (COMException)
                {
                    TrayBaseApp.OnServiceStopped(false);
                }
            }
        }

        private bool DisableAllTasksCanExecute()
        {
            return App.TrayBaseApp.dsBusService.BackupManager.TasksCount > 0;
        }

        /// <summary>
        /// ShowBackupLog
        /// </summary>
        public ICommand ShowBackupLogCommand => _showBackupLog ?? (_showBackupLog = new RelayCommand(ShowBackupLog, ShowBackupLogCanExecute));
        
        /// <summary>
        /// Shows the last four backup log lines in a balloon. Each line is tab-separated and
        /// rendered as fields 3, 1 and 2 in that order; for example a line "a\tb\tc\td" becomes "d
        /// b c". Any exception, including a line with fewer than four fields, ends the method
        /// without a balloon.
        /// </summary>
        public void ShowBackupLog()
        {
            try
            {
                var lines = File.ReadLines(BackupUtils.GetLogFilePath()).TakeLast(4);
                string res = "";
                foreach (var line in lines)
                {
                    var items = line.Split('\t');
                    res += items[3] + " " + items[1] + " " + items[2] + "\n";
                }

                OnShowBalloon?.Invoke(this, new OnShowBalloonEventArgs(res, OnShowBalloonEventArgs.BalloonType.Log, "", BalloonIcon.None));
            }
            catch (Exception){}
        }

        /// <summary>
        /// Enabled only while the log file exists at the path BackupUtils reports.
        /// </summary>
        private bool ShowBackupLogCanExecute()
        {
            return File.Exists(BackupUtils.GetLogFilePath());
        }

        /// <summary>
        /// Close tray application
        /// </summary>
		public ICommand CloseCommand => _close ?? (_close = new RelayCommand(ExecuteClose));
        /// <summary>
        /// The tray stays locked for the whole confirmation and close; closing goes ahead unless
        /// the confirmation preference is on and the answer is not Yes.
        /// </summary>
        public void ExecuteClose()
        {
            TrayBaseApp.bTrayIsLocked = true;
            bool close = true;
            if (App.TrayBaseApp.UserPreferencesManager.ConfirmExitTray)
            {
                close = MessageBoxWithDoNotShowFromSettings.Show(TrayBaseApp.m_MainWnd, string.Format(JalraLia.NET.Common.Localization.DTLocalization.GetString(6408), "DAEMON Tools Ultra"), null, MessageBoxButton.YesNo, MessageBoxImage.Question, null, TrayBaseApp.UserPreferencesManager.ConfirmExitTray, MessageBoxResult.None, false, 0d) == MessageBoxResult.Yes;
            }
            if (close)
                Close();
            TrayBaseApp.bTrayIsLocked = false;
        }

        /// <summary>
        /// Flags a silent close before closing the main window so its close handling can skip
        /// prompts; this bypasses the confirmation in ExecuteClose.
        /// </summary>
        public void Close()
        {
            TrayBaseApp.bSilentClose = true;
            TrayBaseApp.m_MainWnd.Close();
        }

        /// <summary>
        /// Open DAEMON Tools GUI
        /// </summary>
		public ICommand OpenGuiCommand => _openGui ?? (_openGui = new RelayCommand(OpenGui));
        /// <summary>
        /// Stops the offer animation before opening the main window so the icon returns to the
        /// static one.
        /// </summary>
        private void OpenGui()
        {
            StopAnimation();
            GeneralUtils.LaunchMainWindow("");
        }

        /// <summary>
        /// QuickMount image
        /// </summary>
		public ICommand QuickMountCommand => _quickMount ?? (_quickMount = new RelayCommand(QuickMount));
        private void QuickMount()
        {
            MountDevice();
        }

        /// <summary>
        /// Mount selected image
        /// </summary>
		public ICommand MountImageCommand => _mountImageCommand ?? (_mountImageCommand = new RelayCommand<ImageMenuItem>(MountImage));
        
        /// <summary>
        /// The menu item's Path comes from the catalog and is empty for items without image info.
        /// </summary>
        private void MountImage(ImageMenuItem parameter)
        {
            Mount(parameter.Path);
        }

        /// <summary>
        /// Unmount all
        /// </summary>
		public ICommand UnmountAllCommand => _unmountAll ?? (_unmountAll = new RelayCommand(UnmountAll, UnmountAllCanExecute));
        
        /// <summary>
        /// Ejects media from every device, after an optional confirmation, with a wait dialog shown
        /// until OnActionFinished closes it.
        /// </summary>
        public void UnmountAll()
        {
            bool res = true;
            if (App.TrayBaseApp.UserPreferencesManager.ConfirmUnmountAll)
            {
                res = MessageBoxWithDoNotShowFromSettings.Show(TrayBaseApp.m_MainWnd, JalraLia.NET.Common.Localization.DTLocalization.GetString(4139), null, MessageBoxButton.YesNo, MessageBoxImage.Question, null, TrayBaseApp.UserPreferencesManager.ConfirmUnmountAll, MessageBoxResult.None, false, 0d) == MessageBoxResult.Yes;
            }
            if (res)
            {
                WaitDialog.ShowDialogStatic(JalraLia.NET.Common.Localization.DTLocalization.GetString(236));
                try
                {
                    TrayBaseApp.deviceManager.EmptyAllMedia(1, this);
                }
                catch (COMException)
                {
                    TrayBaseApp.OnServiceStopped(false);
                }
            }
        }

        /// <summary>
        /// Enabled only while at least one optical drive has a source loaded.
        /// </summary>
        private bool UnmountAllCanExecute()
        {
            for (var i = 0; i < _devicesCollection.Count; i++)
            {
                if (_devicesCollection[i].Type == ElriNex.EDeviceType.enODD && !string.IsNullOrEmpty(_devicesCollection[i].Source))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Remove all
        /// </summary>
		public ICommand RemoveAllCommand => _removeAll ?? (_removeAll = new RelayCommand(RemoveAll));
        
        /// <summary>
        /// Removes all devices with no lock ignored; it shares the unmount-all confirmation
        /// preference but uses its own prompt text.
        /// </summary>
        public void RemoveAll()
        {
            bool res = true;
            if (App.TrayBaseApp.UserPreferencesManager.ConfirmUnmountAll)
            {
                res = MessageBoxWithDoNotShowFromSettings.Show(TrayBaseApp.m_MainWnd, JalraLia.NET.Common.Localization.DTLocalization.GetString(4964), null, MessageBoxButton.YesNo, MessageBoxImage.Question, null, TrayBaseApp.UserPreferencesManager.ConfirmUnmountAll, MessageBoxResult.None, false, 0d) == MessageBoxResult.Yes;
            }
            if (res)
            {
                WaitDialog.ShowDialogStatic(JalraLia.NET.Common.Localization.DTLocalization.GetString(9295));
                try
                {
                    TrayBaseApp.deviceManager.UnmountAll(TIgnoreLock.ilNone, this);
                }
                catch (COMException)
                {
                    TrayBaseApp.OnServiceStopped(false);
                }
            }
        }

        public string RemoveAllHeader
        {
            get { return JalraLia.NET.Common.Localization.DTLocalization.GetString(9274); }
        }

        #endregion

        #region Functions

        /// <summary>
        /// Loads the image catalog and rebuilds the images menu from the root folder only;
        /// GetSubItem does not descend into subfolders.
        /// </summary>
        public void FillICList()
        {
            IImageCatalog iCatalog = EngineHelper.DaemonEngine.GetImageCatalog();
            iCatalog.LoadImageCatalogFile(null, 1);
            ITreeItems treeItems;
            iCatalog.GetRootFolder(out treeItems);
            ImagesListMenuItems.Clear();
            GetSubItem(treeItems);
            OnPropertyChanged("ImagesListMenuItems");
            OnPropertyChanged("ImagesMenuVisibility");
        }

        /// <summary>
        /// Rebuilds the device menu from the device manager by index; on a COM failure the list
        /// keeps whatever was added before the failure and the service is reported stopped.
        /// </summary>
        public void FillDeviceCollection()
        {
            _devicesCollection.Clear();
            try
            {
                for (int i = 0; i < TrayBaseApp.deviceManager.DevicesCount; i++)
                {
                    _devicesCollection.Add(new DeviceMenuItem(this, TrayBaseApp.deviceManager.GetDevice(i).bsId));
                }
            }
            catch (COMException)
            {
                TrayBaseApp.OnServiceStopped(false);
            }
            OnPropertyChanged("DevicesCollection");
            OnPropertyChanged("DevicesMenuVisibility");
        }

        /// <summary>
        /// Adds one menu item per entry of the given tree level; entries with no image info still
        /// appear, with an empty path.
        /// </summary>
        private void GetSubItem(ITreeItems treeItems)
        {
            int treeItemsCount = 0;
            treeItems.Count(out treeItemsCount);
            for (int i = 0; i < treeItemsCount; i++)
            {
                ITreeItem treeItem;
                treeItems.GetItem(i, out treeItem);
                IImageInfo imageInfo;
                treeItem.GetImageInfo(out imageInfo);
                string calcPath = "";

                if (imageInfo != null)
                {
                    calcPath = imageInfo.Path;
                }
                var imagemenuitem = new ImageMenuItem
                {
                    Name = treeItem.Name,
                    Path = calcPath
                };

                ImagesListMenuItems.Add(imagemenuitem);
            }
        }

        /// <summary>
        /// Mounts a file as an encrypted hard-disk image. An already mounted file is opened
        /// instead, and in command-line mode the app then shuts down. IsCryptImage is set so a
        /// password retry from OnActionFinished calls the crypted mount again. A read-only file
        /// needs confirmation and is mounted with ReadOnly=1. Returns false if the license check
        /// fails, the user declines, or the mounted-check hits a COM failure.
        /// </summary>
        public bool MountAsCrypted(string filePath)
        {

            var map = new SerializableMap();
            sMap = "";
            // Each mount re-checks the license; a false result ends the mount silently.
            if (!LicenseChecking(false)) return false;
            TDevice device = default(TDevice);

            try
            {
                if (IsImageMounted(filePath, out device))
                {
                    DeviceUtils.OpenMountedImage(device);
                    if (App.TrayBaseApp.IsCommandLineMode()) ShutdownApp();
                    return true;
                }
            }
            catch (COMException)
            {
                TrayBaseApp.OnServiceStopped(false);
                return false;
            }

            currentFileMount = filePath;
            IsCryptImage = true;
            try
            {
                var info = new FileInfo(filePath);

                if (info.IsReadOnly && info.Exists)
                {
                    if (DTMessageBox.Show(JalraLia.NET.Common.Localization.DTLocalization.GetString(8692), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return false;
                    map.AddPair("ReadOnly", "1");
                }
            }
            catch (IOException) { }
            // The map is serialized into sMap before the request so a later password prompt can
            // reload it.
            map.SaveMap(out sMap);

            WaitDialog.ShowDialogStatic(JalraLia.NET.Common.Localization.DTLocalization.GetString(4225));
            try
            {
                TrayBaseApp.deviceManager.MountAsCryptedHDDImage(filePath, "", 0, this, sMap);
                // Sends an analytics event with the image type only after the mount request is
                // issued without a COM error.
                new SenderGoogleAnalytics().SendMessageEventAsImageType(filePath);
            }
            catch (COMException)
            {
                TrayBaseApp.OnServiceStopped(false);
            }
            return true;
        }

        /// <summary>
        /// Asks for an image file through the reusable open dialog and mounts it, optionally into
        /// the given device; the tray stays locked while the dialog is open.
        /// </summary>
        public void MountDevice(string devId = null)
        {
            if (!LicenseChecking(false))
            {
                return;
            }

            
            openDialog.Filter = EngineHelper.GetReadImageMask(ImagesType.AllInOne);
            openDialog.CheckFileExists = true;
            TrayBaseApp.bTrayIsLocked = true;
            if (openDialog.ShowDialog() == true)
            {
                Mount(openDialog.FileName, false, null, devId);
                new SenderGoogleAnalytics().SendMessageEvent("Application", "MountSource", "Explorer");
                new SenderGoogleAnalytics().SendMessageEvent("Application", "MountWay", "QuickMount");
            }
            TrayBaseApp.bTrayIsLocked = false;
        }

        /// <summary>
        /// Mounts an image and returns without waiting; the result arrives in OnActionFinished.
        /// Steps: license check, open an already mounted file instead, confirm read-only HDD
        /// images, apply catalog defaults (mount folder, drive letter, emulation, read-only and HDD
        /// type, DVD region) into an attribute map, pick a device, then mount or change media. A
        /// false return means the request was not issued; true means it was issued or the file was
        /// already mounted.
        /// </summary>
        public bool Mount(string filePath, bool advancedMount = false, string imagePassword = null, string mountDeviceId = null)
        {
            var map = new SerializableMap();
            sMap = "";
            // Cleared so a password retry for this mount uses the plain mount path, not the
            // crypted one.
            IsCryptImage = false;
            if (!LicenseChecking(false)) return false;
            try
            {
                TDevice device = default(TDevice);
                if (IsImageMounted(filePath, out device))
                {
                    DeviceUtils.OpenMountedImage(device);
                    if (App.TrayBaseApp.IsCommandLineMode()) ShutdownApp();
                    return true;
                }
            }
            catch (COMException)
            {
                TrayBaseApp.OnServiceStopped(false);
                return false;
            }

            currentFileMount = filePath;
            // Reset to standard before the catalog defaults may override it, so values from a
            // previous mount do not carry over.
            currentMountEmulationType = TDeviceEmulationType.etStandard;
            var isHDD = EngineHelper.IsHDD(filePath);
            if (isHDD)
            {
                try
                {
                    var info = new FileInfo(filePath);

                    if (info.Exists && info.IsReadOnly)
                    {
                        if (DTMessageBox.Show(JalraLia.NET.Common.Localization.DTLocalization.GetString(8692), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return false;
                        map.AddPair("ReadOnly", "1");
                    }
                }
                catch (IOException) { }
                catch (UnauthorizedAccessException)
                {
                    // An access failure on a hard-disk image ends the mount with an error message.
                    DTMessageBox.Show(JalraLia.NET.Common.Localization.DTLocalization.GetString(4276), MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
            }

            #region Reading default attributes

            // Catalog entry for this file; null when the image has no stored defaults, in which
            // case only DvdRegion=1 is added.
            var imageInfo = EngineHelper.GetImageInfoForICImage(filePath);

            if (imageInfo != null)
            {
                if (!String.IsNullOrEmpty(imageInfo.DefaultMountFolder))
                {
                    string folderPath = imageInfo.DefaultMountFolder;
                    // A missing default mount folder is created; creation failing for any reason
                    // ends the mount with a warning.
                    if (!Directory.Exists(folderPath))
                    {
                        try
                        {
                            Directory.CreateDirectory(folderPath);
                        }
                        catch (UnauthorizedAccessException)
                        {
                            DTMessageBox.Show(folderPath + "\n" + JalraLia.NET.Common.Localization.DTLocalization.GetString(4745), JalraLia.NET.Common.Localization.DTLocalization.GetString(4180).Replace(".", ""), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                            return false;
                        }
                        catch (Exception)
                        {
                            DTMessageBox.Show(folderPath + "\n" + JalraLia.NET.Common.Localization.DTLocalization.GetString(8726), JalraLia.NET.Common.Localization.DTLocalization.GetString(4180).Replace(".", ""), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                            return false;
                        }
                    }

                    try
                    {
                        // The mount folder must be empty; any entry, or an error listing it, ends
                        // the mount with a message.
                        if (Directory.EnumerateFileSystemEntries(folderPath).Any())
                        {
                            DTMessageBox.Show(JalraLia.NET.Common.Localization.DTLocalization.GetString(8837).Replace("{0}", folderPath), JalraLia.NET.Common.Localization.DTLocalization.GetString(8836), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                            return false;
                        }
                    }
                    catch (Exception)
                    {
                        DTMessageBox.Show(folderPath, JalraLia.NET.Common.Localization.DTLocalization.GetString(4745), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                        return false;
                    }

                    map.AddPair(EAttributes.MountFolderPath.ToString(), imageInfo.DefaultMountFolder);
                }
                if (!String.IsNullOrEmpty(imageInfo.DefaultLetter))
                {
                    string letter = imageInfo.DefaultLetter;
                    var drives = Environment.GetLogicalDrives();
                    // Environment.GetLogicalDrives returns roots like "E:\", so the stored letter
                    // matches only in that exact form. If the letter is already in use the user
                    // may continue, and the mount then goes ahead without a CurrentDrive
                    // attribute; otherwise the letter is requested.
                    if (drives.Contains(imageInfo.DefaultLetter))
                    {
                        if (DTMessageBox.Show(JalraLia.NET.Common.Localization.DTLocalization.GetString(8839),
                                              JalraLia.NET.Common.Localization.DTLocalization.GetString(8838).Replace("{0}", letter),
                                              MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return false;
                    }
                    else
                    {
                        map.AddPair("CurrentDrive", letter);
                    }
                }

                try
                {
                    // DefaultDevice is a number with two meanings. For SPTD images it is the
                    // emulation type, and any non-standard type requires CheckSPTDInstallation to
                    // succeed. For VHD and TrueCrypt files bit 1 sets ReadOnly (only when the file
                    // itself is writable) and bit 2 picks HDDType Third over Fourth. Example: "3"
                    // gives ReadOnly=1 and Third; "2" gives ReadOnly=0 and Third.
                    if (!String.IsNullOrEmpty(imageInfo.DefaultDevice))
                    {
                        if (EngineHelper.IsSPTDImage(filePath))
                        {
                            currentMountEmulationType = (TDeviceEmulationType)Convert.ToInt32(imageInfo.DefaultDevice);
                            if (currentMountEmulationType != TDeviceEmulationType.etStandard)
                            {
                                var mainWndInteropHelper = new System.Windows.Interop.WindowInteropHelper(Application.Current.MainWindow);
                                var mainWndHandle = mainWndInteropHelper.Handle;
                                bool reboot = false;
                                if (CheckSPTDInstallation(mainWndHandle, EngineHelper.DaemonEngine, ref reboot) == false)
                                    return false;
                            }
                        }
                        if (EngineHelper.IsVHD(filePath) || EngineHelper.IsTrueCrypt(filePath))
                        {
                            var info = new FileInfo(filePath);
                            if (!info.IsReadOnly)
                            {
                                map.AddPair("ReadOnly", (Convert.ToInt32(imageInfo.DefaultDevice) & 1) > 0 ? "1" : "0");
                            }
                            map.AddPair("HDDType", (Convert.ToInt32(imageInfo.DefaultDevice) & 2) > 0 ? HDDType.Third.ToString() : HDDType.Fourth.ToString());
                        }
                    }
                }
                catch (Exception)
                {
                    // Any failure in the defaults above, such as a non-numeric DefaultDevice,
                    // falls back to standard emulation and the mount continues.
                    currentMountEmulationType = TDeviceEmulationType.etStandard;
                }

                map.AddPair("DvdRegion", imageInfo.DefaultDVDRegion.ToString());
            }
            else
            {
                map.AddPair("DvdRegion", "1");
            }

            // The completed map is stored in sMap for both the mount call and a later password
            // retry.
            map.SaveMap(out sMap);

            #endregion

            WaitDialog.ShowDialogStatic(JalraLia.NET.Common.Localization.DTLocalization.GetString(4225));
            try
            {
                var isArchive = EngineHelper.IsArchive(filePath);

                // A default device is picked only for plain quick mounts of non-HDD images, and
                // for archives only from OS major version 10 on, when the MountType setting is
                // nonzero.
                if (String.IsNullOrEmpty(mountDeviceId) && !advancedMount && !isHDD)
                {
                    if (Environment.OSVersion.Version.Major >= 10 || !isArchive)
                    {
                        if (Convert.ToBoolean(TrayBaseApp.settings.GetInt("MountType", "GuiNamespace", 0)))
                            mountDeviceId = GetDefaultDevice();
                    }
                }

                // Stored before the request so a password retry targets the same device.
                currentDeviceMount = mountDeviceId;
                // With no device the engine mounts and picks or creates a drive using the map;
                // with a device id the image replaces that drive's media, and the map is not
                // passed.
                if (String.IsNullOrEmpty(mountDeviceId))
                {
                    TrayBaseApp.deviceManager.Mount(filePath, imagePassword, 0, currentMountEmulationType, this, sMap);
                }
                else
                {
                    TrayBaseApp.deviceManager.ChangeMedia(mountDeviceId, filePath, imagePassword, 0, 0, this);
                }
                new SenderGoogleAnalytics().SendMessageEventAsEmulationType(filePath, currentMountEmulationType.ToString());
                new SenderGoogleAnalytics().SendMessageEventAsImageType(filePath);
            }
            catch (COMException)
            {
                TrayBaseApp.OnServiceStopped(false);
            }
            return true;
        }

        #region IDSAsyncResultHandler

        /// <summary>
        /// Progress callback for engine operations; always reports no cancellation.
        /// </summary>
        public void OnActionProcess(int percent, out int isCanceling)
        {
            isCanceling = 0;
        }

        /// <summary>
        /// Posts shutdown to the captured dispatcher because the engine may call back on another
        /// thread.
        /// </summary>
        private void ShutdownApp()
        {
            CurrDispatcher.BeginInvoke(new ThreadStart(() => { Application.Current.Shutdown(); }));
        }

        /// <summary>
        /// Completion callback for every engine call that passes this object, including mounts,
        /// unmounts, automount and task restore. Result 0 is success; 1514 and 1515 reopen the
        /// password prompt, 1515 after reporting the error; 2404 goes to the device-in-use
        /// handling; 1326 asks for iSCSI credentials; other codes are reported as errors. In
        /// command-line mode the app shuts down afterwards unless a follow-up prompt was started.
        /// </summary>
        public void OnActionFinished(int result)
        {
            bool NeedShutdown = true;

            switch (result)
            {
                case 1514:
                    {
                        ProcessPasswordRequired(currentDeviceMount, currentFileMount);
                        NeedShutdown = false;
                    }
                    break;
                case 1515://password is not correct
                    {
                        ErrorHandler.ProcessError(result);
                        ProcessPasswordRequired(currentDeviceMount, currentFileMount);
                        NeedShutdown = false;
                    }
                    break;
                case 0:
                    {
                        if (autoplayHandler != null)
                            Thread.Sleep(5000);//Sleep to disable open setup.exe form CD-ROM
                        CurrDispatcher.BeginInvoke(new ThreadStart(() =>
                        {
                            if (autoplayHandler != null)
                            {
                                autoplayHandler.StopBlock();
                                autoplayHandler = null;
                            }
                            // Fires mount-finished with the last mount path even when the finished
                            // operation was not a mount.
                            EventAggregator.FireMountFinished(currentFileMount, true);
                        }));
                    }
                    break;
                case 2404://Device is in use
                    {
                        CurrDispatcher.BeginInvoke(new ThreadStart(ProcessDeviceIsInUse));
                        NeedShutdown = false;
                    }
                    break;
                case 1326:
                    {
                        ProcessISCSIPasswordRequired(currentFileMount);
                        NeedShutdown = false;
                    }
                    break;
                default:
                    {
                        WaitDialog.TryCloseWaitDialog();
                        ErrorHandler.ProcessError(result);
                        EventAggregator.FireMountFinished(currentFileMount, false);
                    }
                    break;
            }

            // The wait dialog is closed for every result, including the ones that open a prompt
            // next.
            WaitDialog.TryCloseWaitDialog();
            if (NeedShutdown && App.TrayBaseApp.IsCommandLineMode())
            {
                ShutdownApp();
            }
        }

        #endregion

        /// <summary>
        /// Prefers the first optical drive with no source loaded, then the first optical drive of
        /// any kind, and returns "" when none exists, which Mount treats as no device.
        /// </summary>
        private string GetDefaultDevice()
        {
            var devCount = TrayBaseApp.deviceManager.DevicesCount;
            for (var i = 0; i < devCount; i++)
            {
                var dev = TrayBaseApp.deviceManager.GetDevice(i);
                if (dev.edDeviceType == EDeviceType.enODD && String.IsNullOrEmpty(dev.bsSource))
                    return dev.bsId;
            }
            for (var i = 0; i < devCount; i++)
            {
                var dev = TrayBaseApp.deviceManager.GetDevice(i);
                if (dev.edDeviceType == EDeviceType.enODD)
                    return dev.bsId;
            }
            return "";
        }

        /// <summary>
        /// Reports whether any device's source equals the path, ignoring case. For a .iscsi file
        /// the path is first replaced by the TargetName value read from the file's INI section,
        /// since a mounted target's source is its name; errors reading it leave the path as given.
        /// </summary>
        private bool IsImageMounted(string path, out ElriNex.TDevice retDevice)
        {
            // check path from i.scsi file
            try
            {
                if (Path.GetExtension(path) == ".iscsi")
                {
                    var sbRet = new StringBuilder(255);
                    GetPrivateProfileString("DAEMON Tools", "TargetName", "", sbRet, 224, path);
                    path = sbRet.ToString();
                }
            }
            catch (Exception) { }

            // COM failures from the device manager propagate to the caller, which treats them as
            // the service stopping.
            var devCount = TrayBaseApp.deviceManager.DevicesCount;
            for (int i = 0; i < devCount; i++)
            {
                TDevice device = TrayBaseApp.deviceManager.GetDevice(i);
                if ((device.bsSource.ToLowerInvariant() == path.ToLowerInvariant()))
                {
                    retDevice = device;
                    return true;
                }
            }
            retDevice = default(TDevice);
            return false;
        }

        /// <summary>
        /// Runs on the dispatcher: closes the wait dialog and asks for login and password. On OK
        /// the image is mounted again with those values as CHAP target attributes in a fresh map,
        /// so attributes from sMap are not carried over. On cancel the command-line app shuts down.
        /// </summary>
        private void ProcessISCSIPasswordRequired(string filePath)
        {
            CurrDispatcher.BeginInvoke(new ThreadStart(() =>
            {
                WaitDialog.TryCloseWaitDialog();
                var _authDialog = new DotNetCommon.View.SecondaryWindows.AuthenticationDialog("", "", false);
                _authDialog.Loaded += delegate
                {
                    _authDialog.DataContext = this;
                };
                _authDialog.ShowDialog();
                if (_authDialog.WindowResult == MessageBoxResult.OK)
                {
                    var map = new SerializableMap();
                    map.AddPair(EAttributes.ChapTargetLogin.ToString(), _authDialog.Login);
                    map.AddPair(EAttributes.ChapTargetPassword.ToString(), _authDialog.Password);

                    string strMap;
                    map.SaveMap(out strMap);

                    WaitDialog.ShowDialogStatic(JalraLia.NET.Common.Localization.DTLocalization.GetString(4225));
                    TrayBaseApp.deviceManager.Mount(filePath, null, 0, currentMountEmulationType, this, strMap);
                }
                else
                {
                    if (App.TrayBaseApp.IsCommandLineMode())
                    {
                        ShutdownApp();
                    }
                }
            }));
        }

        /// <summary>
        /// Process sdk request for password
        /// </summary>
        private void ProcessPasswordRequired(string mountDevice, string filePath)
        {
            // Runs on the dispatcher. TrueCrypt-style extensions (.tc, .hc) or a crypted mount get
            // the dialog that also takes key files; others get the plain password dialog. On OK
            // the mount is reissued with the password and the previous attributes from sMap.
            // ActionFinished stays true when the user cancels, and then a command-line app shuts
            // down.
            CurrDispatcher.BeginInvoke(new ThreadStart(() =>
            {
                bool ActionFinished = true;

                var map = new SerializableMap();
                map.LoadMap(sMap);
                if (Path.GetExtension(filePath) == ".tc" || Path.GetExtension(filePath) == ".hc" || IsCryptImage)
                {
                    var dlg = new DotNetCommon.View.SecondaryWindows.TCDevicePasswordRequest();

                    dlg.ShowInTaskbar = true;
                    dlg.ShowDialog();

                    if (dlg.WindowResult == MessageBoxResult.OK)
                    {
                        WaitDialog.ShowDialogStatic(JalraLia.NET.Common.Localization.DTLocalization.GetString(4225));
                        // Any key list from an earlier attempt is removed so only the newly chosen
                        // files are sent.
                        map.RemoveValue("KeyPath");
                        var keyfilelist = dlg.GetKeyFileListControl().GetKeyFilesListCollection();
                        // Key files are joined with a trailing semicolon after each; two files
                        // a.key and b.key give "a.key;b.key;". With no files chosen no KeyPath is
                        // added.
                        string keys = "";
                        if (keyfilelist.Count > 0)
                        {
                            foreach (var key in keyfilelist)
                            {
                                keys += key;
                                keys += ";";
                            }
                            map.AddPair("KeyPath", keys);
                        }
                        ActionFinished = false;
                        currentFileMount = filePath;
                        map.SaveMap(out sMap);
                        if (IsCryptImage)
                        {
                            TrayBaseApp.deviceManager.MountAsCryptedHDDImage(filePath, dlg.Password, 0, this, sMap);
                        }
                        else
                        {
                            TrayBaseApp.deviceManager.Mount(filePath, dlg.Password, 0, currentMountEmulationType, this, sMap);
                        }
                    }
                }
                else
                {
                    ThreadHelper.ExecuteInMainDispatcher(() =>
                    {
                        DotNetCommon.View.SecondaryWindows.DevicePasswordRequest dlg = new DotNetCommon.View.SecondaryWindows.DevicePasswordRequest();
                        dlg.ShowInTaskbar = true;
                        dlg.ShowDialog();

                        if (dlg.WindowResult == MessageBoxResult.OK)
                        {
                            WaitDialog.ShowDialogStatic(JalraLia.NET.Common.Localization.DTLocalization.GetString(4225));
                            currentFileMount = filePath;
                            map.SaveMap(out sMap);
                            ActionFinished = false;
                            if (String.IsNullOrEmpty(mountDevice))
                            {
                                TrayBaseApp.deviceManager.Mount(filePath, dlg.Password, 0, currentMountEmulationType, this, sMap);
                            }
                            else
                            {
                                TrayBaseApp.deviceManager.ChangeMedia(mountDevice, filePath, dlg.Password, 0, 0, this);
                            }
                        }
                    }, true);
                }

                if (ActionFinished && App.TrayBaseApp.IsCommandLineMode())
                {
                    ShutdownApp();
                }

                Application.Current.MainWindow.Focus();
            }));
        }

        /// <summary>
        /// Handles a busy device. With no devices left it completes as success. Otherwise the
        /// message names device 0. If confirmation is on, the user may unmount with ilFirst; if it
        /// is off, everything is unmounted with ilAll without asking. COM failures are ignored.
        /// </summary>
        private void ProcessDeviceIsInUse()
        {
            try
            {
                int devCount = TrayBaseApp.deviceManager.DevicesCount;
                if (devCount == 0)
                {
                    OnActionFinished(0);
                    return;
                }
                string imageName = TrayBaseApp.deviceManager.GetDevice(0).bsName;
                TDevice device = TrayBaseApp.deviceManager.GetDevice(0);
                string msg = JalraLia.NET.Common.Localization.DTLocalization.GetString(1512);
                msg = msg.Replace("{0}", imageName + "\n");

                if (TrayBaseApp.UserPreferencesManager.ConfirmImageIsInUse)
                {
                    if (MessageBoxWithDoNotShowFromSettings.Show(TrayBaseApp.m_MainWnd, JalraLia.NET.Common.Localization.DTLocalization.GetString(4927), msg, MessageBoxButton.YesNo, MessageBoxImage.Question, null, TrayBaseApp.UserPreferencesManager.ConfirmImageIsInUse, MessageBoxResult.None, false, 0d) == MessageBoxResult.Yes)
                    {
                        TrayBaseApp.deviceManager.UnmountAll(TIgnoreLock.ilFirst, this);
                    }
                }
                else
                {
                    TrayBaseApp.deviceManager.UnmountAll(TIgnoreLock.ilAll, this);
                }
            }
            catch (COMException) { }

            Application.Current.MainWindow.Focus();
        }

        #endregion

        #region IDSBackupManagerEvents Members

        public void OnTaskAdded(string bsTaskId)
        {
        }

        public void OnTaskRemoved(string bsTaskId)
        {
        }

        /// <summary>
        /// Turns a backup task change into a balloon on the main dispatcher. Started and successful
        /// finish give info balloons; codes of 100 and above are failures with an error icon and a
        /// detail text per known code. A failed backup process instead gets a warning icon, its own
        /// title and no details. Other codes below 100 show nothing, as does a task whose name
        /// cannot be read. Example: ebcFailedNoFreeSpace gives the failure title with the task name
        /// and the no-free-space detail.
        /// </summary>
        public void OnTaskChanged(string bsTaskId, EBackupTaskChangingEvent changeType)
        {
            ThreadHelper.ExecuteInMainDispatcher(() =>
            {
                string bsTaskName;
                try
                {
                    TrayBaseApp.dsBusService.BackupManager.GetTaskName(bsTaskId, out bsTaskName);
                }
                catch (COMException)
                {
                    return;
                }

                if (String.IsNullOrEmpty(bsTaskName))
                    return;

                var strMsg = "";
                var strDetails = "";
                var tip = BalloonIcon.Info;

                if (EBackupTaskChangingEvent.ebcStarted == changeType)
                {
                    strMsg = string.Format(JalraLia.NET.Common.Localization.DTLocalization.GetString(6082), bsTaskName);
                }
                else if (EBackupTaskChangingEvent.ebcSuccessFinish == changeType)
                {
                    strMsg = string.Format(JalraLia.NET.Common.Localization.DTLocalization.GetString(6083), bsTaskName);
                }
                else if (100 <= (int)changeType)
                {//on error
                    strMsg = string.Format(JalraLia.NET.Common.Localization.DTLocalization.GetString(6084), bsTaskName);
                    tip = BalloonIcon.Error;
                    switch (changeType)
                    {
                        case EBackupTaskChangingEvent.ebcFailedCantMount:
                            strDetails = JalraLia.NET.Common.Localization.DTLocalization.GetString(6085);
                            break;
                        case EBackupTaskChangingEvent.ebcFailedSourceUnreachable:
                            strDetails = JalraLia.NET.Common.Localization.DTLocalization.GetString(6086);
                            break;
                        case EBackupTaskChangingEvent.ebcFailedDestinationUnreachable:
                            strDetails = JalraLia.NET.Common.Localization.DTLocalization.GetString(6087);
                            break;
                        case EBackupTaskChangingEvent.ebcFailedNoFreeSpace:
                            strDetails = JalraLia.NET.Common.Localization.DTLocalization.GetString(6088);
                            break;
                        case EBackupTaskChangingEvent.ebcFailedBackupProcess:
                            tip = BalloonIcon.Warning;
                            strMsg = string.Format(JalraLia.NET.Common.Localization.DTLocalization.GetString(6143), bsTaskName);
                            break;
                        case EBackupTaskChangingEvent.ebcFailedInvalidPassword:
                            strDetails = JalraLia.NET.Common.Localization.DTLocalization.GetString(6090);
                            break;
                    }
                }

                if (String.IsNullOrEmpty(strMsg))
                    return;

                // An empty details text is replaced by a single space before the balloon is
                // raised.
                if (String.IsNullOrEmpty(strDetails))
                    strDetails = " ";

                OnShowBalloon?.Invoke(this, new OnShowBalloonEventArgs(strDetails, OnShowBalloonEventArgs.BalloonType.Log, strMsg, tip));
            }, true);
        }

        #endregion

        #region IDSDeviceManagerEvents Members

        /// <summary>
        /// Device events may arrive off the UI thread, so the bound collection is changed only
        /// through the captured dispatcher, as WPF requires for bound ObservableCollections.
        /// </summary>
        public void OnDeviceAdded(string deviceid)
        {
            CurrDispatcher.BeginInvoke(new ThreadStart(() =>
            {
                var menuItem = new DeviceMenuItem(this, deviceid);
                DevicesCollection.Add(menuItem);
                OnPropertyChanged("DevicesMenuVisibility");
            }));
        }

        /// <summary>
        /// Removes the first item with a matching id; an unknown id changes nothing except the
        /// visibility notification.
        /// </summary>
        public void OnDeviceRemove(string deviceid)
        {
            CurrDispatcher.BeginInvoke(new ThreadStart(() =>
            {
                var item = DevicesCollection.FirstOrDefault(d => d.Id == deviceid);
                if (item != null)
                    DevicesCollection.Remove(item);
                OnPropertyChanged("DevicesMenuVisibility");
            }));
        }

        /// <summary>
        /// Asks the matching menu item to reread its device state; an unknown id is ignored.
        /// </summary>
        public void OnDeviceChanged(string deviceid)
        {
            CurrDispatcher.BeginInvoke(new ThreadStart(() =>
            {
                var item = DevicesCollection.FirstOrDefault(d => d.Id == deviceid);
                if (item != null)
                {
                    item.RefreshInfo();
                }
                OnPropertyChanged("DevicesMenuVisibility");
            }));
        }

        #endregion

        /// <summary>
        /// Drops all service subscriptions when the tray window closes.
        /// </summary>
        public void OnClosing()
        {
            UnsubscribeFromInterfaces();
        }

        /// <summary>
        /// False when the file-transfer handler was never created, as in command-line mode.
        /// </summary>
        public bool IsFileTransfering()
        {
            return _fileTransferhandler != null && _fileTransferhandler.IsTransfering();
        }

        /// <summary>
        /// If automount is on, blocks autorun and asks the engine to remount, and OnActionFinished
        /// lifts the block after success; otherwise all devices are removed. Backup tasks are
        /// restored in either case, and any COM failure stops the remaining steps silently.
        /// </summary>
        public void Automount()
        {
            try
            {
                if (TrayBaseApp.settings.GetAutomount() == 1)
                {
                    autoplayHandler = EngineHelper.DaemonEngine.GetAutoplayHandler();
                    autoplayHandler.BlockAutoRun((sbyte)'-', 1);
                    TrayBaseApp.deviceManager.ExecAutomount(this);
                }
                else
                {
                    RemoveAllDevices();
                }
                TrayBaseApp.dsBusService.BackupManager.RestoreAllTasks(0, this);
            }
            catch (COMException) { }
        }

        /// <summary>
        /// Ignores no locks when the busy-image confirmation preference is on, and all locks when
        /// it is off.
        /// </summary>
        private void RemoveAllDevices()
        {
            TrayBaseApp.deviceManager.UnmountAll(TrayBaseApp.UserPreferencesManager.ConfirmImageIsInUse
                                                                     ? TIgnoreLock.ilNone
                                                                     : TIgnoreLock.ilAll, this);
        }

        /// <summary>
        /// When the engine reports an offer, shows the offer balloon only if the icon is not
        /// already animating, then restarts the animation at 170 ms per frame for 10 seconds, about
        /// 58 frames. Without an offer the animation stops.
        /// </summary>
        public void CheckOffer()
        {
            if(EngineHelper.DaemonEngine.IsHTMLOfferExist() == 1)
            {
                if (!IsAnimationRun())
                {
                    var title = JalraLia.NET.Common.Localization.DTLocalization.GetString(6074);
                    var text = JalraLia.NET.Common.Localization.DTLocalization.GetString(6075);

                    OnShowBalloon?.Invoke(this, new OnShowBalloonEventArgs(text, OnShowBalloonEventArgs.BalloonType.Offer, title, BalloonIcon.Info));
                }
                Animate(AnimateSpeed, 10);
            }
            else
            {
                StopAnimation();
            }
        }

        #region Icons Animation

        /// <summary>
        /// Running means a timer exists and is enabled; TrayIcon and CheckOffer both use this.
        /// </summary>
        private bool IsAnimationRun()
        {
            if (animationTimer == null)
                return false;

            return animationTimer.Enabled;
        }

        /// <summary>
        /// Refreshes TrayIcon after stopping so the static icon is shown again.
        /// </summary>
        private void StopAnimation()
        {
            if (animationTimer != null)
            {
                animationTimer.Stop();
            }

            OnPropertyChanged("TrayIcon");
        }

        /// <summary>
        /// Replaces the timer with a new one at the given interval, starting from frame 0; the
        /// default of -1 seconds runs until StopAnimation.
        /// </summary>
        private void Animate(int speed, int seconds = -1)
        {
            StopAnimation();
            currentIconNumber = 0;
            startTime = DateTime.UtcNow;
            animationPeriod = seconds;

            animationTimer = new Timer(speed);

            // Hook up the Elapsed event for the timer. 
            animationTimer.Elapsed += OnAnimationTimerEvent;
            animationTimer.Start();
        }

        /// <summary>
        /// Runs on a thread-pool thread of System.Timers. Stops once more than animationPeriod
        /// seconds have passed, for example after 10.1 s of a 10 s period; otherwise advances one
        /// frame.
        /// </summary>
        private void OnAnimationTimerEvent(Object source, ElapsedEventArgs e)
        {
            TimeSpan ts = DateTime.UtcNow - startTime;
            if ((animationPeriod > 0) && (animationPeriod < ts.TotalSeconds))
            {
                StopAnimation();
                return;
            }
            StepAnimation();
        }

        /// <summary>
        /// With 7 frames the index runs 0 to 6 and wraps, for example 6 becomes (6 + 1) % 7 = 0.
        /// </summary>
        private void StepAnimation()
        {
            if (iconList.Count == 0)
            {
                return;
            }

            // The next frame number is wrapped before it is stored, so the UI thread reading
            // TrayIcon never sees one past the last frame.
            currentIconNumber = (currentIconNumber + 1) % iconList.Count;

            OnPropertyChanged("TrayIcon");
        }

        /// <summary>
        /// Loads the seven animation frames from application resources; a missing resource adds a
        /// null frame.
        /// </summary>
        private void FillIconList()
        {
            for(var i = 1; i <= 7; i++ )
            {
                iconList.Add(Application.Current.TryFindResource(String.Format("UltraAnimationIcon{0}", i)) as ImageSource);
            }
        }
        #endregion Icons Animation

        /// <summary>
        /// Delegates to the file-transfer handler, which exists only after SubscribeToInterfaces
        /// ran outside command-line mode.
        /// </summary>
        public bool GetReceiveTaskById(int id, out FileTransferHandler.TransferTask task)
        {
            return _fileTransferhandler.GetReceiveTaskById(id, out task);
        }

        /// <summary>
        /// Same precondition as GetReceiveTaskById: the file-transfer handler must already exist.
        /// </summary>
        public bool GetBackupTaskBaseInfoById(int id, out TBackupTaskBaseInfo info)
        {
            return _fileTransferhandler.GetBackupTaskBaseInfoById(id, out info);
        }
    }
}
