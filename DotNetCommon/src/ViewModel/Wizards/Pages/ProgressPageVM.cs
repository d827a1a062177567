/*
 * Drives the last page of a wizard, which shows a running media operation and its outcome. Engine
 * callbacks (log lines, stage percentages, buffer and file progress, password and message prompts,
 * completion) become bindable properties, taskbar progress and result text. Most callbacks are
 * marshalled onto the UI thread through CurrDispatcher before they touch bound state, but the
 * cancel queries read the flag on the caller's thread. RefreshPage clears the run state.
 * OnShowPage then sets per-type text and icon and starts the one-second timer, and FinishOp,
 * reached from OnFinish or OnActionFinished, settles the result, raises finish events and
 * re-enables the buttons. Closing or going back during a run only raises the cancel flag, and the
 * page waits for the engine to report completion.
 */
using JalraLia.NET.Common.Dialogs;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.Utils.ExtensionMethods;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using JalraLia.NET.Common.View.SecondaryWindows.WaitDialog;
using ElriNex;
using DotNetCommon.Utils;
using DotNetCommon.View.SecondaryWindows;
using DotNetCommon.ViewModel.Wizards.Base;
using DotNetCommon.ViewModel.Wizards.Pages.Base;
using EngineLib;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shell;
using System.Windows.Threading;

namespace DotNetCommon.ViewModel.Wizards.Pages
{
    /// <summary>
    /// One instance serves the running operation as log handler, asynchronous result handler and
    /// progress sink at once, so every callback in the three interfaces below writes to the same
    /// fields.
    /// </summary>
    public class ProgressPageVM : DTWizardPageBaseVM, IMediaProcessLogHandler, ElriNex.IDSAsyncResultHandler, IProgressEvents
    {
        /// <summary>
        /// Shared by two unrelated uses: the poll interval of WaitForFinished in milliseconds, and
        /// the milliseconds-per-second divisor in SetProgress. Changing it alters both the poll
        /// rate and the remaining-time arithmetic.
        /// </summary>
        private const int AwaitStep = 1000;

        #region Private Methods

        /// <summary>
        /// Native uxtheme call used once by the constructor to read the active visual style file
        /// name. Only the first buffer is requested; the colour and size buffers are passed as null
        /// with length 0.
        /// </summary>
        [DllImport("uxtheme", ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern int GetCurrentThemeName(
            StringBuilder stringThemeName,
            int lengthThemeName,
            StringBuilder stringColorName,
            int lengthColorName,
            StringBuilder stringSizeName,
            int lengthSizeName);

        #endregion Private Methods

        #region Properties

        /// <summary>
        /// Bindable view of the cancel flag. CanClose sets the field directly when the user
        /// confirms, so a binding on this property is not told when cancelling begins.
        /// </summary>
        public bool IsCancelling
        {
            get { return _isCanceling; }
            set
            {
                // Equal values return early so no redundant PropertyChanged is raised. Most
                // setters in this class follow the same guard; IsIndeterminate does not.
                if (_isCanceling == value)
                {
                    return;
                }

                _isCanceling = value;
                OnPropertyChanged("IsCancelling");
            }
        }

        /// <summary>
        /// Set true only by FinishOp and cleared by RefreshPage. It gates the Next and reopen
        /// buttons, CanMoveToNextPage, the taskbar reset in OnHidePage, and the polling loop of
        /// WaitForFinished.
        /// </summary>
        public bool IsOperationFinished
        {
            get { return _isOperationFinished; }
            set
            {
                if (_isOperationFinished == value)
                {
                    return;
                }

                _isOperationFinished = value;
                OnPropertyChanged("IsOperationFinished");
            }
        }

        /// <summary>
        /// True from OnShowPage until FinishOp. While it holds, CanClose refuses, so both Next and
        /// Back turn into a cancel prompt.
        /// </summary>
        public bool IsOperationInProgress
        {
            get { return _isOperationInProgress; }
            set
            {
                if (_isOperationInProgress == value)
                {
                    return;
                }

                _isOperationInProgress = value;
                OnPropertyChanged("IsOperationInProgress");
            }
        }

        /// <summary>
        /// Set only by FinishOp on a failed or cancelled run, and cleared by RefreshPage.
        /// </summary>
        public bool IsFailed
        {
            get { return _isFailed; }
            set
            {
                if (_isFailed == value)
                {
                    return;
                }

                _isFailed = value;
                OnPropertyChanged("IsFailed");
                // ProgressForeground is computed from _isFailed on every read, so it has to be
                // re-announced whenever the flag changes.
                OnPropertyChanged("ProgressForeground");
            }
        }

        /// <summary>
        /// Colour of the result text. SetOperationProgressText and SetOperationFinishedText each
        /// assign a newly created brush, so the reference comparison in this setter never
        /// short-circuits those assignments.
        /// </summary>
        public SolidColorBrush OperationResultForeground
        {
            get { return _operationResultForeground; }
            set
            {
                if (_operationResultForeground == value)
                {
                    return;
                }

                _operationResultForeground = value;
                OnPropertyChanged("OperationResultForeground");
            }
        }

        /// <summary>
        /// Result icon found by resource key. It is null during a run, and TryFindResource also
        /// yields null when the key is absent from the application resources.
        /// </summary>
        public ImageSource OperationResultImageSource
        {
            get { return _operationResultImageSource; }
            set
            {
                if (_operationResultImageSource == value)
                {
                    return;
                }

                _operationResultImageSource = value;
                OnPropertyChanged("OperationResultImageSource");
            }
        }

        public DTWizardBase CurrentWizard
        {
            get
            {
                return Wizard;
            }
        }

        /// <summary>
        /// SetOperationProgressText collapses this list for several types, and RefreshPage restores
        /// Visible by writing the field. CanMoveToNextPage reads the field to choose its rule.
        /// </summary>
        public Visibility VisibilityLogListView
        {
            get { return _visibilityLogListView; }
            set
            {
                if (_visibilityLogListView == value)
                {
                    return;
                }

                _visibilityLogListView = value;
                OnPropertyChanged("VisibilityLogListView");
            }
        }

        /// <summary>
        /// USB writes and RAM discs show their own fill graphics (VisibilityUsbFill,
        /// VisibilityRamFill) instead of the disc animation. Checked per type, exactly one of the
        /// three properties is Visible for any WizardType.
        /// </summary>
        public Visibility VisibilityAnimatedDisc
        {
            get
            {
                if (WizardType == ProjectType.WriteImageUSB || WizardType == ProjectType.CreateRAMDisc)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        public Visibility VisibilityUsbFill
        {
            get
            {
                if (WizardType == ProjectType.WriteImageUSB)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        public Visibility VisibilityRamFill
        {
            get
            {
                if (WizardType == ProjectType.CreateRAMDisc)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        public string DiscTypeStr
        {
            get { return _discTypeStr; }
            set
            {
                if (_discTypeStr == value)
                {
                    return;
                }

                _discTypeStr = value;
                OnPropertyChanged("DiscTypeStr");
            }
        }

        public string DiscSizeStr
        {
            get { return _discSizeStr; }
            set
            {
                if (_discSizeStr == value)
                {
                    return;
                }

                _discSizeStr = value;
                OnPropertyChanged("DiscSizeStr");
            }
        }

        public LogTextItem SelectedLogItem
        {
            get { return _selectedLogItem; }
            set
            {
                if (_selectedLogItem == value)
                {
                    return;
                }

                _selectedLogItem = value;
                OnPropertyChanged("SelectedLogItem");
            }
        }

        /// <summary>
        /// Filled by SetProgressPageNameIco for each WizardType. Types with no case there keep
        /// whatever title was set before.
        /// </summary>
        public string WizardPageName
        {
            get { return _wizardPageName; }
            set
            {
                if (_wizardPageName == value)
                {
                    return;
                }

                _wizardPageName = value;
                OnPropertyChanged("WizardPageName");
            }
        }

        /// <summary>
        /// Small icon from SetProgressPageNameIco. It is null on a fresh page, and a type without
        /// an icon lookup leaves the previous value.
        /// </summary>
        public ImageSource IcoSmallProgress
        {
            get { return _icoSmallProgress; }
            set
            {
                if (_icoSmallProgress == value)
                {
                    return;
                }

                _icoSmallProgress = value;
                OnPropertyChanged("IcoSmallProgress");
            }
        }

        public ProjectType WizardType
        {
            // With no explicit type, the wizard's own type is used.
            get { return _wizardType ?? Wizard.WizardType; }
            // Once the two-argument constructor has assigned a type, it takes precedence. This
            // setter offers no way back to the wizard's own type, because it only accepts a
            // non-null value.
            set
            {
                if (_wizardType == value)
                {
                    return;
                }

                _wizardType = value;
                OnPropertyChanged("WizardType");
            }
        }

        /// <summary>
        /// Empty until SetProgress computes a nonzero estimate. It is also empty whenever the
        /// estimate comes out as exactly 0 seconds, as it does after FinishOp's final
        /// SetProgress(100).
        /// </summary>
        public string TimeLeftStr =>
            _leftSecs == 0 ? "" : DTLocalization.GetString(5288) + " " + TimeLeft;

        public string TimeLeft =>
            _leftSecs == 0 ? "" : EngineHelper.FormatTime(_leftSecs);

        /// <summary>
        /// Whole seconds counted by OnTimer since RefreshPage last zeroed _secondsCounter. The
        /// timer runs from OnShowPage until FinishOp.
        /// </summary>
        public string TimeElapsed => EngineHelper.FormatTime(_secondsCounter);

        public string TimeElapsedStr => DTLocalization.GetString(4385) + " " + TimeElapsed;

        /// <summary>
        /// DispatcherTimer tick, so it runs on the UI thread once a second while the run is
        /// displayed.
        /// </summary>
        private void OnTimer(object sender, EventArgs e)
        {
            _secondsCounter++;
            // Only TimeElapsedStr is announced, so a binding on TimeElapsed alone is not refreshed
            // on each tick.
            OnPropertyChanged("TimeElapsedStr");
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Chains to the wizard-only constructor first, which already runs RefreshPage with the
        /// wizard's own type; the explicit type is applied only afterwards.
        /// </summary>
        public ProgressPageVM(DTWizardBase wizard, ProjectType projectType)
            : this(wizard)
        {
            WizardType = projectType;
        }

        /// <summary>
        /// When false, RefreshPage keeps earlier log lines, so a new run appends to the old log.
        /// The field initializer runs before any constructor body, so the constructor's own
        /// RefreshPage sees true.
        /// </summary>
        public bool ClearLogOnRefresh = true;

        /// <summary>
        /// Starts as an empty string rather than null. RefreshPage does not reset it, and
        /// VisibilitySecondaryProgressBar treats any non-null value as present.
        /// </summary>
        private string progressFileText = "";
        public ProgressPageVM(DTWizardBase wizard) : base(wizard)
        {
            // Captured once at construction. OnShowPage, OnHidePage, SetProgress and FinishOp
            // dereference it without a null check, so a main window has to exist by the time the
            // page is shown and the engine reports progress.
            _hostWindow = Application.Current.MainWindow;

            // Bound log list. Engine lines reach it through OnBurnMessage and FinishOp, both of
            // which run on the UI thread.
            LogTextItems = new ObservableCollection<LogTextItem>();
            // Created stopped. OnShowPage starts it and FinishOp stops it, and neither RefreshPage
            // nor SetDefaultValues touches it.
            _timer = new System.Windows.Threading.DispatcherTimer();
            _timer.Interval = new TimeSpan(0, 0, 1);
            _timer.Tick += OnTimer;

            try
            {
                // The theme name is read once, on a buffer of 260 characters; the taskbar
                // indicator is created only under the Aero theme, and any failure leaves it off.
                var stringTheme = new StringBuilder(260);
                // The returned status is not checked; only the text left in the buffer decides the
                // outcome below.
                GetCurrentThemeName(stringTheme, 260, null, 0, null, 0);
                // Lower-casing makes the file-name match case-insensitive.
                if (stringTheme.ToString().ToLower().Contains("aero.msstyles"))
                {
                    makeTaskBar = true;
                }
            }
            catch (Exception)
            {
                // ignored
            }


            // When the indicator is not created, every later TaskbarItemInfo access is skipped by
            // its null check.
            if (makeTaskBar && _hostWindow != null)
            {
                _hostWindow.TaskbarItemInfo = new TaskbarItemInfo();
            }
            // Puts the page into its cleared, not-running state and announces the initial button
            // state before the page is first shown.
            RefreshPage();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Restores the base defaults first, then the page's own cleared state. OnShowPage calls
        /// this when the page is not meant to be shown.
        /// </summary>
        public override void SetDefaultValues()
        {
            base.SetDefaultValues();
            RefreshPage();
        }

        /// <summary>
        /// Decides whether the bar shows marquee progress instead of a percentage.
        /// SetOperationProgressText, OnBurnMessage and FinishOp switch it during a run.
        /// </summary>
        public bool IsIndeterminate
        {
            get { return _isIndeterminate; }
            set
            {
                // No equality guard here, so every assignment notifies, including the repeated
                // ones from SetOperationProgressText on each ordinary log line.
                _isIndeterminate = value;
                OnPropertyChanged("IsIndeterminate");
                OnPropertyChanged("PreviousButtonVisibility");
                OnPropertyChanged("ProgressPercentageEnabled");
            }
        }

        /// <summary>
        /// Returns the page to its pre-run state: progress at 0, flags cleared, counters zeroed,
        /// log list visible, first step disabled and taskbar progress off. It then re-announces the
        /// derived texts and buttons. The timer, _progressText and the stage counts m_nStage and
        /// m_nMaxStages are left as they are.
        /// </summary>
        public void RefreshPage()
        {
            if (ClearLogOnRefresh)
                LogTextItems?.Clear();

            CurrentBufferStatusPos = 0;
            CurrentProgressPos = 0;
            // The field is written directly, so IsCancelling raises no change notification here.
            _isCanceling = false;
            IsOperationFinished = false;
            IsOperationInProgress = false;
            IsFailed = false;
            IsIndeterminate = false;
            // _ticksCounter at 0 makes the next SetProgress take a fresh timing baseline.
            // _leftSecs at 0 empties both time-left texts.
            _secondsCounter = 0;
            _leftSecs = 0;
            _ticksCounter = 0;
            // The field is written directly, so no change notification is raised for
            // VisibilityLogListView.
            _visibilityLogListView = Visibility.Visible;
            // Disabled for the whole run; FinishOp enables it again.
            FirstStepEnabled = false;

            if (_hostWindow?.TaskbarItemInfo != null)
            {
                _hostWindow.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.None;
            }

            // These values were changed as fields or through getters that no setter announces, so
            // their dependent texts are announced here explicitly.
            OnPropertyChanged("ProgressText");
            OnPropertyChanged("IsIndeterminate");
            OnPropertyChanged("TimeLeftStr");
            OnPropertyChanged("TimeElapsedStr");

            RefreshButtons();
        }

        /// <summary>
        /// Chooses the final ProgressText for the WizardType from three localized strings.
        /// Cancelling takes precedence over the result code; then 0 means success and any other
        /// value means failure. Types with no case here, ScanThisPC on success, and GrabFormatUSB
        /// with another wizard class leave the running text in place. The result brush and icon
        /// then follow the same three-way order.
        /// </summary>
        private void SetOperationFinishedText(int result)
        {
            switch (WizardType)
            {
                case ProjectType.BurnImage:
                case ProjectType.BurnData:
                case ProjectType.BurnAudio:
                    if (_isCanceling)
                    {
                        ProgressText = DTLocalization.GetString(8677);
                    }
                    else if (result == 0)
                    {
                        ProgressText = DTLocalization.GetString(8675);
                    }
                    else
                    {
                        ProgressText = DTLocalization.GetString(8676);
                    }
                    break;
                case ProjectType.CopyDisc:
                    if (_isCanceling)
                    {
                        ProgressText = DTLocalization.GetString(8668);
                    }
                    else if (result == 0)
                    {
                        ProgressText = DTLocalization.GetString(8666);
                    }
                    else
                    {
                        ProgressText = DTLocalization.GetString(8667);
                    }
                    break;
                case ProjectType.EraseDisc:
                    if (_isCanceling)
                    {
                        ProgressText = DTLocalization.GetString(8671);
                    }
                    else if (result == 0)
                    {
                        ProgressText = DTLocalization.GetString(8669);
                    }
                    else
                    {
                        ProgressText = DTLocalization.GetString(8670);
                    }
                    break;
                case ProjectType.CreateTrueCryptImage:
                    if (_isCanceling)
                    {
                        ProgressText = DTLocalization.GetString(8871);
                    }
                    else if (result == 0)
                    {
                        ProgressText = DTLocalization.GetString(8869);
                    }
                    else
                    {
                        ProgressText = DTLocalization.GetString(8870);
                    }
                    break;
                case ProjectType.CreateVHD:
                    if (_isCanceling)
                    {
                        ProgressText = DTLocalization.GetString(8662);
                    }
                    else if (result == 0)
                    {
                        ProgressText = DTLocalization.GetString(8660);
                    }
                    else
                    {
                        ProgressText = DTLocalization.GetString(8661);
                    }
                    break;
                case ProjectType.FilesBackup:
                case ProjectType.EditFileBackup:
                    if (_isCanceling)
                    {
                        ProgressText = DTLocalization.GetString(4249);
                    }
                    else if (result == 0)
                    {
                        ProgressText = DTLocalization.GetString(4738);
                    }
                    else
                    {
                        ProgressText = DTLocalization.GetString(4737);
                    }
                    break;
                case ProjectType.CreateRAMDisc:
                    if (_isCanceling)
                    {
                        ProgressText = DTLocalization.GetString(8686);
                    }
                    else if (result == 0)
                    {
                        ProgressText = DTLocalization.GetString(8684);
                    }
                    else
                    {
                        ProgressText = DTLocalization.GetString(8685);
                    }
                    break;
                case ProjectType.CreateAudioImage:
                    if (_isCanceling)
                    {
                        ProgressText = DTLocalization.GetString(9083);
                    }
                    else if (result == 0)
                    {
                        ProgressText = DTLocalization.GetString(9081);
                    }
                    else
                    {
                        ProgressText = DTLocalization.GetString(9082);
                    }
                    break;
                case ProjectType.CreateDataImage:
                    if (_isCanceling)
                    {
                        ProgressText = DTLocalization.GetString(9080);
                    }
                    else if (result == 0)
                    {
                        ProgressText = DTLocalization.GetString(9078);
                    }
                    else
                    {
                        ProgressText = DTLocalization.GetString(9079);
                    }

                    break;
                case ProjectType.GrabImage:
                    if (_isCanceling)
                    {
                        ProgressText = DTLocalization.GetString(8665);
                    }
                    else if (result == 0)
                    {
                        ProgressText = DTLocalization.GetString(8663);
                    }
                    else
                    {
                        ProgressText = DTLocalization.GetString(8664);
                    }
                    break;
                case ProjectType.ConvertImage:
                    if (_isCanceling)
                    {
                        ProgressText = DTLocalization.GetString(8674);
                    }
                    else if (result == 0)
                    {
                        ProgressText = DTLocalization.GetString(8672);
                    }
                    else
                    {
                        ProgressText = DTLocalization.GetString(8673);
                    }
                    break;
                case ProjectType.EditDataImage:
                case ProjectType.EditAudioImage:
                    if (_isCanceling)
                    {
                        ProgressText = DTLocalization.GetString(8680);
                    }
                    else if (result == 0)
                    {
                        ProgressText = DTLocalization.GetString(8678);
                    }
                    else
                    {
                        ProgressText = DTLocalization.GetString(8679);
                    }
                    break;
                case ProjectType.WriteImageUSB:
                    if (_isCanceling)
                    {
                        ProgressText = DTLocalization.GetString(8683);
                    }
                    else if (result == 0)
                    {
                        ProgressText = DTLocalization.GetString(8681);
                    }
                    else
                    {
                        ProgressText = DTLocalization.GetString(8682);
                    }

                    break;
                case ProjectType.WriteProtectedData:
                    if (_isCanceling)
                    {
                        ProgressText = DTLocalization.GetString(8854);
                    }
                    else if (result == 0)
                    {
                        // In USB mode a successful protected-data write reuses the success string
                        // of WriteImageUSB.
                        ProtectedDataWizard pdw = Wizard as ProtectedDataWizard;
                        if (pdw != null && pdw.IsUSBMode())
                        {
                            ProgressText = DTLocalization.GetString(8681);
                        }
                        else
                        {
                            ProgressText = DTLocalization.GetString(8852);
                        }
                    }
                    else
                    {
                        ProgressText = DTLocalization.GetString(8853);
                    }
                    break;
                case ProjectType.WritableROM:
                    if (_isCanceling)
                    {
                        ProgressText = DTLocalization.GetString(8880);
                    }
                    else if (result == 0)
                    {
                        ProgressText = DTLocalization.GetString(8878);
                    }
                    else
                    {
                        ProgressText = DTLocalization.GetString(8879);
                    }
                    break;
                // On success no text is set, so the running text stays. Because FinishOp has
                // cleared IsIndeterminate and set progress to 100, the getter shows it as the
                // running text followed by " 100%".
                case ProjectType.ScanThisPC:
                    if (_isCanceling)
                    {
                        // Same cancel string as the backup types and as the cancel log line that
                        // FinishOp adds.
                        ProgressText = DTLocalization.GetString(4249);
                    }
                    else if (result != 0)
                    {
                        ProgressText = DTLocalization.GetString(4376);
                    }
                    break;
                case ProjectType.GrabFormatUSB:
                    // Grab and format share one project type. IsGrab picks the string set, and
                    // with any other wizard class no text is set at all.
                    GrabFormatUSBWizard grabFormatUSBWizard = Wizard as GrabFormatUSBWizard;
                    if (grabFormatUSBWizard != null)
                    {
                        if (grabFormatUSBWizard.IsGrab)
                        {
                            if (_isCanceling)
                            {
                                ProgressText = DTLocalization.GetString(6290);
                            }
                            else if (result == 0)
                            {
                                ProgressText = DTLocalization.GetString(6288);
                            }
                            else
                            {
                                ProgressText = DTLocalization.GetString(6289);
                            }
                        }
                        else
                        {
                            if (_isCanceling)
                            {
                                ProgressText = DTLocalization.GetString(6294);
                            }
                            else if (result == 0)
                            {
                                ProgressText = DTLocalization.GetString(6292);
                            }
                            else
                            {
                                ProgressText = DTLocalization.GetString(6293);
                            }
                        }
                    }

                    break;
            }
            // Cancellation and failure share the 222,22,22 brush and the error icon, so only the
            // text tells them apart.
            if (_isCanceling)
            {
                OperationResultForeground = new SolidColorBrush(Color.FromRgb(222, 22, 22));
                OperationResultImageSource = Application.Current.TryFindResource("OperationProgressErrorBig") as ImageSource;
            }
            else if (result == 0)
            {
                OperationResultForeground = new SolidColorBrush(Color.FromRgb(100, 182, 28));
                OperationResultImageSource = Application.Current.TryFindResource("OperationProgressSuccessBig") as ImageSource;
            }
            else
            {
                OperationResultForeground = new SolidColorBrush(Color.FromRgb(222, 22, 22));
                OperationResultImageSource = Application.Current.TryFindResource("OperationProgressErrorBig") as ImageSource;
            }
        }

        /// <summary>
        /// Sets the running text for the WizardType and, for some types, collapses the log list or
        /// sets the indeterminate mode. OnShowPage calls it at the start and OnBurnMessage calls it
        /// again after every ordinary log line, so these changes are reapplied each time. For
        /// EraseDisc, OnBurnMessage first clears IsIndeterminate and this method sets it back to
        /// true.
        /// </summary>
        private void SetOperationProgressText()
        {
            switch (WizardType)
            {
                case ProjectType.BurnImage:

                    // Leaves the text alone if it already holds the text OnBurnMessage sets for
                    // BurnImage, so a later refresh does not overwrite that phase.
                    if (ProgressText == null || !ProgressText.Contains(DTLocalization.GetString(8610)))
                    {
                        ProgressText = DTLocalization.GetString(8603);
                    }
                    break;
                case ProjectType.CopyDisc:
                    ProgressText = DTLocalization.GetString(8604);
                    break;
                // Erase and RAM-disc runs show marquee progress from the start, which also hides
                // Back through PreviousButtonVisibility.
                case ProjectType.EraseDisc:
                    ProgressText = DTLocalization.GetString(8605);
                    VisibilityLogListView = Visibility.Collapsed;
                    IsIndeterminate = true;
                    break;
                case ProjectType.CreateVHD:
                    ProgressText = DTLocalization.GetString(8600);
                    VisibilityLogListView = Visibility.Collapsed;
                    IsIndeterminate = false;
                    break;
                case ProjectType.CreateTrueCryptImage:
                    ProgressText = DTLocalization.GetString(8868);
                    VisibilityLogListView = Visibility.Collapsed;
                    break;
                case ProjectType.CreateRAMDisc:
                    ProgressText = DTLocalization.GetString(8611);
                    VisibilityLogListView = Visibility.Collapsed;
                    IsIndeterminate = true;
                    break;
                case ProjectType.GrabImage:
                    ProgressText = DTLocalization.GetString(8601);
                    break;
                case ProjectType.BurnData:
                    ProgressText = DTLocalization.GetString(8606);
                    break;
                case ProjectType.BurnAudio:
                    ProgressText = DTLocalization.GetString(8607);
                    break;
                case ProjectType.ConvertImage:
                    ProgressText = DTLocalization.GetString(8602);
                    break;
                case ProjectType.CreateDataImage:
                case ProjectType.EditDataImage:
                    ProgressText = DTLocalization.GetString(9045);
                    VisibilityLogListView = Visibility.Collapsed;
                    break;
                case ProjectType.CreateAudioImage:
                case ProjectType.EditAudioImage:
                    ProgressText = DTLocalization.GetString(9046);
                    VisibilityLogListView = Visibility.Collapsed;
                    break;
                case ProjectType.WriteImageUSB:
                    ProgressText = DTLocalization.GetString(8612);
                    break;
                case ProjectType.WriteProtectedData:
                    ProgressText = DTLocalization.GetString(9047);
                    break;
                case ProjectType.WritableROM:
                    ProgressText = DTLocalization.GetString(8881);
                    VisibilityLogListView = Visibility.Collapsed;
                    break;
                case ProjectType.ScanThisPC:
                    ProgressText = DTLocalization.GetString(9040);
                    break;
                // Backups assign no text here, so the previously stored text stays; on a fresh
                // page that is null, and the suffix step below skips null.
                case ProjectType.FilesBackup:
                case ProjectType.EditFileBackup:
                    VisibilityLogListView = Visibility.Collapsed;
                    break;
                case ProjectType.GrabFormatUSB:
                    GrabFormatUSBWizard grabFormatUSBWizard = Wizard as GrabFormatUSBWizard;
                    if (grabFormatUSBWizard != null)
                    {
                        ProgressText = grabFormatUSBWizard.IsGrab ? DTLocalization.GetString(6291) : DTLocalization.GetString(6295);
                    }

                    break;
            }

            // Ensures the trailing "..." that ProgressText relies on to decide whether to show the
            // percentage.
            if (_progressText != null && !_progressText.EndsWith("..."))
            {
                // The getter returns the raw stored text here, because the text does not yet end
                // in "...", so the suffix is appended to the stored text alone.
                ProgressText += "...";
            }

            // The 192,192,192 brush and no icon apply while running; SetOperationFinishedText
            // replaces both at the end.
            OperationResultForeground = new SolidColorBrush(Color.FromRgb(192, 192, 192));
            OperationResultImageSource = null;
        }

        /// <summary>
        /// Re-announces the text and the Next, Previous, main-window and reopen button state. It is
        /// called by RefreshPage and at the end of FinishOp, after the flags these getters read
        /// have changed.
        /// </summary>
        private void RefreshButtons()
        {
            OnPropertyChanged("ProgressText");
            OnPropertyChanged("NextIsEnabled");
            SetNextButtonText();
            OnPropertyChanged("NextButtonStyle");
            OnPropertyChanged("NextButtonVisibility");
            SetPreviousButtonText();
            OnPropertyChanged("PreviousButtonVisibility");
            SetMainWindowButtonText();
            OnPropertyChanged("MainWindowButtonVisibility");
            OnPropertyChanged("ReopenWizardButtonVisibility");
        }

        /// <summary>
        /// Starts the display of a run: reset, mark in progress, set title, icon and running text,
        /// pick the taskbar mode, start the elapsed timer, then tell listeners and analytics.
        /// SetOperationProgressText has to run before the taskbar branch, because it can set
        /// IsIndeterminate, which that branch reads.
        /// </summary>
        public override void OnShowPage()
        {
            // A page that should not be shown is reset and handed to the base OnShowPage; no
            // timer, event or analytics call is made.
            if (!IsShouldBeShown)
            {
                SetDefaultValues();
                base.OnShowPage();
                return;
            }

            // The operation starts only when the page is reached through Next, not when it is
            // returned to by another route.
            if (!BaseApp.NextPressed)
            {
                return;
            }
            // Runs before IsOperationInProgress is raised, because RefreshPage clears that flag.
            RefreshPage();
            IsOperationInProgress = true;
            SetProgressPageNameIco();
            SetOperationProgressText();
            // Unlike the constructor's check, this branch assumes _hostWindow is non-null and only
            // tests for the taskbar indicator.
            if (_hostWindow.TaskbarItemInfo != null)
            {
                // Backups, erase and RAM discs report no usable percentage, so the taskbar shows
                // marquee progress for them.
                if (IsIndeterminate ||
                    WizardType == ProjectType.FilesBackup ||
                    WizardType == ProjectType.EditFileBackup ||
                    WizardType == ProjectType.EraseDisc ||
                    WizardType == ProjectType.CreateRAMDisc)
                {
                    _hostWindow.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Indeterminate;
                }
                else
                {
                    _hostWindow.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Normal;
                    _hostWindow.TaskbarItemInfo.ProgressValue = 0;
                }
            }

            _timer.Start();
            base.OnShowPage();

            // Listeners are told only after the page state, timer and taskbar are set up.
            EventAggregator.FireWizardOperationStarted();

            // Analytics event with the WizardType name as its action and "Started" as its label;
            // matching events are sent on cancel, success and failure.
            SenderGoogleAnalytics sga = new SenderGoogleAnalytics();
            sga.SendMessageEvent("Wizards", WizardType.ToString(), "Started", 0, false);
        }

        public override void OnHidePage()
        {
            // The taskbar state is cleared only after completion, so a running operation keeps
            // showing progress while the page is hidden.
            if (_hostWindow.TaskbarItemInfo != null && IsOperationFinished)
            {
                _hostWindow.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.None;
            }

            base.OnHidePage();
        }

        /// <summary>
        /// Decides whether the page may be left or closed. With no run in progress it allows it.
        /// During a run it refuses in silent mode, asks the user otherwise, and on Yes starts
        /// cancelling instead of closing.
        /// </summary>
        public override bool CanClose(bool silent)
        {
            if (IsOperationInProgress)
            {
                if (silent)
                {
                    return false;
                }

                // Any answer other than Yes keeps the run going and the page open, and no
                // analytics event is sent.
                if (DTMessageBox.Show(Wizard.WizardWindow, DTLocalization.GetString(4377), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    return false;
                }

                // Rechecked after the modal prompt, because the operation may have finished while
                // the question was open.
                if (IsOperationInProgress)
                {
                    // Only raises the flag; the engine sees it through GetIsCanceled,
                    // OnCheckCancel or OnActionProcess, and FinishOp closes the wait dialog.
                    _isCanceling = true;
                    WaitDialog.ShowDialogStatic(null, null, null, false);
                }
                // The cancel event is sent after any Yes, even when the run ended while the prompt
                // was open.
                SenderGoogleAnalytics sga = new SenderGoogleAnalytics();
                sga.SendMessageEvent("Wizards", WizardType.ToString(), "Canceled", 0, false);
                // Returns false even after the user confirms: the page stays open until the
                // operation reports that it has finished.
                return false;
            }

            return true;
        }

        public override bool CanMoveToNextPage(bool resetErrorState = true, bool notifyLinkedModel = true)
        {
            // With the log hidden, moving on needs a finished operation; otherwise it is blocked
            // only while a cancel is pending.
            if (_visibilityLogListView == Visibility.Hidden)
            {
                return IsOperationFinished;
            }
            // Example: with the log visible and a cancel pending, moving on waits until FinishOp
            // sets IsOperationFinished. With no cancel, this returns true even mid-run.
            return !_isCanceling || IsOperationFinished;
        }

        /// <summary>
        /// During a run this passes through CanClose, so it prompts to cancel and returns false.
        /// When leaving is allowed, the page is reset before it is left, so the next visit starts
        /// clean.
        /// </summary>
        public override bool MoveNextPageCommandExecute()
        {
            bool canClosed = CanClose(false);
            if (canClosed)
            {
                RefreshPage();
            }

            return canClosed;
        }

        /// <summary>
        /// Uses the same gate as closing but does not reset the page, so a finished run's state
        /// stays until the page is shown again.
        /// </summary>
        public override bool MovePrevPageCommandExecute()
        {
            return CanClose(false);
        }

        /// <summary>
        /// Next appears only after the run ends; RefreshButtons announces the change from FinishOp.
        /// </summary>
        public override Visibility NextButtonVisibility
        {
            get
            {
                if (IsOperationFinished)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public override Visibility PreviousButtonVisibility
        {
            get
            {
                // These operations cannot go back while running; for USB writing this applies only
                // during an indeterminate phase.
                if (WizardType == ProjectType.EraseDisc ||
                    WizardType == ProjectType.CreateRAMDisc ||
                    (WizardType == ProjectType.WritableROM) ||
                    (IsIndeterminate && WizardType == ProjectType.WriteImageUSB))
                {
                    return Visibility.Collapsed;
                }

                // Once the run has finished, Back is hidden for every type.
                if (IsOperationFinished)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// A fixed translation id is used whatever the run state.
        /// </summary>
        protected override void SetPreviousButtonText()
        {
            _previousButtonText.TranslationId = 5005;
        }

        /// <summary>
        /// Always collapsed on this page, although SetMainWindowButtonText still sets its text.
        /// </summary>
        public override Visibility MainWindowButtonVisibility
        {
            get
            {
                return Visibility.Collapsed;
            }
        }

        protected override void SetMainWindowButtonText()
        {
            _mainWindowButtonText.TranslationId = MainWindowButtonTextId;
        }

        /// <summary>
        /// Appears at the same moment as Next, after FinishOp.
        /// </summary>
        public override Visibility ReopenWizardButtonVisibility
        {
            get
            {
                if (IsOperationFinished)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        #endregion Methods

        #region IMediaProcessLogHandler Members

        /// <summary>
        /// Hands the engine the same collection instance as LogTextItems, so items added through
        /// either name appear in the bound list.
        /// </summary>
        public ObservableCollection<LogTextItem> LogCollection
        {
            get { return LogTextItems; }
        }

        /// <summary>
        /// Buffer fill percentage pushed by OnSetBuferStatus on the UI thread; RefreshPage resets
        /// it to 0.
        /// </summary>
        public int CurrentBufferStatusPos
        {
            get { return _currentBufferStatusPos; }
            set
            {
                if (_currentBufferStatusPos == value)
                {
                    return;
                }

                _currentBufferStatusPos = value;
                OnPropertyChanged("CurrentBufferStatusPos");
            }
        }

        /// <summary>
        /// Overall percentage from SetProgress. ProgressText is re-announced because its getter
        /// appends this value.
        /// </summary>
        public int CurrentProgressPos
        {
            get { return _currentProgressPos; }
            set
            {
                if (_currentProgressPos == value)
                {
                    return;
                }

                _currentProgressPos = value;
                OnPropertyChanged("CurrentProgressPos");
                OnPropertyChanged("ProgressText");
            }
        }

        /// <summary>
        /// Per-file percentage set by OnProgress; CurrentFileProgressPosBarPos is announced along
        /// with it for bindings.
        /// </summary>
        public int CurrentFileProgressPos
        {
            get { return currentFileProgress; }
            set
            {
                if (currentFileProgress == value)
                {
                    return;
                }

                currentFileProgress = value;
                OnPropertyChanged("CurrentFileProgressPos");
                OnPropertyChanged("CurrentFileProgressPosBarPos");
            }
        }

        /// <summary>
        /// Example: stored text "X..." at 42 reads back as "X... 42%", while during cancelling or
        /// indeterminate progress it reads "X...".
        /// </summary>
        public string ProgressText
        {
            // While an operation runs, a text ending in "..." gets the percentage appended; this
            // is left out for indeterminate operations and during cancelling.
            get { return !_isCanceling && _progressText != null && _progressText.EndsWith("...") && !IsIndeterminate ? _progressText + $" {CurrentProgressPos}%" : _progressText; }
            set
            {
                // Compares against the stored text, not the suffixed form the getter returns.
                if (_progressText == value)
                {
                    return;
                }

                _progressText = value;
                OnPropertyChanged("ProgressText");
            }
        }

        /// <summary>
        /// Returns a new brush on each read: 222,22,22 when the run failed, otherwise 100,182,28.
        /// These are the same values SetOperationFinishedText uses for failure and success.
        /// </summary>
        public Brush ProgressForeground
        {
            get
            {
                if (_isFailed)
                {
                    return new SolidColorBrush(Color.FromRgb(222, 22, 22));
                }
                return new SolidColorBrush(Color.FromRgb(100, 182, 28));
            }
        }

        /// <summary>
        /// Current file text from OnSetLogEvent. It also drives VisibilitySecondaryProgressBar,
        /// which depends on this value being non-null.
        /// </summary>
        public string ProgressFileText
        {
            get { return progressFileText; }
            set
            {
                if (progressFileText == value)
                {
                    return;
                }

                progressFileText = value;
                OnPropertyChanged("ProgressFileText");
                OnPropertyChanged("VisibilitySecondaryProgressBar");
            }
        }

        /// <summary>
        /// Final result code. FinishOp stores the engine's value and then raises it to 1 when it
        /// judges the run failed.
        /// </summary>
        public int Result
        {
            get { return _result; }
            set
            {
                if (_result == value)
                {
                    return;
                }

                _result = value;
                OnPropertyChanged("Result");
            }
        }

        /// <summary>
        /// Reports cancellation to the engine as 1 or 0.
        /// </summary>
        public void GetIsCanceled(out int pbIsCanceled)
        {
            pbIsCanceled = Convert.ToInt32(_isCanceling);
        }

        /// <summary>
        /// Asks the user for a device password on the UI thread and returns it to the engine. Only
        /// OK gives bRet 1 together with the typed password; any other close gives bRet 0 and an
        /// empty Text.
        /// </summary>
        public void OnMessageEdit(string Caption, string Label, out string Text, int TextSize, string ImageFile, int IsPassword, out int bRet)
        {
            // The engine calls this from a worker thread and must block until the user answers, so
            // the dialog is posted to the UI dispatcher and this thread waits on the event.
            AutoResetEvent _event = new AutoResetEvent(false);
            string pass = "";
            int res = 0;
            CurrDispatcher.BeginInvoke(new Action(delegate
            {
                DevicePasswordRequest passwordDialog = new DevicePasswordRequest();
                passwordDialog.Owner = _hostWindow;
                // The dialog shows a localized prefix, a line break and the image file path.
                passwordDialog.ImagePath = DTLocalization.GetString(4198) + " \n" + ImageFile;
                passwordDialog.ShowDialog();
                if (passwordDialog.WindowResult == MessageBoxResult.OK)
                {
                    pass = passwordDialog.Password;
                    res = 1;
                }
                else
                {
                    res = 0;
                }
                _hostWindow.Focus();
                // Set only after the password and result are stored, so the reads below see the
                // final values.
                _event.Set();
            }));
            // Waits with no timeout; if this were called on the UI thread, the posted dialog could
            // never run.
            _event.WaitOne();
            // Disposed only after WaitOne returns, when the posted delegate has already called Set
            // and no longer uses the event.
            _event.Dispose();
            bRet = res;
            Text = pass;
        }

        /// <summary>
        /// Invoke blocks the engine thread until the line is logged and the display mode is updated
        /// on the UI thread.
        /// </summary>
        public void OnBurnMessage(string Message, TMediaProcessLogMessageType MessageType)
        {
            CurrDispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                // Empty messages are dropped and change neither the log nor the progress state.
                if (Message != "")
                {
                    // Each line gets the local long time string at the moment it arrives.
                    LogTextItems.Add(new LogTextItem(Message, DateTime.Now.ToLongTimeString()));
                    // Specific engine log lines switch the display mode: one switches to
                    // indeterminate (erase-style) progress, another to a determinate phase, and
                    // any other line restores the normal text.
                    if (Message == DTLocalization.GetString(4384))
                    {
                        if (_hostWindow.TaskbarItemInfo != null)
                        {
                            _hostWindow.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Indeterminate;
                        }

                        // The "..." suffix is added here directly; since IsIndeterminate is set
                        // true next, the getter shows no percentage.
                        ProgressText = DTLocalization.GetString(8605) + "...";
                        IsIndeterminate = true;
                    }
                    else
                    {
                        if (Message == DTLocalization.GetString(4448))
                        {
                            if (_hostWindow.TaskbarItemInfo != null)
                            {
                                _hostWindow.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Normal;
                            }
                            IsIndeterminate = false;

                            // BurnImage gets its own string, which later ordinary lines do not
                            // replace because of the check in SetOperationProgressText. Other
                            // types get a shared string that the next ordinary line replaces.
                            if (WizardType == ProjectType.BurnImage)
                            {
                                ProgressText = DTLocalization.GetString(8610) + "...";
                            }
                            else
                            {
                                ProgressText = DTLocalization.GetString(8609) + "...";
                            }
                        }
                        else
                        {
                            if (_hostWindow.TaskbarItemInfo != null)
                            {
                                _hostWindow.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Normal;
                            }

                            IsIndeterminate = false;
                            // Ordinary lines rerun the start-of-run text choice, which also
                            // reapplies any log collapse or indeterminate mode for the type.
                            SetOperationProgressText();
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Shows an engine message on the UI thread and waits for the user's answer, then reports
        /// that answer through the exception below rather than a return value.
        /// </summary>
        public void OnMessageBox(string Message, int MessageType)
        {
            int idResult = 0;
            // The message type is reinterpreted through its hex digits: the low hex digit selects
            // the button set, and the higher digits, read back as hex, select the icon. Example:
            // 0x24 becomes 24, giving button 4 and icon 0x20.
            int mType = Int32.Parse(MessageType.ToString("X"), System.Globalization.NumberStyles.Integer);
            // mType % 10 is the last decimal digit, which equals the low hex digit. It is cast
            // straight to MessageBoxButton, so 0 is OK, 1 OKCancel, 3 YesNoCancel and 4 YesNo.
            MessageBoxButton button = (MessageBoxButton)(mType % 10);
            // The answer counted as "accepted" is OK for OK/OKCancel prompts and Yes for the
            // others.
            MessageBoxResult res = (button == MessageBoxButton.OK || button == MessageBoxButton.OKCancel) ? MessageBoxResult.OK : MessageBoxResult.Yes;
            // The digits above the last are read back as hex. Example: mType 24 gives 20, parsed
            // as 0x20 = 32, which is MessageBoxImage.Question.
            MessageBoxImage image = (MessageBoxImage)Int32.Parse((mType - (mType % 10)).ToString(), System.Globalization.NumberStyles.HexNumber);
            // Invoke waits for the dialog to close, so idResult is final when it is read below.
            CurrDispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                if (DTMessageBox.Show(Wizard.WizardWindow, Message, button, image) == res)
                {
                    idResult = (int)res;
                }
            }));

            // An accepted answer is reported to the caller by throwing a COMException whose error
            // code is that result value; any other answer returns normally.
            if (idResult == (int)res)
            {
                throw new COMException("", idResult);
            }
        }

        /// <summary>
        /// Marshals the buffer percentage to the UI thread synchronously; the engine thread waits
        /// for the update.
        /// </summary>
        public void OnSetBuferStatus(int nPercent)
        {
            CurrDispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                CurrentBufferStatusPos = nPercent;
            }));
        }

        /// <summary>
        /// Maps a stage-local percentage to the overall figure, keeps the remaining-time estimate
        /// and mirrors the value to the taskbar. It is called on the UI thread by OnSetProgress,
        /// OnActionProcess and FinishOp. With m_nMaxStages at 0 the overall value stays 0 and no
        /// estimate is made.
        /// </summary>
        private void SetProgress(double nPercent)
        {
            int percent = 0;
            if (m_nMaxStages != 0)
            {
                // Overall percent across stages: each stage is worth 100 / m_nMaxStages. Example:
                // stage 2 of 4 at 50% gives 100*1/4 + 50/4 = 25 + 12 = 37 (the first term is
                // integer division, then truncated to int).
                percent = (int)((100 * (m_nStage - 1) / m_nMaxStages) + (nPercent / m_nMaxStages));
                // The timing baseline restarts whenever progress reads 0, so time spent before
                // real progress begins is not counted in the estimate.
                if (_ticksCounter == 0 || percent == 0)
                {
                    _ticksCounter = Environment.TickCount;
                }

                // No estimate is made at 3% or below, where the remaining-time figure would swing
                // too widely; TimeLeftStr stays empty while _leftSecs is 0.
                if (percent > 3)
                {
                    // Elapsed whole seconds since the baseline; AwaitStep doubles here as the
                    // milliseconds-per-second divisor.
                    _leftSecs = (Environment.TickCount - _ticksCounter) / AwaitStep;
                    // Remaining time = elapsed * 100 / percent - elapsed. Example: 30 s elapsed at
                    // 25% gives 30*100/25 - 30 = 90 s left.
                    _leftSecs = (_leftSecs * 100) / percent - _leftSecs;
                    OnPropertyChanged("TimeLeftStr");
                }
            }
            CurrentProgressPos = percent;
            if (_hostWindow.TaskbarItemInfo != null)
            {
                // The taskbar takes a fraction from 0 to 1, so 37% becomes 0.37.
                _hostWindow.TaskbarItemInfo.ProgressValue = percent / 100.0;
            }
        }

        /// <summary>
        /// Engine percentage for the current stage, handled synchronously on the UI thread.
        /// </summary>
        public void OnSetProgress(double nPercent)
        {
            CurrDispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                SetProgress(nPercent);
            }));
        }

        /// <summary>
        /// Stored without checks; SetProgress treats 0 as no stages and reports 0%.
        /// </summary>
        public void SetMaxStages(int nMaxStages)
        {
            m_nMaxStages = nMaxStages;
        }

        /// <summary>
        /// Stages are counted from 1 in SetProgress, so stage 1 of 4 starts at 0% and stage 4
        /// starts at 75%.
        /// </summary>
        public void SetCurrentStage(int nStage)
        {
            m_nStage = nStage;
        }

        /// <summary>
        /// These two getters report the stored counts back to the engine through out parameters.
        /// </summary>
        public void GetMaxStages(out int pnMaxStages)
        {
            pnMaxStages = m_nMaxStages;
        }

        public void GetCurrentStage(out int pnStage)
        {
            pnStage = m_nStage;
        }

        /// <summary>
        /// Pins stage math to a single stage so SetProgress(100) gives exactly 100%.
        /// The stage the job reached is kept for the conversion's finish event.
        /// </summary>
        private void FinishOp(int result)
        {
            int reachedStage = m_nStage;
            SetCurrentStage(1);
            SetMaxStages(1);
            // With one stage this gives 100*0/1 + 100/1 = 100. It also sets the taskbar to 1.0,
            // and the estimate becomes elapsed*100/100 - elapsed = 0, so TimeLeftStr turns empty.
            SetProgress(100);

            // Called unconditionally, whether or not CanClose opened a wait dialog.
            WaitDialog.TryCloseWaitDialog();
            // The flags change before any finish event fires, so handlers already see the run as
            // finished.
            IsOperationFinished = true;
            IsOperationInProgress = false;
            // Cancellation counts as failure even when the engine reports result 0.
            var isOperationFailed = _isCanceling || result != 0;
            // Type-specific events fire before the general one. ConvertImage passes the stage
            // reached; the others pass the engine's result as received, before any forcing to 1
            // further down.
            if (WizardType == ProjectType.ConvertImage)
            {
                EventAggregator.FireConvertFinished(isOperationFailed, reachedStage);
            }

            if (WizardType == ProjectType.GrabImage)
            {
                EventAggregator.FireMakeDiscImageFinished(isOperationFailed, result);
            }

            if (WizardType == ProjectType.CreateVHD)
            {
                EventAggregator.FireCreateVHDFinished(isOperationFailed, result);
            }

            if (WizardType == ProjectType.CreateTrueCryptImage)
            {
                EventAggregator.FireCreateTrueCryptFinished(isOperationFailed, result);
            }

            if (WizardType == ProjectType.BurnData)
            {
                EventAggregator.FireBurnDataFinished(isOperationFailed, result);
            }

            if (WizardType == ProjectType.BurnAudio)
            {
                EventAggregator.FireBurnAudioFinished(isOperationFailed, result);
            }

            if (WizardType == ProjectType.EditDataImage)
            {
                EventAggregator.FireEditDataImageFinished(isOperationFailed, result);
            }

            if (WizardType == ProjectType.CreateDataImage)
            {
                EventAggregator.FireCreateDataImageFinished(isOperationFailed, result);
            }

            if (WizardType == ProjectType.EditAudioImage)
            {
                EventAggregator.FireEditAudioImageFinished(isOperationFailed, result);
            }

            if (WizardType == ProjectType.CreateAudioImage)
            {
                EventAggregator.FireCreateAudioImageFinished(isOperationFailed, result);
            }

            if (WizardType == ProjectType.WriteProtectedData)
            {
                EventAggregator.FireWriteProtectedDataFinished(isOperationFailed, result);
            }

            if (WizardType == ProjectType.WritableROM)
            {
                EventAggregator.FireWritableRomCreationFinished(isOperationFailed, result);
            }

            // Listeners judge failure only from cancellation or a nonzero result. The log-line
            // check below can still turn the run into a failure after this event.
            EventAggregator.FireWizardOperationFinished(WizardType, isOperationFailed, result);

            // Stores the raw code first; it may be raised to 1 further down.
            Result = result;
            // Stops the elapsed timer and any disc or RAM animation; either storyboard may be
            // null, which the null-conditional calls allow.
            _timer.Stop();
            discAnimated?.Stop();
            ramAnimated?.Stop();
            // The window title is saved before flashing and restored at the end, so the flash
            // cannot leave a changed title.
            var titleBeforeFlash = _hostWindow.Title;
            _hostWindow.FlashWindow(5);
            // An indeterminate run is switched to a full, determinate bar so that its end state
            // shows 100%.
            if (IsIndeterminate)
            {
                IsIndeterminate = false;
                CurrentProgressPos = 100;
                if (_hostWindow.TaskbarItemInfo != null)
                {
                    _hostWindow.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Normal;
                    _hostWindow.TaskbarItemInfo.ProgressValue = 1.0;
                }
            }
            // A run also counts as failed if the last log line is a particular message, even when
            // the engine returned 0; Result is then forced to 1.
            if (isOperationFailed ||
                (LogTextItems.Count > 1 && LogTextItems.ElementAt(LogTextItems.Count - 1).logText == DTLocalization.GetString(4410)))
            {
                // Setting the local as well matters, because the branches below and
                // SetOperationFinishedText read result, not Result. The log check needs at least
                // two lines, so a single-line log never triggers it.
                Result = result = 1;
            }

            if (result == 0)
            {
                if (_hostWindow.TaskbarItemInfo != null)
                {
                    _hostWindow.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Normal;
                    _hostWindow.TaskbarItemInfo.ProgressValue = 1.0;
                }

                // ScanThisPC gets no success line in the log.
                if (WizardType != ProjectType.ScanThisPC)
                {
                    LogTextItems.Add(new LogTextItem(DTLocalization.GetString(4375), DateTime.Now.ToLongTimeString()));

                }
                OnPropertyChanged("ProgressText");
                OnPropertyChanged("VisibilityFinished");
                CurrentProgressPos = 100;
                if (_hostWindow.TaskbarItemInfo != null)
                {
                    _hostWindow.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Normal;
                    _hostWindow.TaskbarItemInfo.ProgressValue = 1.0;
                }

                SenderGoogleAnalytics sga = new SenderGoogleAnalytics();
                sga.SendMessageEvent("Wizards", WizardType.ToString(), "Success", 0, false);
            }
            else
            {
                // The taskbar turns to the error state for both failure and cancellation.
                if (_hostWindow.TaskbarItemInfo != null)
                {
                    _hostWindow.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Error;
                }

                if (_isCanceling)
                {
                    LogTextItems.Add(new LogTextItem(DTLocalization.GetString(4249), DateTime.Now.ToLongTimeString()));
                }
                else
                {
                    LogTextItems.Add(new LogTextItem(DTLocalization.GetString(4426), DateTime.Now.ToLongTimeString()));
                }

                OnPropertyChanged("ProgressText");
                // Through the IsFailed setter this also switches ProgressForeground to the failure
                // brush.
                IsFailed = true;

                if (!_isCanceling)
                {
                    SenderGoogleAnalytics sga = new SenderGoogleAnalytics();
                    sga.SendMessageEvent("Wizards", WizardType.ToString(), "Failed", 0, false);
                }
            }

            // Must run after result may have been forced to 1 above, so the final text and colour
            // agree with the log and taskbar.
            SetOperationFinishedText(result);
            _hostWindow.Title = titleBeforeFlash;
            // Enables the first-step and close controls again, then re-announces all button state
            // for the finished run.
            FirstStepEnabled = true;
            CloseEnabled = true;
            RefreshButtons();
        }

        /// <summary>
        /// Synchronous counterpart of OnActionFinished: the engine thread waits until FinishOp has
        /// run on the UI thread.
        /// </summary>
        public void OnFinish(int result)
        {
            CurrDispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                FinishOp(result);
            }));
        }

        /// <summary>
        /// Only USB writes show the per-file bar. The initial empty ProgressFileText already counts
        /// as present, so the bar is visible for such a run even before any file is reported.
        /// </summary>
        public Visibility VisibilitySecondaryProgressBar
        {
            get
            {
                if (WizardType == ProjectType.WriteImageUSB &&
                    ProgressFileText != null)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Passes the engine's current-file text straight to ProgressFileText, which announces both
        /// the text and the bar visibility.
        /// </summary>
        public void OnSetLogEvent(string bsLogCurrentFile)
        {
            ProgressFileText = bsLogCurrentFile;
        }

        /// <summary>
        /// Example: sector 250 of 1000 gives 25.
        /// </summary>
        public void OnProgress(long nCurrentSector, long nTotalPos)
        {
            // nTotalPos of 0 gives a double infinity or NaN, and the int cast of that result is
            // not meaningful.
            CurrentFileProgressPos = (int)((nCurrentSector * 100.0) / nTotalPos);
        }

        /// <summary>
        /// Gives the same answer as GetIsCanceled: 1 while cancelling, otherwise 0.
        /// </summary>
        public void OnCheckCancel(out int pbIsCanceled)
        {
            pbIsCanceled = Convert.ToInt32(_isCanceling);
        }

        public Dictionary<string, string> OperationDescriptionDictionary
        {
            get { return _operationDescriptionDictionary; }
            set
            {
                if (_operationDescriptionDictionary == value)
                {
                    return;
                }

                _operationDescriptionDictionary = value;
                OnPropertyChanged("OperationDescriptionDictionary");
            }
        }

        #endregion IMediaProcessLogHandler Members

        #region IDSAsyncResultHandler Members

        /// <summary>
        /// Unlike OnFinish, this posts asynchronously to the application dispatcher and does not
        /// wait for FinishOp to complete.
        /// </summary>
        public void OnActionFinished(int result)
        {
            // The call returns before FinishOp runs, so IsOperationFinished can still be false
            // right after it; WaitForFinished polls for the flag.
            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(delegate
            {
                FinishOp(result);
            }));
        }

        /// <summary>
        /// The cancel flag is reported before the progress update, so a cancel request reaches the
        /// caller even while the UI thread is busy.
        /// </summary>
        public void OnActionProcess(int percents, out int isCanceling)
        {
            if (_isCanceling)
            {
                isCanceling = 1;
            }
            else
            {
                isCanceling = 0;
            }

            // percents is widened to double for SetProgress, and Invoke blocks until the UI update
            // is done.
            CurrDispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                SetProgress(percents);
            }));
        }

        #endregion IDSAsyncResultHandler Members

        #region Progress page

        /// <summary>
        /// Sets the page title and small icon for the WizardType. CreateDataImage and
        /// CreateAudioImage share one title and icon. EditDataImage, EditAudioImage, FilesBackup,
        /// EditFileBackup, ScanThisPC and GrabFormatUSB have no case, so they keep whatever was set
        /// before.
        /// </summary>
        public void SetProgressPageNameIco()
        {
            switch (WizardType)
            {
                case ProjectType.BurnImage:
                    WizardPageName = DTLocalization.GetString(8642);
                    IcoSmallProgress = Application.Current.TryFindResource("IcoSmallBurnImage") as ImageSource;
                    break;

                case ProjectType.GrabImage:
                    WizardPageName = DTLocalization.GetString(8640);
                    IcoSmallProgress = Application.Current.TryFindResource("IcoSmallMakeImage") as ImageSource;
                    break;

                case ProjectType.CopyDisc:
                    WizardPageName = DTLocalization.GetString(8643);
                    IcoSmallProgress = Application.Current.TryFindResource("IcoSmallCopyDisc") as ImageSource;
                    break;

                case ProjectType.EraseDisc:
                    WizardPageName = DTLocalization.GetString(8644);
                    IcoSmallProgress = Application.Current.TryFindResource("IcoSmallEraseDisc") as ImageSource;
                    break;

                case ProjectType.CreateVHD:
                    WizardPageName = DTLocalization.GetString(8445);
                    IcoSmallProgress = Application.Current.TryFindResource("IcoSmallCreateVHD") as ImageSource;
                    break;

                case ProjectType.CreateTrueCryptImage:
                    WizardPageName = DTLocalization.GetString(8862);
                    IcoSmallProgress = Application.Current.TryFindResource("IcoSmallCreateTrueCrypt") as ImageSource;
                    break;

                case ProjectType.ConvertImage:
                    WizardPageName = DTLocalization.GetString(8641);
                    IcoSmallProgress = Application.Current.TryFindResource("IcoSmallConvertImage") as ImageSource;
                    break;

                case ProjectType.BurnData:
                    WizardPageName = DTLocalization.GetString(8466);
                    IcoSmallProgress = Application.Current.TryFindResource("IcoSmallBurnData") as ImageSource;
                    break;

                case ProjectType.BurnAudio:
                    WizardPageName = DTLocalization.GetString(8469);
                    IcoSmallProgress = Application.Current.TryFindResource("IcoSmallBurnAudio") as ImageSource;
                    break;

                case ProjectType.CreateDataImage:
                case ProjectType.CreateAudioImage:
                    WizardPageName = DTLocalization.GetString(8472);
                    IcoSmallProgress = Application.Current.TryFindResource("IcoSmallEditImage") as ImageSource;
                    break;

                case ProjectType.CreateRAMDisc:
                    WizardPageName = DTLocalization.GetString(8740);
                    IcoSmallProgress = Application.Current.TryFindResource("IcoSmallCreateRam") as ImageSource;
                    break;

                case ProjectType.WriteImageUSB:
                    WizardPageName = DTLocalization.GetString(8477);
                    IcoSmallProgress = Application.Current.TryFindResource("IcoSmallWriteImageUSB") as ImageSource;
                    break;

                case ProjectType.WriteProtectedData:
                    WizardPageName = DTLocalization.GetString(8850);
                    IcoSmallProgress = Application.Current.TryFindResource("IcoSmallWriteProtectedData") as ImageSource;
                    break;

                // No icon is looked up for WritableROM, so IcoSmallProgress keeps its earlier
                // value.
                case ProjectType.WritableROM:
                    WizardPageName = DTLocalization.GetString(8876);
                    break;
            }
        }

        #endregion Progress page

        /// <summary>
        /// Polls once a second rather than waiting on an event, so completion is noticed up to one
        /// second late.
        /// </summary>
        public async Task WaitForFinished()
        {
            // Returns at once if the run has already finished.
            while (!IsOperationFinished)
            {
                // When awaited from the UI thread, the continuation resumes on the captured
                // context, so the flag is read there.
                await Task.Delay(AwaitStep);
            }
        }

        #region Fields

        /// <summary>
        /// Created in the constructor and not replaced here; LogCollection returns this same
        /// instance.
        /// </summary>
        public ObservableCollection<LogTextItem> LogTextItems;

        /// <summary>
        /// Besides choosing marquee progress, it suppresses the percentage suffix in ProgressText
        /// and, for USB writes, hides Back.
        /// </summary>
        private bool _isIndeterminate;
        private Visibility _visibilityLogListView;
        /// <summary>
        /// Set by the constructor's theme check; it decides whether a TaskbarItemInfo is created at
        /// all.
        /// </summary>
        private bool makeTaskBar = false;
        private LogTextItem _selectedLogItem;
        private int _currentBufferStatusPos;
        private int _currentProgressPos;
        private string _progressText;
        /// <summary>
        /// Written by CanClose and RefreshPage. It is read by GetIsCanceled, OnCheckCancel and
        /// OnActionProcess, and it changes the finish text, the log line and the failure judgement
        /// in FinishOp.
        /// </summary>
        private bool _isCanceling;
        private bool _isOperationFinished;
        private bool _isOperationInProgress;
        private bool _isFailed;
        /// <summary>
        /// Main window at construction. It owns the password dialog and receives the taskbar
        /// progress, the flashing and the title restore.
        /// </summary>
        private Window _hostWindow;
        private ImageSource _operationResultImageSource;
        private SolidColorBrush _operationResultForeground;
        private string _discTypeStr;
        private string _discSizeStr;
        private string _wizardPageName;
        private ImageSource _icoSmallProgress;
        /// <summary>
        /// Null until a type is assigned through WizardType; while null, the wizard's own type
        /// applies.
        /// </summary>
        private ProjectType? _wizardType;
        /// <summary>
        /// Both storyboards are stopped by FinishOp when present.
        /// </summary>
        public Storyboard discAnimated;
        public Storyboard ramAnimated;
        /// <summary>
        /// Ticks once a second to advance _secondsCounter.
        /// </summary>
        private readonly DispatcherTimer _timer;
        /// <summary>
        /// _secondsCounter counts timer ticks, _leftSecs holds the remaining-time estimate in
        /// seconds, and _ticksCounter is the Environment.TickCount baseline, where 0 means no
        /// baseline has been taken yet.
        /// </summary>
        private int _secondsCounter;
        private int _leftSecs;
        private int _ticksCounter;

        int _result;
        /// <summary>
        /// Current stage (counted from 1 in SetProgress) and stage count. FinishOp leaves both at
        /// 1, and RefreshPage does not reset them.
        /// </summary>
        int m_nStage = 0;
        int m_nMaxStages = 0;
        private int currentFileProgress;
        private Dictionary<string, string> _operationDescriptionDictionary;
        #endregion Fields
    }
}
