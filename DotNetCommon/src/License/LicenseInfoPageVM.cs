/*
 * View model for the license information page. Its captions are rebuilt whenever the refresh runs,
 * and for non-paid licenses an expiry date is computed from the remaining trial days.
 * OnRefreshActivation re-checks activation with the engine and reloads the shared license info. It
 * then tells the wizard which page to show next, or falls back to the base error routing.
 */
using System;
using JalraLia.NET.Common.Localization;
using DotNetCommon.Utils;
using DotNetCommon.View.SecondaryWindows;
using EngineLib;

namespace DotNetCommon.License
{
    class LicenseInfoPageVM : LicensePage
    {
        private string _expiresCaption;

        public LicenseInfoPageVM(LicenseInfo licenseInfo) : base(licenseInfo)
        {
            // The base constructor's virtual call already ran this override once; this runs it
            // again from this constructor's body.
            RefreshLicenseInfo();
        }

        protected override void RefreshLicenseInfo()
        {
            base.RefreshLicenseInfo();

            // Paid licenses leave both expiry fields as they were.
            if (_licenseInfo.LicenseType != LicenseType.ltPaid)
            {
                // With zero days left, the caption ends up empty and ExpiresDate is not set.
                if (_licenseInfo.TrialDaysLeft == 0)
                {
                    ExpiresCaption = DTLocalization.GetString(DTLocalizationStrings.strNeverExpires);
                    ExpiresCaption = "";
                }
                else
                {
                    // Uses today's date at midnight, so the result is a calendar day. With 5 days
                    // left on the 10th, ExpiresDate becomes the 15th in the current culture's
                    // short date format ("d").
                    DateTime startDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
                    DateTime resultDate = startDate.AddDays(_licenseInfo.TrialDaysLeft);
                    ExpiresDate = resultDate.ToString("d");
                    ExpiresCaption = DTLocalization.GetString(DTLocalizationStrings.strTimeLeftTill);
                }
            }
            
        }


        public string ExpiresCaption
        {
            get { return _expiresCaption; }
            set
            {
                if (value == _expiresCaption) return;
                _expiresCaption = value;
                OnPropertyChanged("ExpiresCaption");
            }
        }

        /// <summary>
        /// Follows the same sequence as the base CheckActivationCommand, except that a clean result
        /// with no update and no offer leads to the Finish page instead of Close.
        /// </summary>
        public void OnRefreshActivation()
        {
            TCheckingResultInfo checkingResult;
            EngineHelper.DaemonEngine.CheckActivation(0, 1, out checkingResult);
            _licenseInfo.GetLicenseInfo(checkingResult);
            if (_licenseInfo.IsCheckActivationClean())
            {
                RefreshLicenseInfo();
                // A reported new version takes precedence over any offer.
                if (checkingResult.NewVersionAvailable != 0)
                {
                    OnShowWizardPageAction(LicenseWizardActions.UpdateAvailable);
                }
                else
                {
                    if (!String.IsNullOrEmpty(_licenseInfo.OfferHtml))
                        OnShowWizardPageAction(LicenseWizardActions.LicenseErrorWithOffer);
                    else
                        OnShowWizardPageAction(LicenseWizardActions.Finish);
                }
            }
            else
            {
                CheckLicenseError();
            }
        }
    }
}
