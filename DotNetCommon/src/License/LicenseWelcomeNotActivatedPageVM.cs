/*
 * View model for the welcome page of a license that is not yet activated. Its added command acts
 * only when the license type is free. It asks the engine for a free activation with an empty
 * serial and e-mail, then stores the result in the shared license info. After that it either
 * broadcasts a license-changed message and navigates onward, or hands the failure to
 * CheckLicenseError.
 */
using System;
using System.Windows;
using System.Windows.Input;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.Utils.Clases;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using DotNetCommon.Utils;
using DotNetCommon.View.SecondaryWindows;
using EngineLib;
using PureWinDSResources.Properties;

namespace DotNetCommon.License
{
    class LicenseWelcomeNotActivatedPageVM : LicensePage
    {
        public LicenseWelcomeNotActivatedPageVM(LicenseInfo licenseInfo):base(licenseInfo)
        {
        }

        private RelayCommand _ActivateTrialCommand;

        private void OnActivateTrialCommand()
        {
            // For any other license type the command does nothing.
            if (_licenseInfo.LicenseType == LicenseType.ltFree)
            {
                TCheckingResultInfo checkingResult;
                EngineHelper.DaemonEngine.ActivateLicense(LicenseType.ltFree, "", "", out checkingResult);
                _licenseInfo.GetLicenseInfo(checkingResult);
                if (_licenseInfo.IsCheckActivationClean())
                {
                    uint licenseChangedMsg = BaseApp.RegisterWindowMessage(BaseApp.LicenseChangedMessage);
                    // Handle 0xffff addresses all top-level windows in Win32, so every one of them
                    // receives the license-changed message.
                    BaseApp.PostMessage(new IntPtr(0xffff), licenseChangedMsg, 0, 0);

                    // An offer takes precedence; otherwise the wizard closes.
                    if (!String.IsNullOrEmpty(_licenseInfo.OfferHtml))
                        OnShowWizardPageAction( LicenseWizardActions.LicenseErrorWithOffer);
                    else
                        OnShowWizardPageAction( LicenseWizardActions.Close);
                    
                }
                else
                {
                    CheckLicenseError();
                }
            }
        }

        public ICommand ActivateTrialCommand
        {
            get
            {
                return _ActivateTrialCommand ?? (_ActivateTrialCommand = new RelayCommand(
                                                  OnActivateTrialCommand));
            }
        }


        public bool IsTryButtonVisible
        {
            get
            {
                return true;
            }
        }
    }
}
