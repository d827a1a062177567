/*
 * View model for the wizard page where the user enters a serial number and an e-mail address to
 * activate a paid license. The constructor seeds the serial from the shared license info. The
 * activate command is enabled only for a 32-character hexadecimal serial. On execution it checks
 * the e-mail and its confirmation, then asks the engine for a paid activation and reloads the
 * shared license info from the result. On success it broadcasts a license-changed message and
 * moves the wizard on; on failure it shows the server message or hands off to the base error
 * routing.
 */
using System;
using System.Linq;
using System.Windows.Input;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils.Clases;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using DotNetCommon.Utils;
using DotNetCommon.View.SecondaryWindows;
using EngineLib;
using PureWinDSResources;
using PureWinDSResources.Properties;

namespace DotNetCommon.License
{
    class LicenseEnterEMailPageVM : LicensePage
    {
        private string _serial;
        private string _email;
        private string _confirmEmail;

        private RelayCommand _activateLicenseCommand;

        public LicenseEnterEMailPageVM(LicenseInfo licenseInfo) : base(licenseInfo)
        {
            // Starts from the current serial; for a trial license it is replaced below by
            // ExistingPaidSerial, so an earlier paid serial is prefilled instead.
            SerialNumber = licenseInfo.Serial;
            if (_licenseInfo.LicenseType == LicenseType.ltTrial)
            {
                SerialNumber = licenseInfo.ExistingPaidSerial;
            }
        }


        public ICommand ActivateLicenseCommand
        {
            get
            {
                // Created lazily on first read and cached, so the view always binds to one command
                // instance, whose can-execute check reads SerialNumber.
                return _activateLicenseCommand ?? (_activateLicenseCommand = new RelayCommand(
                                                  OnActivateLicenseCommand,
                                                  ActivateLicenseCanExecute));
            }
        }

        /// <summary>
        /// Accepts only hexadecimal digits in either case: '7', 'c' and 'C' pass, while 'g', '-'
        /// and ' ' fail.
        /// </summary>
        public bool IsAllowedCharForSerialNumber(char c)
        {
            return (c >= '0' && c <= '9') || (c >= 'A' && c <= 'F') || (c >= 'a' && c <= 'f');
        }

        /// <summary>
        /// Validate serial number string
        /// </summary>
        private bool ActivateLicenseCanExecute() 
        {
            // Example: a 32-character string of digits and letters a to f enables activation; 31
            // characters, or 32 with one space, keeps it disabled. Null is rejected before Count
            // runs.
            return SerialNumber != null && SerialNumber.Count() == 32 && SerialNumber.All(IsAllowedCharForSerialNumber);
        }

        private void OnActivateLicenseCommand()
        {
            // An e-mail field never edited is null and counts as empty too.
            if (string.IsNullOrEmpty(EMail))
            {
                DTMessageBox.Show( DTLocalization.GetString(DTLocalizationStrings.stPleaseEnterYourEMail), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return;
            }

            if (ConfirmEMail != EMail)
            {
                DTMessageBox.Show(DTLocalization.GetString(DTLocalizationStrings.stPleaseConfirmEmail),
                         System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return;
            }

            TCheckingResultInfo checkingResult;
            // The engine fills checkingResult, and GetLicenseInfo copies it into the shared
            // LicenseInfo, which every later check in this method reads.
            EngineHelper.DaemonEngine.ActivateLicense(LicenseType.ltPaid, SerialNumber, EMail, out checkingResult);
            _licenseInfo.GetLicenseInfo(checkingResult);
            if (_licenseInfo.IsCheckActivationClean())
            {
                // Gets the id for the named window message and posts it to handle 0xffff, which in
                // Win32 addresses all top-level windows, so other windows learn the license
                // changed.
                uint licenseChangedMsg = BaseApp.RegisterWindowMessage(BaseApp.LicenseChangedMessage);
                BaseApp.PostMessage(new IntPtr(0xffff), licenseChangedMsg, 0, 0);

                // The override below runs after the base switch, so the header becomes the paid
                // welcome text whatever license type the engine reported.
                RefreshLicenseInfo();
                // A non-empty offer takes precedence over closing the wizard.
                if (!String.IsNullOrEmpty(_licenseInfo.OfferHtml))
                    OnShowWizardPageAction( LicenseWizardActions.LicenseErrorWithOffer);
                else
                    OnShowWizardPageAction( LicenseWizardActions.Close);
            }
            else
            {
                // An invalid-license result that carries a message is shown directly and leaves
                // the user on this page. Every other failure goes through CheckLicenseError, which
                // may switch pages.
                if (_licenseInfo.CheckLicenseResult == TLicenseCheckingResult.lcrInvalidLicense &&
                    !string.IsNullOrEmpty(_licenseInfo.Message))
                {
                    DTMessageBox.Show(_licenseInfo.Message, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
                else
                {
                    CheckLicenseError();
                }
            }
        }

        protected override void RefreshLicenseInfo()
        {
            
            base.RefreshLicenseInfo();
            // Set after the base call, so it overwrites any header the base switch chose.
            Header = DTLocalization.GetString(DTLocalizationStrings.stDaemonToolsLiteWelcomePaid);
        }

        public string SerialNumber
        {
            get { return _serial; }
            set
            {
                if (value == _serial) return;
                _serial = value;
                OnPropertyChanged("SerialNumber");
                // Also notifies CheckSerialNumber, so bindings on that name re-evaluate whenever
                // the serial changes.
                OnPropertyChanged("CheckSerialNumber");
            }
        }
        public string EMail
        {
            get { return _email; }
            set
            {
                if (value == _email) return;
                _email = value;
                OnPropertyChanged("EMail");
            }
        }
        public string ConfirmEMail
        {
            get { return _confirmEmail; }
            set
            {
                if (value == _confirmEmail) return;
                _confirmEmail = value;
                OnPropertyChanged("ConfirmEMail");
            }
        }

        /// <summary>
        /// Localized confirm-e-mail label with a trailing colon for the form.
        /// </summary>
        public string ConfirmStr
        {
            get { return DTLocalization.GetString(DTLocalizationStrings.stConfirmEmail) + ":"; }
        }

        public string Description
        {
            // The product name fills the first format placeholder of the localized description.
            get { return String.Format(DTLocalization.GetString(DTLocalizationStrings.stWeNeedYourEmailDescription), "DAEMON Tools Lite"); }
        }


    }
}
