/*
 * Holds the state behind one toast: its template, the task or device it belongs to, progress, the
 * authorization choice and the log, all exposed through property-change notifications for binding.
 * Button commands are created lazily and forward to Parent.ToastActionHandler. Close and cancel
 * then remove the toast from Parent, by task id or, when the task id is zero, by device id. Some
 * computed properties read other ones, so the setters of Type, CurFileName, AuthType and
 * LogEntries also raise notifications for IsShowInFolderVisible, AuthInfoText and IsLogAvailable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils.Clases;
using JalraLia.NET.Common.ViewModel.BindableBase;
using ElriNex;
using ToastNotificationControl.Enums;

namespace ToastNotificationControl.ViewModels
{
    public class TaskVM : ZBindableBase
    {
        /// <summary>
        /// TaskCreateTime is stamped with the local short time at construction. CurrentAuthState
        /// starts at AllowAlways, so the authorization picker opens on permanent allow.
        /// </summary>
        public TaskVM(ContainerWindowVM parent, int taskId)
        {
            Parent = parent;
            TaskId = taskId;
            TaskCreateTime = DateTime.Now.ToShortTimeString();
            CurrentAuthState = AuthState.AllowAlways;
        }

        private DTToastTemplateType _type;

        public DTToastTemplateType Type
        {
            get { return _type; }
            set
            {
                // The dependent notification is raised only when SetProperty returns true, because
                // IsShowInFolderVisible reads Type.
                if (SetProperty(ref _type, value))
                {
                    OnPropertyChanged("IsShowInFolderVisible");
                }
            }
        }

        /// <summary>
        /// Every command reaches the host and the toast list through this reference, so it must be
        /// set before any command runs.
        /// </summary>
        public ContainerWindowVM Parent { get; set; }

        private UserControl _content;

        public UserControl Content
        {
            get { return _content; }
            set
            {
                SetProperty(ref _content, value);
            }
        }

        private int _taskId;

        /// <summary>
        /// Zero means the toast has no task. CloseTask and CancelTask then remove it by DeviceId
        /// instead.
        /// </summary>
        public int TaskId
        {
            get { return _taskId; }
            set
            {
                SetProperty(ref _taskId, value);
            }
        }

        private string _ip;

        public string Ip
        {
            get { return _ip; }
            set
            {
                SetProperty(ref _ip, value);
            }
        }

        private string _name;

        public string Name
        {
            get { return _name; }
            set
            {
                SetProperty(ref _name, value);
            }
        }

        private string _taskCreateTime;

        public string TaskCreateTime
        {
            get { return _taskCreateTime; }
            set
            {
                SetProperty(ref _taskCreateTime, value);
            }
        }

        private string _curFileName;

        public string CurFileName
        {
            get { return _curFileName; }
            set
            {
                // An empty CurFileName hides show-in-folder, so a change here re-raises that
                // property.
                if (SetProperty(ref _curFileName, value))
                {
                    OnPropertyChanged("IsShowInFolderVisible");
                }
            }
        }

        private int _fileProgress;

        public int FileProgress
        {
            get { return _fileProgress; }
            set
            {
                SetProperty(ref _fileProgress, value);
            }
        }

        private string _statusText;

        public string StatusText
        {
            get { return _statusText; }
            set
            {
                SetProperty(ref _statusText, value);
            }
        }

        private string _progressNumberOf;
        public string ProgressNumberOf
        {
            get { return _progressNumberOf; }
            set
            {
                SetProperty(ref _progressNumberOf, value);
            }
        }

        private string _message;

        public string Message
        {
            get { return _message; }
            set
            {
                SetProperty(ref _message, value);
            }
        }

        private string _deviceId;

        public string DeviceId
        {
            get { return _deviceId; }
            set { SetProperty(ref _deviceId, value); }
        }

        private bool _repeatTask;

        public bool RepeatTask
        {
            get { return _repeatTask; }
            set
            {
                SetProperty(ref _repeatTask, value);
            }
        }

        private FileTransfer.eAuthType _authType;

        public FileTransfer.eAuthType AuthType
        {
            get { return _authType; }
            set
            {
                SetProperty(ref _authType, value);
                // AuthInfoText is raised even when SetProperty found no change.
                OnPropertyChanged("AuthInfoText");
            }
        }

        /// <summary>
        /// Holds the four choices for transfer requests, mapped to localized text. It is built once
        /// for each instance.
        /// </summary>
        private readonly Dictionary<AuthState, string> _transferAuthStates = new Dictionary<AuthState, string>
        {
            { AuthState.AllowOnce, DTLocalization.GetString(6244) },
            { AuthState.AllowAlways, DTLocalization.GetString(6307) },
            { AuthState.BlockOnce, DTLocalization.GetString(6245) },
            { AuthState.BlockAlways, DTLocalization.GetString(6249) }
        };

        /// <summary>
        /// Browse requests omit AllowOnce, so only three choices remain.
        /// </summary>
        private readonly Dictionary<AuthState, string> _browseAuthStates = new Dictionary<AuthState, string>
        {
            { AuthState.AllowAlways, DTLocalization.GetString(6307) },
            { AuthState.BlockOnce, DTLocalization.GetString(6245) },
            { AuthState.BlockAlways, DTLocalization.GetString(6249) }
        };

        /// <summary>
        /// eBrowse picks the three-entry list. Every other AuthType gets the four-entry list.
        /// </summary>
        public Dictionary<AuthState, string> AuthStates
        {
            get
            {
                if (AuthType == FileTransfer.eAuthType.eBrowse)
                    return _browseAuthStates;
                return _transferAuthStates;
            }
        }

        private AuthState _currentAuthState;

        public AuthState CurrentAuthState
        {
            get { return _currentAuthState; }
            set
            {
                SetProperty(ref _currentAuthState, value);
            }
        }

        public string AuthInfoText
        {
            get
            {
                // The transfer text has its "%s" placeholder replaced by "{0}" so string.Format
                // can insert Name. The browse text is formatted as it is. Any other AuthType
                // throws.
                switch (AuthType)
                {
                    case FileTransfer.eAuthType.eTransfer:
                        return string.Format(DTLocalization.GetString(6242).Replace("%s", "{0}"), Name);
                    case FileTransfer.eAuthType.eBrowse:
                        return string.Format(DTLocalization.GetString(6488), Name);
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        public bool IsShowInFolderVisible
        {
            get
            {
                // ProgressReceive always shows the button once a file name exists. Receive results
                // and logs show it only if at least one entry is NoError or Warning, so a log of
                // only Error entries hides it. All other types hide it.
                if (!string.IsNullOrEmpty(CurFileName))
                {
                    switch (Type)
                    {
                        case DTToastTemplateType.ProgressReceive:
                            return true;
                        case DTToastTemplateType.ReceiveTaskResult:
                        case DTToastTemplateType.ReceiveTaskLog:
                            return LogEntries.Any(le => le.Type == LogEntry.ErrorType.NoError || le.Type == LogEntry.ErrorType.Warning);
                    }
                }
                return false;
            }
        }

        private List<LogEntry> _logEntries = new List<LogEntry>();

        /// <summary>
        /// Only replacing the whole list raises notifications. Adding to the current list in place
        /// raises nothing, so IsLogAvailable stays stale.
        /// </summary>
        public List<LogEntry> LogEntries
        {
            get { return _logEntries; }
            set
            {
                SetProperty(ref _logEntries, value);
                OnPropertyChanged("IsLogAvailable");
            }
        }

        public bool IsLogAvailable
        {
            get { return LogEntries.Count > 0; }
        }

        /// <summary>
        /// Shown only for a send result whose repeat flag is set.
        /// </summary>
        public bool IsRetryVisible
        {
            get
            {
                return Type == DTToastTemplateType.SendTaskResult && _repeatTask;
            }
        }

        /// <summary>
        /// Starts at 1, so a new authorization toast counts as unanswered. AuthDevice sets it to 0,
        /// and CloseTask sends a refusal only while it is above 0.
        /// </summary>
        private int _authRequests = 1;

        public int AuthRequests
        {
            get { return _authRequests; }
            set { SetProperty(ref _authRequests, value); }
        }

        public bool IsSilent
        {
            get { return _isSilent; }
            set { SetProperty(ref _isSilent, value); }
        }

        private bool _isSilent;

        #region close button command section

        /// <summary>
        /// Each command is built on first access and then reused.
        /// </summary>
        private RelayCommand _closeTask;

        public ICommand CloseTaskCommand
        {
            get { return _closeTask ?? (_closeTask = new RelayCommand(CloseTask)); }
        }

        /// <summary>
        /// Closing an authorization toast that is still unanswered counts as a one-time refusal.
        /// Closing a preparation toast marks the task silent. Closing a failed send with repeat
        /// pending cancels the resend.
        /// </summary>
        private void CloseTask()
        {
            if (Type == DTToastTemplateType.Authorization && AuthRequests > 0)
            {
                // Passes the same arguments as BlockOnce in AuthDevice: refuse, and do not save
                // the choice.
                Parent.ToastActionHandler.AuthDevice(DeviceId, (int)AuthType, false, false);
            }
            else if(Type == DTToastTemplateType.TaskPreparation)
            {
                // Key and value are both TaskId. An existing entry is overwritten with the same
                // id, so closing twice adds no duplicate.
                Parent.SilentTasks.AddOrUpdate(TaskId, TaskId, (s, s1) => TaskId);
            }
            else if(Type == DTToastTemplateType.SendTaskResult && _repeatTask)
            {
                Parent.ToastActionHandler.CancelResend(TaskId);
            }

            // The same removal rule as CancelTask: device id when there is no task.
            if (TaskId == 0)
                Parent.RemoveTask(DeviceId);
            else
                Parent.RemoveTask(TaskId);
        }

        #endregion

        #region block button command section

        private RelayCommand _blockDevice;

        public ICommand BlockDeviceCommand
        {
            get { return _blockDevice ?? (_blockDevice = new RelayCommand(BlockDevice)); }
        }

        /// <summary>
        /// The close runs first, so an unanswered authorization toast sends its one-time refusal
        /// before the device is blocked.
        /// </summary>
        private void BlockDevice()
        {
            CloseTaskCommand.Execute(null);
            Parent.ToastActionHandler.BlockDevice(DeviceId);
        }

        #endregion

        #region cancel button command section

        private RelayCommand _cancelTask;

        public ICommand CancelTaskCommand
        {
            get { return _cancelTask ?? (_cancelTask = new RelayCommand(CancelTask)); }
        }

        private void CancelTask()
        {
            // Stopping a browse session returns early and leaves the toast in place. All other
            // types cancel by TaskId and remove the toast.
            if (Type == DTToastTemplateType.BeingBrowsed)
            {
                Parent.ToastActionHandler.StopBrowsingMe(DeviceId);
                return;
            }
            Parent.ToastActionHandler.CancelTask(TaskId);
            if (TaskId == 0)
                Parent.RemoveTask(DeviceId);
            else
                Parent.RemoveTask(TaskId);
        }

        #endregion

        #region show in folder button command section

        private RelayCommand _showInFolder;

        public ICommand ShowInFolderCommand
        {
            get { return _showInFolder ?? (_showInFolder = new RelayCommand(ShowInFolder)); }
        }

        private void ShowInFolder()
        {
            // Opens by task id. ShowInFolderByPath opens by the CurFileName path instead.
            Parent.ToastActionHandler.ShowInFolderByTaskId(TaskId);
        }

        private RelayCommand _showInFolderByPath;

        public ICommand ShowInFolderByPathCommand
        {
            get { return _showInFolderByPath ?? (_showInFolderByPath = new RelayCommand(ShowInFolderByPath)); }
        }

        private void ShowInFolderByPath()
        {
            Parent.ToastActionHandler.ShowInFolderByPath(CurFileName);
        }

        #endregion

        #region auth control button command section

        private RelayCommand _authDevice;

        public ICommand AuthDeviceCommand
        {
            get { return _authDevice ?? (_authDevice = new RelayCommand(AuthDevice)); }
        }

        /// <summary>
        /// Maps the chosen state to (isAuthorize, isSaveState): AllowOnce gives (true, false),
        /// AllowAlways (true, true), BlockOnce (false, false) and BlockAlways (false, true).
        /// </summary>
        private void AuthDevice()
        {
            switch (CurrentAuthState)
            {
                case AuthState.AllowOnce:
                case AuthState.AllowAlways:
                {
                        bool isSaveState = CurrentAuthState == AuthState.AllowAlways;
                        // If the request was already answered, choosing allow sends nothing. It
                        // asks Parent to show the finished page and returns without closing the
                        // toast.
                        if (AuthRequests == 0)
                        {
                            Parent.ShowTaskFinished(this);
                            return;
                        }
                        Parent.ToastActionHandler.AuthDevice(DeviceId, (int)AuthType, true, isSaveState);
                        break;
                    }

                case AuthState.BlockOnce:
                {
                    Parent.ToastActionHandler.AuthDevice(DeviceId, (int)AuthType, false, false);
                        break;
                    }

                case AuthState.BlockAlways:
                {
                        Parent.ToastActionHandler.AuthDevice(DeviceId, (int)AuthType, false, true);
                        break;
                    }

                default:
                    throw new ArgumentOutOfRangeException();
            }
            // Zeroing AuthRequests before closing stops CloseTask from sending a second, refusing
            // AuthDevice call on top of the answer just sent.
            AuthRequests = 0;
            CloseTaskCommand.Execute(null);
        }

        #endregion

        #region show log button command section

        private RelayCommand _showLog;

        public ICommand ShowLogCommand
        {
            get { return _showLog ?? (_showLog = new RelayCommand(ShowLog)); }
        }

        private void ShowLog()
        {
            Parent.ShowLog(this);
        }

        #endregion

        #region restart button command section

        private RelayCommand _retryTask;

        public ICommand RetryTaskCommand
        {
            get { return _retryTask ?? (_retryTask = new RelayCommand(RetryTask)); }
        }

        private void RetryTask()
        {
            Parent.ToastActionHandler.ResendTask(TaskId);
        }

        #endregion

        /// <summary>
        /// These are the choices offered in AuthStates. Only the Always variants save the decision.
        /// </summary>
        public enum AuthState
        {
            AllowOnce,
            AllowAlways,
            BlockOnce,
            BlockAlways
        }

        /// <summary>
        /// One per-file line in a task log. Instances sort by severity.
        /// </summary>
        public class LogEntry : IComparable
        {
            public LogEntry(string path, string err, ErrorType type)
            {
                Path = path;
                ErrorText = err;
                Type = type;
            }
            public string Path { get; set; }
            public string ErrorText { get; set; }
            public ErrorType Type { get; set; }

            /// <summary>
            /// Looks up an application resource by key. Anything other than NoError or Warning gets
            /// the failed icon. TryFindResource gives null when the key is missing, so Icon can be
            /// null.
            /// </summary>
            public ImageSource Icon
            {
                get
                {
                    if (Type == ErrorType.NoError)
                    {
                        return Application.Current.TryFindResource("IcoOk") as ImageSource;
                    }
                    if (Type == ErrorType.Warning)
                    {
                        return Application.Current.TryFindResource("IcoWarning") as ImageSource;
                    }
                    return Application.Current.TryFindResource("IcoFailed") as ImageSource;
                }
            }

            /// <summary>
            /// Orders by descending ErrorType: an entry whose type is lower than obj's returns 1
            /// and sorts after it. For example, Warning compared with Error returns 1, so a sort
            /// puts Error, then Warning, then NoError.
            /// </summary>
            public int CompareTo(object obj)
            {
                var log = obj as LogEntry;
                if (log.Type > Type)
                    return 1;
                if (Type > log.Type)
                    return -1;
                return 0;
            }

            /// <summary>
            /// The short names alias the long ones. The order NoError &lt; Warning &lt; Error
            /// drives CompareTo.
            /// </summary>
            public enum ErrorType
            {
                NoError,
                Warning,
                Error,
                OK = NoError,
                WR = Warning,
                ER = Error
            }
        }
    }
}
