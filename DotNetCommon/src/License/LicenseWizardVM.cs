using System.Collections.Generic;
using System.Windows.Controls;
using JalraLia.NET.Common.Utils.Clases;
using EngineLib;

namespace DotNetCommon.License
{
    /// <summary>
    /// Drives the licence wizard: turns each action a page asks for into the next page, keeps the
    /// pages shown before for Back, and tells the window when to close.
    /// </summary>
    class LicenseWizardVM : NotifyPropertyChangedObject
    {
        public delegate void CloseDelegate();

        public event CloseDelegate OnClose;

        private readonly LicenseInfo _licenseInfo;
        private THTMLOffer _offer;
        private UserControl _currentPage;
        private readonly Stack<UserControl> _previousPages = new Stack<UserControl>();

        public LicenseWizardVM(ref TCheckingResultInfo checkingResultInfo)
        {
            _licenseInfo = new LicenseInfo();
            _licenseInfo.GetLicenseInfo(checkingResultInfo);
        }

        public LicenseWizardVM(ref THTMLOffer offer)
        {
            _offer = offer;
        }

        /// <summary>
        /// The view of the page shown; its DataContext is the page's view model.
        /// </summary>
        public UserControl CurrentPage
        {
            get { return _currentPage; }
            private set
            {
                if (value == _currentPage) return;
                _currentPage = value;
                OnPropertyChanged("CurrentPage");
            }
        }

        /// <summary>
        /// An offer shown on its own: the offer page alone, built from the offer given.
        /// </summary>
        public bool OfferOnly
        {
            set
            {
                if (value)
                    ShowPage(new LicenseOfferPage(), new OfferPageVM(ref _offer));
            }
        }

        /// <summary>
        /// True while the engine does not let the program run: the window's owner then closes.
        /// The last result the pages got from the engine decides, so an activation made in the
        /// wizard lifts it.
        /// </summary>
        public bool IsTerminate()
        {
            return _licenseInfo != null && _licenseInfo.IsSuccessResult == 0;
        }

        /// <summary>
        /// Routes a failed check to its page; false when no page was asked for.
        /// </summary>
        public bool ProcessLicenseError()
        {
            LicensePage router = new LicensePage(_licenseInfo);
            router.showWizardPageAction += ShowWizardPageAction;
            return router.CheckLicenseError();
        }

        public void ShowWelcomePage()
        {
            ShowPage(new LicenseWelcomePage(), new LicensePage(_licenseInfo));
        }

        public void ShowWizardPageAction(LicenseWizardActions action)
        {
            switch (action)
            {
                case LicenseWizardActions.Info:
                    ShowPage(new LicenseInfoPage(), new LicenseInfoPageVM(_licenseInfo));
                    break;
                case LicenseWizardActions.LicensePaidUnchecked:
                    ShowPage(new LicensePaidUncheckedPage(), new LicensePaidUncheckedPageVM(_licenseInfo));
                    break;
                case LicenseWizardActions.LicenseTrialUnchecked:
                    ShowPage(new LicenseTrialUncheckedPage(), new LicenseTrialUncheckedPageVM(_licenseInfo));
                    break;
                case LicenseWizardActions.LicenseErrorWithOffer:
                    ShowPage(new LicenseOfferPage(), new OfferPageVM(_licenseInfo));
                    break;
                case LicenseWizardActions.LicenseTrialWarning:
                    ShowPage(new LicenseTrialWarningPage(), new LicensePage(_licenseInfo));
                    break;
                case LicenseWizardActions.LicenseTrialExpired:
                    ShowPage(new LicenseTrialExpiredPage(), new LicenseTrialExpiredPageVM(_licenseInfo));
                    break;
                case LicenseWizardActions.LicenseTryExpired:
                    ShowPage(new LicenseTryTrialExpiredPage(), new LicensePage(_licenseInfo));
                    break;
                case LicenseWizardActions.WelcomeNotActivatedPage:
                    ShowPage(new LicenseWelcomeNotActivatedPage(), new LicenseWelcomeNotActivatedPageVM(_licenseInfo));
                    break;
                case LicenseWizardActions.WelcomeTrialPage:
                    ShowPage(new LicenseWelcomeTrialPage(), new LicenseWelcomeTrialPageVM(_licenseInfo));
                    break;
                case LicenseWizardActions.EnterSerial:
                case LicenseWizardActions.EnterEMail:
                    ShowPage(new LicenseEnterEMailPage(), new LicenseEnterEMailPageVM(_licenseInfo));
                    break;
                case LicenseWizardActions.Finish:
                    ShowPage(new LicenseFinishPage(), new LicenseFinishPageVM(_licenseInfo));
                    break;
                case LicenseWizardActions.RegisterSubscriptionEMail:
                    ShowPage(new LicenseRegisterSubscriptionEMailPage(), new LicenseRegisterSubscriptionEMailPageVM(_licenseInfo));
                    break;
                case LicenseWizardActions.ConfirmSubscriptionUser:
                    // The e-mail just registered, for when the engine does not know it yet.
                    LicenseRegisterSubscriptionEMailPageVM registerPage = CurrentPage?.DataContext as LicenseRegisterSubscriptionEMailPageVM;
                    LicenseConfirmSubscriptionUserPageVM confirmPage = new LicenseConfirmSubscriptionUserPageVM(_licenseInfo);
                    confirmPage.Email = registerPage?.EMail?.Trim();
                    ShowPage(new LicenseConfirmSubscriptionUserPage(), confirmPage);
                    break;
                case LicenseWizardActions.Back:
                    if (_previousPages.Count > 0)
                    {
                        CurrentPage = _previousPages.Pop();
                        ((LicensePage)CurrentPage.DataContext).OnShowPage();
                    }
                    break;
                case LicenseWizardActions.Close:
                    OnClose?.Invoke();
                    break;
            }
        }

        private void ShowPage(UserControl view, LicensePage page)
        {
            page.showWizardPageAction += ShowWizardPageAction;
            page.OnShowPage();
            view.DataContext = page;
            if (CurrentPage != null)
                _previousPages.Push(CurrentPage);
            CurrentPage = view;
        }
    }
}
