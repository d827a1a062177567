/*
 * Manages a wizard: an ordered list of page view and model pairs, built on first use by
 * CreatePages, and a current page whose setter hides the old page, shows the new one and makes the
 * navigation commands re-check CanExecute. The next and previous commands first ask the current
 * page model whether it may leave, then step the index. Moving past the last page wraps to the
 * first page and hides the host's wizard panel. An unforced back move from the first page also
 * hides the panel. The unlock state comes from a feature GUID checked against the application's
 * activation state, and CheckFeatureState sends locked wizards to a trial or a purchase.
 */
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.Utils.Clases;
using JalraLia.NET.Common.ViewModel.BindableBase;
using DotNetCommon.Interfaces;
using DotNetCommon.Utils;
using DotNetCommon.ViewModel.Wizards.Pages;
using DotNetCommon.ViewModel.Wizards.Pages.Base;
using DTLiteHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DotNetCommon.ViewModel.Wizards.Base
{
    /// <summary>
    /// Base for a wizard. It owns the ordered page list, next and previous navigation, the feature
    /// lock state and the help and statistics commands.
    /// </summary>
    public class DTWizardBase : NotifyPropertyChangedObject
    {
        /// <summary>
        /// Set once in the constructor from the wizard type, and read by ToString.
        /// </summary>
        Localizable _wizardNameLocalizable;
        ProjectType wizardType;
        /// <summary>
        /// Stays null until CreatePages runs, which Pages, FirstPage and LastPage trigger on first
        /// access.
        /// </summary>
        protected WizardPageViewAndVMCollection pages;
        WizardPageViewAndModel _currentPage;
        bool _isCurrentWizardActive;
        /// <summary>
        /// Reads the factory from BaseApp on every access instead of keeping a copy.
        /// </summary>
        protected IWizardViewFactory WizardViewFactory
        {
            get
            {
                return BaseApp.WizardViewFactory;
            }
        }
        /// <summary>
        /// Virtual, so each wizard can return its own translation id; the base class returns a
        /// fixed one.
        /// </summary>
        public virtual int PreProgressPageNextBtnTextTranslationId
        {
            get
            {
                return 5081;
            }
        }
        /// <summary>
        /// The wizard has no window of its own and uses the application's main window.
        /// </summary>
        public Window WizardWindow
        {
            get
            {
                return Application.Current.MainWindow;
            }
        }
        /// <summary>
        /// The host whose IsHideWizardPanel flag the navigation methods switch on and off.
        /// </summary>
        public readonly DTWizardHostBase WizardModel;
        /// <summary>
        /// FeatureGUID is virtual and RefreshAvailiability reads it here, so an override runs
        /// before the subclass constructor body and sees subclass fields that are not yet set.
        /// </summary>
        public DTWizardBase(DTWizardHostBase wizardModel, ProjectType wizardType)
        {
            WizardModel = wizardModel;
            _isCurrentWizardActive = false;
            WizardType = wizardType;
            // The name is looked up by wizard type, so WizardType must be assigned first.
            WizardNameLocalizable = new Localizable(EngineHelper.GetWizardPageNameStrigConstByWizardType(WizardType));
            RefreshAvailiability();
            // Re-checks the unlock state whenever license state is saved, so a purchase or trial
            // unlocks the open wizard.
            EventAggregator.OnLicenseStateSavedAndReady += RefreshAvailiability;
        }

        public WizardPageViewAndModel CurrentPage
        {
            get
            {
                // The first read selects the first page, which also runs that page's show logic.
                if (_currentPage == null)
                {
                    CurrentPage = Pages.FirstOrDefault();
                }
                return _currentPage;
            }
            set
            {
                // Setting the same page again does not re-run the hide or show logic or raise
                // notifications.
                if (value == _currentPage)
                    return;
                // Kept so that OnShowPage overrides can see which page was left; it is null on the
                // first show.
                WizardPageViewAndModel oldPageViewAndModelPair = _currentPage;
                if (_currentPage != null)
                {
                    // The old page is hidden before the new one is shown, so only one page is
                    // current at a time.
                    _currentPage.Model.OnHidePage();
                    _currentPage.Model.IsCurrentPage = false;
                }
                _currentPage = value;
                if (_currentPage != null)
                {
                    _currentPage.Model.IsCurrentPage = true;
                    OnShowPage(_currentPage, oldPageViewAndModelPair);
                }

                // The commands may not have been created yet, so only existing ones are told to
                // re-query CanExecute.
                if (_moveNextCommand != null)
                    _moveNextCommand.OnCanExecuteChanged();
                if (_movePreviousCommand != null)
                    _movePreviousCommand.OnCanExecuteChanged();
                OnPropertyChanged("CurrentPage");
                // The previous button's visibility depends on the new page, so it is raised
                // together with CurrentPage.
                OnPropertyChanged("MovePreviousVisibility");
            }
        }

        /// <summary>
        /// Reading CurrentPage can select the first page as a side effect. The result is -1 when
        /// the list is empty, for example when CreatePages adds nothing, and also when the current
        /// page is not in Pages.
        /// </summary>
        protected int CurrentPageIndex
        {
            get
            {
                if (CurrentPage == null)
                    return -1;
                return Pages.IndexOf(CurrentPage);
            }
        }



        /// <summary>
        /// Returns the localized wizard name, so a binding that shows this object as text shows
        /// that name.
        /// </summary>
        public override string ToString()
        {
            return _wizardNameLocalizable.Value;
        }

        #region Propertys

        public ProjectType WizardType
        {
            get
            {
                return wizardType;
            }
            set
            {
                if (wizardType == value)
                    return;
                wizardType = value;
                OnPropertyChanged("WizardType");
            }
        }

        public Localizable WizardNameLocalizable
        {
            get
            {
                return _wizardNameLocalizable;
            }
            set
            {
                if (_wizardNameLocalizable == value)
                    return;
                _wizardNameLocalizable = value;
                OnPropertyChanged("WizardNameLocalizable");
            }
        }
        #endregion

        /// <summary>
        /// OnExitWizard runs only when the value changes from true to false, and it runs before the
        /// change notification. Setting false when the value is already false does not call it.
        /// </summary>
        public bool IsCurrentWizardActive
        {
            get
            {
                return _isCurrentWizardActive;
            }
            set
            {
                if (value == _isCurrentWizardActive)
                    return;
                _isCurrentWizardActive = value;
                if (!value)
                    OnExitWizard();
                OnPropertyChanged("IsCurrentWizardActive");
            }

        }

        /// <summary>
        /// Overridable hooks; the base versions do nothing.
        /// </summary>
        public virtual void OnOpenWizard()
        {
        }
        protected virtual void OnExitWizard()
        {
        }
        public virtual void OnFinish()
        {
        }

        /// <summary>
        /// The base version creates an empty collection; overrides put the wizard's pages into the
        /// pages field.
        /// </summary>
        protected virtual void CreatePages()
        {
            pages = new WizardPageViewAndVMCollection();
        }


        /// <summary>
        /// Called by FirstPage and LastPage before they read the list, so a subclass can add or
        /// remove pages first.
        /// </summary>
        public virtual void RefreshPages()
        {
        }

        public List<WizardPageViewAndModel> Pages
        {
            get
            {
                if (pages == null)
                {
                    CreatePages();
                }
                return pages;
            }
        }

        /// <summary>
        /// Unlike Pages, every read also calls RefreshPages. The result is null when the list is
        /// empty.
        /// </summary>
        public WizardPageViewAndModel FirstPage
        {
            get
            {
                if (pages == null)
                {
                    CreatePages();
                }
                RefreshPages();
                return Pages.FirstOrDefault();
            }
        }

        public WizardPageViewAndModel LastPage
        {
            get
            {
                if (pages == null)
                {
                    CreatePages();
                }
                RefreshPages();
                return Pages.LastOrDefault();
            }
        }

        public WizardPageViewAndModel ProgressPage
        {
            get
            {
                // Matches the exact type ProgressPageVM, so subclasses of it are not found.
                return Pages.Find((page) => page.Model.GetType() == typeof(ProgressPageVM));
            }
        }

        /// <summary>
        /// Needs a page whose model is exactly ProgressPageVM; without one, ProgressPage is null.
        /// </summary>
        public ProgressPageVM ProgressPageVM
        {
            get
            {
                return ProgressPage.Model as ProgressPageVM;
            }
        }




        /// <summary>
        /// Every page is reset to its defaults, except the progress page that is currently showing.
        /// </summary>
        public virtual void ClearProject()
        {
            foreach (WizardPageViewAndModel page in Pages)
            {
                // The progress page that is currently showing is not reset in place; it is only
                // marked so the reset happens later.
                if (page.Model.IsCurrentPage && page.Model is ProgressPageVM)
                {
                    page.Model.SetDefaultValuesPending = true;
                }
                else
                    page.Model.SetDefaultValues();
            }
        }

        public virtual void ResetWizard()
        {
            ClearProject();
            // Matches with "is", so a page model that derives from ProgressPageVM is found here,
            // unlike in ProgressPage. The refresh runs after the clear, so it shows the reset
            // values.
            WizardPageViewAndModel ProgressPage = Pages.FirstOrDefault(page => page.Model is ProgressPageVM);
            if (ProgressPage != null)
                ((ProgressPageVM)ProgressPage.Model).RefreshPage();
        }



        /// <summary>
        /// Finds the pair by model reference and ignores a model that is not in Pages. It calls the
        /// virtual overload without an old page and does not change CurrentPage.
        /// </summary>
        protected void OnShowPage(DTWizardPageBaseVM page)
        {
            var vvm = Pages.FirstOrDefault((item) => item.Model == page);
            if (vvm == null)
                return;
            OnShowPage(vvm);
        }

        /// <summary>
        /// The base version only runs the page's own show hook; overrides also receive the page
        /// that was left.
        /// </summary>
        public virtual void OnShowPage(WizardPageViewAndModel newPageViewAndModelPair, WizardPageViewAndModel oldPageViewAndModelPair = null)
        {
            newPageViewAndModelPair.Model.OnShowPage();
        }


        #region MovePrevious
        RelayCommand _movePreviousCommand;
        public ICommand MovePreviousCommand
        {
            get
            {
                return _movePreviousCommand ??
                    (_movePreviousCommand = new RelayCommand(() => MoveToPreviousPage(), () => CanMoveToPreviousPage));
            }
        }

        /// <summary>
        /// Hidden rather than Collapsed keeps the button's layout space, so the other buttons do
        /// not shift.
        /// </summary>
        public Visibility MovePreviousVisibility
        {
            get
            {
                return CanMoveToPreviousPage ? Visibility.Visible : Visibility.Hidden;
            }
        }

        /// <summary>
        /// The index test comes first so that the page model is not read when there is no page.
        /// This can be true on the first page; MoveToPreviousPage checks separately for index
        /// greater than 0.
        /// </summary>
        protected bool CanMoveToPreviousPage
        {
            get
            {
                return CurrentPageIndex >= 0 && CurrentPage.Model.CanMoveToPreviousPage();
            }
        }
        /// <summary>
        /// Returns true only when the page changed. Example with pages A, B and C while on B: the
        /// page allows the move, A becomes current and the result is true. If B refuses, nothing
        /// changes and the result is false.
        /// </summary>
        public virtual bool MoveToPreviousPage(bool forced = false)
        {
            bool res = false;
            // Forced moves skip the checks but still need a previous page; at index 0 they would
            // fail on index -1.
            if (forced || (CanMoveToPreviousPage && CurrentPageIndex > 0 && CurrentPage.Model.MovePrevPageCommandExecute()))
            {
                // The CurrentPage setter hides the old page.
                CurrentPage = Pages[CurrentPageIndex - 1];
                res = true;
            }
            else if(CurrentPageIndex==0)
            {
                // This hides the page without calling the setter, so the page stays current with
                // IsCurrentPage true.
                CurrentPage.Model.OnHidePage();
                WizardModel.IsHideWizardPanel = true;
            }
            OnPropertyChanged("MovePreviousVisibility");
            return res;
        }

        /// <summary>
        /// Does what the end of the CurrentPage setter does, for callers whose page state changed
        /// while the current page stayed the same.
        /// </summary>
        public void RefreshCommands()
        {
            if (_moveNextCommand != null)
                _moveNextCommand.OnCanExecuteChanged();
            if (_movePreviousCommand != null)
                _movePreviousCommand.OnCanExecuteChanged();
        }

        #endregion

        #region MoveNext

        RelayCommand _moveNextCommand;
        public ICommand MoveNextCommand
        {
            get
            {
                return _moveNextCommand ??
                    (_moveNextCommand = new RelayCommand(() => MoveToNextPage(), () => CanMoveToNextPage));
            }
        }

        /// <summary>
        /// False when there is no current page, which disables the Next command.
        /// </summary>
        public bool CanMoveToNextPage
        {
            get
            {
                return CurrentPage != null && CurrentPage.Model.CanMoveToNextPage();
            }
        }

        public bool CheckFeatureState()
        {          
            // A locked wizard starts a trial when one is allowed, otherwise the purchase flow;
            // either way the caller must not continue. GrabImage is never blocked.
            if (!IsWizardUnlocked && WizardType != ProjectType.GrabImage)
            {
                if (BaseApp.FeatureCanBeTrial(FeatureGUID))
                {
                    BaseApp.TryFeature(FeatureGUID);
                    // The event label is the enum name of the wizard type.
                    string label = WizardType.ToString();
                    SenderGoogleAnalytics sender = new SenderGoogleAnalytics();
                    sender.SendMessageEvent("Wizards", label, "Try");
                }
                else
                {
                    BaseApp.BuyFeature(FeatureGUID);
                    string label = WizardType.ToString();
                    SenderGoogleAnalytics sender = new SenderGoogleAnalytics();
                    sender.SendMessageEvent("Wizards", label, "Unlock");
                }
                return false;
            }
            return true;
        }
        /// <summary>
        /// Example with three pages: from index 0, page 1 becomes current and the panel is shown.
        /// From index 2, page 0 becomes current, the panel is hidden and the finished pages are
        /// reset. If the page refuses, its NextIsEnabled is raised again so the button reflects the
        /// error state the check set.
        /// </summary>
        public virtual void MoveToNextPage(bool forced = false)
        {
            if (forced || (CanMoveToNextPage && CurrentPage.Model.MoveNextPageCommandExecute()))
            {
                // After the last page the wizard returns to the first page, hides the panel and
                // resets pages whose operation has finished.
                if (CurrentPageIndex < Pages.Count - 1)
                {
                    CurrentPage = Pages[CurrentPageIndex + 1];
                    // Reads the index after the setter has run, so this is the new page's
                    // position.
                    if(CurrentPageIndex>0)
                        WizardModel.IsHideWizardPanel = false;
                }
                else
                {
                    CurrentPage = Pages[0];
                    WizardModel.IsHideWizardPanel = true;
                    // Runs over every page, the new current page included, after the switch to
                    // page 0.
                    Pages.ForEach(p => p.Model.ResetToDefaultIfCurrentOperationFinished());
                }
            }
            else
                CurrentPage.Model.OnPropertyChanged("NextIsEnabled");
            OnPropertyChanged("MovePreviousVisibility");
        }

        #endregion

        /// <summary>
        /// Reading CurrentPage may select the first page before the refresh.
        /// </summary>
        public void RefreshCurrentPage()
        {
            CurrentPage.Model.Refresh();
        }

        public bool CanClose()
        {
            // Only wizards with pages and a progress page are asked; the three listed types always
            // close. Other types rely on ProgressPageVM being present.
            if (pages != null && pages.Count > 0 && WizardType != ProjectType.AdvancedMount && WizardType != ProjectType.AddDrive && WizardType != ProjectType.CatchSettings)
            {
                // Matches the exact ProgressPageVM type, like ProgressPage.
                var progressPage = Pages.Find((page) => page.Model.GetType() == typeof(ProgressPageVM));
                return progressPage.Model.CanClose(true);
            }
            return true;
        }




        bool _isWizardUnlocked;
        /// <summary>
        /// Set by RefreshAvailiability; a public setter also lets callers override it.
        /// </summary>
        public bool IsWizardUnlocked
        {
            get
            {
                return _isWizardUnlocked;
            }
            set
            {
                if (_isWizardUnlocked == value)
                    return;
                _isWizardUnlocked = value;
                OnPropertyChanged("IsWizardUnlocked");
            }
        }
        /// <summary>
        /// The base version equals IsWizardUnlocked; RefreshAvailiability raises its change
        /// separately, because the setter only raises IsWizardUnlocked.
        /// </summary>
        public virtual bool FullyUnlocked
        {
            get
            {
                return IsWizardUnlocked;
            }
        }

        #region WizardHelp

        /// <summary>
        /// Created without a CanExecute, so the command is always enabled.
        /// </summary>
        RelayCommand _wizardHelp;
        public ICommand WizardHelpCommand
            {
                get
                {
                    return _wizardHelp ?? (_wizardHelp = new RelayCommand(WizardHelp));
                }
            }

        protected virtual void WizardHelp()
            {
                // Appends the wizard type's enum name to a fixed help address, then sends a Help
                // event labelled with the same name.
                DSUtils.GoUrl("http://help.example/advanced\\" + WizardType);
                string label = WizardType.ToString();
                SenderGoogleAnalytics sender = new SenderGoogleAnalytics();
                sender.SendMessageEvent("Wizards", label, "Help");
            }
        #endregion

        #region WizardPaidLearnMore

        RelayCommand _wizardPaidLearnMore;
        public ICommand WizardPaidLearnMoreCommand
            {
                get
                {
                    return _wizardPaidLearnMore ?? (_wizardPaidLearnMore = new RelayCommand(WizardPaidLearnMore, WizardPaidLearnMoreCanExecute));
                }
            }

        void WizardPaidLearnMore()
        {
            // Looks the GUID up by wizard type, not through the virtual FeatureGUID property.
            BaseApp.LearnMore(BaseApp.GetFeatureGUID(WizardType));
            string label = WizardType.ToString();
            SenderGoogleAnalytics sender = new SenderGoogleAnalytics();
            sender.SendMessageEvent("Wizards", label, "Learn");
        }

        bool WizardPaidLearnMoreCanExecute()
        {
            return true;
        }

        /// <summary>
        /// False in the base version; RefreshAvailiability raises it, so an override can depend on
        /// the unlock state.
        /// </summary>
        public virtual bool IsVisibleLearnMoreBtn
        {
            get
            {
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Null in the base version, which makes CheckWizardAvailiability treat the wizard as
        /// unlocked.
        /// </summary>
        public virtual string FeatureGUID
        {
            get
            {
                return null;
            }
        }

        protected bool CheckWizardAvailiability()
        {
            // A wizard without a feature GUID is always unlocked.
            return FeatureGUID == null || BaseApp.IsFeatureActivated(FeatureGUID);
        }

        /// <summary>
        /// Runs from the constructor and from every license-saved event, and raises the
        /// unlock-dependent properties that the IsWizardUnlocked setter does not raise.
        /// </summary>
        protected void RefreshAvailiability()
        {
            IsWizardUnlocked = CheckWizardAvailiability();
            OnPropertyChanged("FullyUnlocked");
            OnPropertyChanged("IsVisibleLearnMoreBtn");
        }

        public void SendStatByFirstPage()
        {
        }
    }
}
