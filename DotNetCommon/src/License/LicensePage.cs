/*
 * Base view model for the license wizard pages. It holds the shared LicenseInfo, derives a header
 * and a paid flag from the license type, and exposes lazily created commands for activate, buy,
 * close, back and check activation. Pages never switch themselves: they raise showWizardPageAction
 * with a LicenseWizardActions value, and the subscriber performs the navigation. CheckLicenseError
 * maps a failed check result to the next page in a fixed priority order, or shows an error dialog.
 * Derived pages call it after failed engine calls.
 */
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Input;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.Utils.Clases;
using DotNetCommon.Utils;
using DotNetCommon.View.SecondaryWindows;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using EngineLib;
using PureWinDSResources;
using PureWinDSResources.Properties;

namespace DotNetCommon.License
{
    class LicensePage : NotifyPropertyChangedObject
    {
        /// <summary>
        /// Signature of the navigation callback; the argument names the page or step the wizard
        /// should move to.
        /// </summary>
        public delegate void ShowWizardPageAction( LicenseWizardActions action);

        #region viewModel
        /// <summary>
        /// Shared license state. GetLicenseInfo copies engine results into it, and pages read it
        /// after each call. It stays null if the constructor received null.
        /// </summary>
        protected LicenseInfo _licenseInfo;

        private string _header;

        private bool _isPaidLicense;

        private string _expiresDate;

        /// <summary>
        /// Every navigation path invokes this directly, so a subscriber must be attached before any
        /// command executes, or the call throws NullReferenceException.
        /// </summary>
        public event ShowWizardPageAction showWizardPageAction;

        private RelayCommand _activateCommand;

        public LicensePage( LicenseInfo licenseInfo)
        {
            // With null, every refresh is skipped, but the members that read _licenseInfo
            // directly, such as Serial and HardwareId, still need it.
            if (licenseInfo != null)
            {
                _licenseInfo = licenseInfo;
                // Virtual call: a derived override runs here, before the derived constructor body
                // and its field initializers' later assignments.
                RefreshLicenseInfo();
                // Replaces the flag the refresh just set; for a free license it ends false after
                // construction, while later refreshes set it to true.
                IsPaidLicense = _licenseInfo.LicenseType == LicenseType.ltPaid;
            }
        }


        protected virtual void RefreshLicenseInfo()
        {
            if (_licenseInfo != null)
            {
                // Any other license type leaves header and flag unchanged.
                switch (_licenseInfo.LicenseType)
                {
                    case LicenseType.ltPaid:
                        Header = DTLocalization.GetString( DTLocalizationStrings.stDaemonToolsLiteWelcomePaid);
                        
                        IsPaidLicense = true;
                        break;
                    case LicenseType.ltFree:
                        Header = DTLocalization.GetString( DTLocalizationStrings.strWelcomeFreeIndividual);
                        
                        IsPaidLicense = true;
                        break;

                    case LicenseType.ltTrial:
                        IsPaidLicense = false;
                        Header = DTLocalization.GetString( DTLocalizationStrings.strWelcomeTrialIndividualVersion);

                        break;
                }
            }
            
        }

        public string Header
        {
            get { return _header; }
            set
            {
                // Skips the notification when the value is unchanged, so bound views are not
                // refreshed needlessly; the other setters follow the same pattern.
                if (value == _header) return;
                _header = value;
                OnPropertyChanged("Header");
            }
        }

        public bool IsPaidLicense
        {
            get { return _isPaidLicense; }
            set
            {
                if (value == _isPaidLicense) return;
                _isPaidLicense = value;
                OnPropertyChanged("IsPaidLicense");
            }
        }

        public bool IsAdditionalLinkExist
        {
            // Decides visibility by the text, not the URL: a link with a URL but empty text stays
            // hidden.
            get { return !string.IsNullOrEmpty(_licenseInfo.AdditionalLinkText); }
        }

        public string AdditionalLinkUrl
        {
            get { return _licenseInfo.AdditionalLinkUrl; }
        }

        public string AdditionalLinkText
        {
            get { return _licenseInfo.AdditionalLinkText; }
        }



        public string ExpiresDate
        {
            get { return _expiresDate; }
            set
            {
                if (value == _expiresDate) return;
                _expiresDate = value;
                OnPropertyChanged("ExpiresDate");
            }
        }

        public string Serial
        {
            get { return _licenseInfo.Serial; }
        }


        public string HardwareId
        {
            get
            {
                return _licenseInfo.HardwareId;
            }
        }

        public bool IsShowChangeButton
        {
            get
            {
                return true;
            }
        }

        public bool IsSubscription
        {
            get
            {
                return false;
            }
        }

        private void OnActivateCommand()
        {
            // Asks the wizard for the serial entry page.
            showWizardPageAction(LicenseWizardActions.EnterSerial);
        }

        public ICommand ActivateCommand
        {
            get
            {
                return _activateCommand ?? (_activateCommand = new RelayCommand(
                                                   OnActivateCommand));
            }
        }

        private void OnBuyAndActivateCommand()
        {
            // Opens the purchase page first and then moves the wizard to serial entry.
            OnBuyCommand();

            OnActivateCommand();
        }

        /// <summary>
        /// Virtual so a page can point the buy button elsewhere; the trial welcome page overrides
        /// it.
        /// </summary>
        public virtual string GetBuyUrl()
        {
            return "https://www.store.example/cart/buy_check?abbr=dtLite&for_personal_use=true";
        }

        public string BuyUrl
        {
            get
            {
                // Computed on each read, so it follows whatever state an override consults.
                return GetBuyUrl();
            }
        }


        private RelayCommand _buyCommand;

        public ICommand BuyCommand
        {
            get
            {
                // BuyCommand also moves to serial entry after opening the page, while
                // BuyNowCommand below only opens it.
                return _buyCommand ?? (_buyCommand = new RelayCommand(
                                                   OnBuyAndActivateCommand));
            }
        }

        private RelayCommand _buyNowCommand;

        public ICommand BuyNowCommand
        {
            get
            {
                return _buyNowCommand ?? (_buyNowCommand = new RelayCommand(
                                                   OnBuyCommand));
            }
        }


        private void OnBuyCommand()
        {
            // Opens the link from BuyUrl, and through it the possibly overridden GetBuyUrl.
            DSUtils.GoUrl(BuyUrl);
        }

        private RelayCommand _closeCommand;

        public ICommand CloseCommand
        {
            get
            {
                return _closeCommand ?? (_closeCommand = new RelayCommand(
                                                   OnCloseCommand));
            }
        }

        private void OnCloseCommand()
        {
            showWizardPageAction(LicenseWizardActions.Close);
        }

        private RelayCommand _backCommand;

        public ICommand BackCommand
        {
            get
            {
                return _backCommand ?? (_backCommand = new RelayCommand(
                                                   OnBackCommand));
            }
        }

        private void OnBackCommand()
        {
            showWizardPageAction(LicenseWizardActions.Back);
        }


        private RelayCommand _checkActivationCommand;

        public ICommand CheckActivationCommand
        {
            get
            {
                return _checkActivationCommand ?? (_checkActivationCommand = new RelayCommand(
                                                   OnCheckActivationCommand));
            }
        }

        private void OnCheckActivationCommand()
        {
            TCheckingResultInfo checkingResult;
            EngineHelper.DaemonEngine.CheckActivation(0, 1, out checkingResult);
            // Copies the engine result into the shared state before IsCheckActivationClean and the
            // routing below read it.
            _licenseInfo.GetLicenseInfo(checkingResult);
            if (_licenseInfo.IsCheckActivationClean())
            {
                RefreshLicenseInfo();
                // An available update wins over an offer, and a clean check with neither closes
                // the wizard.
                if (checkingResult.NewVersionAvailable != 0)
                {
                    OnShowWizardPageAction(LicenseWizardActions.UpdateAvailable);
                }
                else
                {
                    if (!string.IsNullOrEmpty(_licenseInfo.OfferHtml))
                        OnShowWizardPageAction(LicenseWizardActions.LicenseErrorWithOffer);
                    else
                        OnShowWizardPageAction(LicenseWizardActions.Close);
                }
            }
            else
            {
                CheckLicenseError();
            }
        }


        #endregion

        #region GlobalLogic
        /// <summary>
        /// Public so derived pages can navigate; it forwards straight to the event.
        /// </summary>
        public void OnShowWizardPageAction(LicenseWizardActions wizardActions)
        {
            showWizardPageAction(wizardActions);
        }

        /// <summary>
        /// Returns true when it requested navigation, and false when it only showed a dialog or did
        /// nothing. Checks run top to bottom and the first match wins, so their order matters. An
        /// expired trial with PaidMajorVersion 10 goes to serial entry before the offer check; with
        /// version 9 and no offer it falls through to the expired pages.
        /// </summary>
        public bool CheckLicenseError()
        {
            if (_licenseInfo.CheckLicenseResult == TLicenseCheckingResult.lcrTrialExpired &&
                _licenseInfo.PaidMajorVersion >= 10)
            {
                OnShowWizardPageAction(LicenseWizardActions.EnterSerial);
                return true;
            }

            if (!string.IsNullOrEmpty(_licenseInfo.OfferHtml))
            {
                OnShowWizardPageAction(LicenseWizardActions.LicenseErrorWithOffer);
                return true;
            }

            if (_licenseInfo.CheckLicenseResult == TLicenseCheckingResult.lcrRequestEmail)
            {
                OnShowWizardPageAction(LicenseWizardActions.EnterEMail);
                return true;
            }

            if (_licenseInfo.CheckLicenseResult == TLicenseCheckingResult.lcrNotActivated)
            {
                OnShowWizardPageAction(LicenseWizardActions.WelcomeNotActivatedPage);
                return true;
            }

            // Reached only when the version check above failed and no offer was set.
            if (_licenseInfo.CheckLicenseResult == TLicenseCheckingResult.lcrTrialExpired)
            {
                if (_licenseInfo.IsTryUpdateVersion)
                    OnShowWizardPageAction(LicenseWizardActions.LicenseTryExpired);
                else
                    OnShowWizardPageAction(LicenseWizardActions.LicenseTrialExpired);

                return true;
            }

            if (_licenseInfo.CheckLicenseResult == TLicenseCheckingResult.lcrTrialWarning)
            {
                OnShowWizardPageAction(LicenseWizardActions.LicenseTrialWarning);
                return true;
            }

            if (_licenseInfo.CheckLicenseResult == TLicenseCheckingResult.lcrUncheckedWarning)
            {
                OnShowWizardPageAction(LicenseWizardActions.LicensePaidUnchecked);
                return true;
            }

            // A timeout picks the unchecked page by type: paid goes to the paid page, and trial or
            // free goes to the trial page.
            if (_licenseInfo.CheckLicenseResult == TLicenseCheckingResult.lcrUncheckedTimeout)
            {
                if (_licenseInfo.LicenseType == LicenseType.ltPaid)
                    OnShowWizardPageAction(LicenseWizardActions.LicensePaidUnchecked);
                else
                    OnShowWizardPageAction(LicenseWizardActions.LicenseTrialUnchecked);

                return true;
            }

            // Both connection error kinds show an OK/Cancel error box. OK opens the connection
            // settings dialog modally, and in either case the method returns false without
            // navigating.
            if (_licenseInfo.CheckLicenseResult == TLicenseCheckingResult.lcrConnectionError ||
                _licenseInfo.CheckLicenseResult == TLicenseCheckingResult.lcrDTNetConnectionError)
            {
                if (DTMessageBox.Show(DTLocalization.GetString(4234), MessageBoxButton.OKCancel,
                        MessageBoxImage.Error, DTLocalization.GetString(4328), false) == MessageBoxResult.OK)
                {
                    ConnectionSettingsDialog appSetting = new ConnectionSettingsDialog();
                    appSetting.ShowDialog();
                }
            }
            else
            {
                // Any other result shows the engine message if there is one. Only an invalid
                // license then moves to serial entry; everything else returns false.
                if (!string.IsNullOrEmpty(_licenseInfo.Message))
                    DTMessageBox.Show(_licenseInfo.Message, MessageBoxButton.OK, MessageBoxImage.Error);
                if (_licenseInfo.CheckLicenseResult == TLicenseCheckingResult.lcrInvalidLicense)
                {
                    OnShowWizardPageAction(LicenseWizardActions.EnterSerial);
                    return true;
                }
            }
            return false;
        }

        public virtual void OnShowPage()
        {
            // Rebuilds header and flags from the shared license info, which other pages may have
            // changed since this page was constructed.
            RefreshLicenseInfo();
        }

        #endregion
    }
}
namespace PureWinDSResources.Properties { }
