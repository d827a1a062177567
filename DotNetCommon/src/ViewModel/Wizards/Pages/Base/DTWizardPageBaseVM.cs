using System.Windows;
using System.Windows.Threading;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils.Clases;
using DotNetCommon.ViewModel.Wizards.Base;

namespace DotNetCommon.ViewModel.Wizards.Pages.Base
{
    /// <summary>
    /// Base of every wizard page model: the checks that decide whether Next is allowed, with the
    /// error text they leave, the texts and visibility of the navigation buttons, and the return
    /// of the page to its defaults. A linked model (options without a page of their own) is
    /// checked, moved on, reopened and reset together with its page.
    /// </summary>
    public class DTWizardPageBaseVM : NotifyPropertyChangedObject
    {
        public const long CD_700_MB_IN_BYTES = 700L * 1024 * 1024;
        public const long DVD_4448_MB_IN_BYTES = 4448L * 1024 * 1024;
        public const long LIMIT_100_MB_IN_BYTES = 100L * 1024 * 1024;
        public const long LIMIT_1_GB_IN_BYTES = 1024L * 1024 * 1024;

        // Button texts of a page that sets none of its own.
        private const int NextButtonTextId = 5081;
        private const int PreviousButtonTextId = 5003;
        protected const int MainWindowButtonTextId = 8460;

        private readonly DTWizardBase _wizard;
        private readonly Localizable _errorText = new Localizable(0);
        private readonly Localizable _errorDescription = new Localizable(0);
        private readonly Localizable _pageName = new Localizable(0);
        protected Localizable _nextButtonText = new Localizable(0);
        protected Localizable _previousButtonText = new Localizable(0);
        protected Localizable _mainWindowButtonText = new Localizable(0);
        private MessageBoxImage _errorMessageImage;
        private bool _isCurrentPage;
        private bool _firstStepEnabled;
        private bool _closeEnabled;
        private int _forcedNextButtonTranslationId = -1;
        private DTWizardPageBaseVM _linkedViewModelVM;

        public DTWizardPageBaseVM(DTWizardBase wizard)
        {
            _wizard = wizard;
            // Pages are made on the UI thread; engine callbacks come back to it through this.
            CurrDispatcher = Dispatcher.CurrentDispatcher;
            // Every page starts from its defaults. An override runs before the rest of its own
            // constructor, so it may only use what field initializers have set.
            SetDefaultValues();
        }

        #region Properties

        public DTWizardBase Wizard
        {
            get { return _wizard; }
        }

        public Dispatcher CurrDispatcher { get; private set; }

        public Localizable ErrorText
        {
            get { return _errorText; }
        }

        public Localizable ErrorDescription
        {
            get { return _errorDescription; }
        }

        public MessageBoxImage ErrorMessageImage
        {
            get { return _errorMessageImage; }
            set { SetProperty(ref _errorMessageImage, value, "ErrorMessageImage"); }
        }

        public Localizable PageName
        {
            get { return _pageName; }
        }

        public Localizable NextButtonText
        {
            get { return _nextButtonText; }
        }

        public Localizable PreviousButtonText
        {
            get { return _previousButtonText; }
        }

        public Localizable MainWindowButtonText
        {
            get { return _mainWindowButtonText; }
        }

        /// <summary>
        /// A text id the Next button must show instead of the page's own; -1 for none.
        /// </summary>
        public int ForcedNextButtonTranslationId
        {
            get { return _forcedNextButtonTranslationId; }
            set
            {
                if (SetProperty(ref _forcedNextButtonTranslationId, value, "ForcedNextButtonTranslationId"))
                    SetNextButtonText();
            }
        }

        public bool IsCurrentPage
        {
            get { return _isCurrentPage; }
            set { SetProperty(ref _isCurrentPage, value, "IsCurrentPage"); }
        }

        public bool FirstStepEnabled
        {
            get { return _firstStepEnabled; }
            set { SetProperty(ref _firstStepEnabled, value, "FirstStepEnabled"); }
        }

        public bool CloseEnabled
        {
            get { return _closeEnabled; }
            set { SetProperty(ref _closeEnabled, value, "CloseEnabled"); }
        }

        /// <summary>
        /// Options that belong to this page without a page of their own.
        /// </summary>
        public DTWizardPageBaseVM LinkedViewModelVM
        {
            get { return _linkedViewModelVM; }
            set { SetProperty(ref _linkedViewModelVM, value, "LinkedViewModelVM"); }
        }

        /// <summary>
        /// Set while the page is showing; the reset to defaults then runs when it is hidden.
        /// </summary>
        public bool SetDefaultValuesPending { get; set; }

        /// <summary>
        /// Set when the wizard was closed; the reset to defaults runs when the page is shown again.
        /// </summary>
        public bool ShouldResetToDefaults { get; set; }

        /// <summary>
        /// Set once the page's job was started; the page returns to its defaults when the wizard
        /// is left after it.
        /// </summary>
        public bool CurrentPlannedOperationFinished { get; set; }

        /// <summary>
        /// A locked wizard shows its pages without running them.
        /// </summary>
        public bool IsShouldBeShown
        {
            get { return Wizard.IsWizardUnlocked || Wizard.FullyUnlocked; }
        }

        public bool NextIsEnabled
        {
            get { return CanMoveToNextPage(); }
        }

        public virtual Visibility NextButtonVisibility
        {
            get { return Visibility.Visible; }
        }

        public virtual Visibility PreviousButtonVisibility
        {
            get { return Visibility.Visible; }
        }

        public virtual Visibility MainWindowButtonVisibility
        {
            get { return Visibility.Visible; }
        }

        public virtual Visibility ReopenWizardButtonVisibility
        {
            get { return Visibility.Collapsed; }
        }

        public virtual bool NextButtonUacRequired
        {
            get { return false; }
        }

        #endregion

        #region Navigation

        /// <summary>
        /// The page's own checks run in the overrides. Here the linked model is checked, and its
        /// error is shown on this page; with resetErrorState a passing page shows no error.
        /// </summary>
        public virtual bool CanMoveToNextPage(bool resetErrorState = true, bool notifyLinkedModel = true)
        {
            if (notifyLinkedModel && LinkedViewModelVM != null && !LinkedViewModelVM.CanMoveToNextPage(resetErrorState, false))
            {
                ErrorText.TranslationId = LinkedViewModelVM.ErrorText.TranslationId;
                ErrorText.FormatString = LinkedViewModelVM.ErrorText.FormatString;
                ErrorDescription.TranslationId = LinkedViewModelVM.ErrorDescription.TranslationId;
                ErrorMessageImage = LinkedViewModelVM.ErrorMessageImage;
                return false;
            }
            if (resetErrorState)
                ClearError();
            return true;
        }

        public virtual bool CanMoveToPreviousPage()
        {
            return true;
        }

        public virtual bool MoveNextPageCommandExecute()
        {
            return LinkedViewModelVM == null || LinkedViewModelVM.MoveNextPageCommandExecute();
        }

        public virtual bool MovePrevPageCommandExecute()
        {
            return true;
        }

        public virtual bool CanClose(bool silent)
        {
            return true;
        }

        #endregion

        #region Page state

        public virtual void OnShowPage()
        {
            if (ShouldResetToDefaults)
                SetDefaultValues();
            SetNextButtonText();
            SetPreviousButtonText();
            SetMainWindowButtonText();
            OnPropertyChanged("NextIsEnabled");
            OnPropertyChanged("NextButtonVisibility");
            OnPropertyChanged("PreviousButtonVisibility");
            OnPropertyChanged("MainWindowButtonVisibility");
            OnPropertyChanged("ReopenWizardButtonVisibility");
        }

        public virtual void OnHidePage()
        {
            if (SetDefaultValuesPending)
                SetDefaultValues();
        }

        public virtual void OnReopen()
        {
            if (LinkedViewModelVM != null)
                LinkedViewModelVM.OnReopen();
        }

        public virtual void SetDefaultValues()
        {
            SetDefaultValuesPending = false;
            ShouldResetToDefaults = false;
            CurrentPlannedOperationFinished = false;
            ClearError();
            if (LinkedViewModelVM != null)
                LinkedViewModelVM.SetDefaultValues();
            OnPropertyChanged("NextIsEnabled");
        }

        public void ResetToDefaultIfCurrentOperationFinished()
        {
            if (CurrentPlannedOperationFinished)
                SetDefaultValues();
        }

        public virtual void Refresh()
        {
            OnPropertyChanged("NextIsEnabled");
        }

        /// <summary>
        /// The page before the progress page starts the wizard's job, so its Next button says so.
        /// </summary>
        public virtual void SetNextButtonText()
        {
            int index = Wizard.Pages.FindIndex(page => page.Model == this);
            if (ForcedNextButtonTranslationId != -1)
                _nextButtonText.TranslationId = ForcedNextButtonTranslationId;
            else if (index >= 0 && index == Wizard.Pages.Count - 2)
                _nextButtonText.TranslationId = Wizard.PreProgressPageNextBtnTextTranslationId;
            else
                _nextButtonText.TranslationId = NextButtonTextId;
        }

        protected virtual void SetPreviousButtonText()
        {
            _previousButtonText.TranslationId = PreviousButtonTextId;
        }

        protected virtual void SetMainWindowButtonText()
        {
            _mainWindowButtonText.TranslationId = MainWindowButtonTextId;
        }

        private void ClearError()
        {
            ErrorText.TranslationId = 0;
            ErrorText.FormatString = null;
            ErrorDescription.TranslationId = 0;
            ErrorMessageImage = MessageBoxImage.None;
        }

        #endregion
    }
}
