/*
 * View model for the trial welcome page. Its texts and buy link depend on IsTryUpdateVersion. When
 * it is set, the page shows a downgrade notice and sends the buy button to an upgrade cart
 * prefilled with the existing serial. Otherwise it shows the regular trial texts and a plain buy
 * link. The constructor builds the days-left description once, so later refreshes do not change
 * it.
 */
using System.Windows;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.Utils.Clases;
using PureWinDSResources.Properties;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using DotNetCommon.Utils;
using DotNetCommon.View.SecondaryWindows;
using EngineLib;

namespace DotNetCommon.License
{
    class LicenseWelcomeTrialPageVM : LicensePage
    {
        public LicenseWelcomeTrialPageVM(LicenseInfo licenseInfo):base(licenseInfo)
        {
            // TrialDaysLeft fills the template's first placeholder; for example, 14 days left
            // gives the text "14".
            int days = _licenseInfo.TrialDaysLeft;
            UpdateActivateDescription = string.Format( DTLocalization.GetString(DTLocalizationStrings.stUpdateDescription),days.ToString());
            ForFree = DTLocalization.GetString( DTLocalizationStrings.stForFree);
        }

        public string ThankYou
        {
            get
            {
                if(_licenseInfo.IsTryUpdateVersion)
                    return string.Format(DTLocalization.GetString(DTLocalizationStrings.stDowngradeSoftwareNotice),
                                     "DAEMON Tools Lite " + 10.ToString() + "." + 8.ToString());

                return string.Format(DTLocalization.GetString(DTLocalizationStrings.stThankYouForTryingSoftware), "DAEMON Tools Lite");
            }
        }

        public string ThankYouDescription
        {
            get { return DTLocalization.GetString( DTLocalizationStrings.stWelcomeTrialDescription); }
        }

        private string _updateActivateDescription;

        public string UpdateActivateDescription
        {
            get { return _updateActivateDescription; }
            set
            {
                if (value == _updateActivateDescription) return;
                _updateActivateDescription = value;
                OnPropertyChanged("UpdateActivateDescription");
            }
        }
        private string _forFree;

        public string ForFree
        {
            get { return _forFree; }
            set
            {
                if (value == _forFree) return;
                _forFree = value;
                OnPropertyChanged("ForFree");
            }
        }

        public string TrialActionDescription
        {
            get
            {
                if (_licenseInfo.IsTryUpdateVersion)
                    return string.Format(DTLocalization.GetString(DTLocalizationStrings.stToStopPressBuyNow),
                                         "DAEMON Tools Lite");
                return string.Format(DTLocalization.GetString(DTLocalizationStrings.stToContinueTrialPressActivate),
                                     "DAEMON Tools Lite");
            }
        }

        /// <summary>
        /// Overrides the base link, so BuyCommand and BuyNowCommand on this page open one of these
        /// two pages.
        /// </summary>
        public override string GetBuyUrl()
        {
            if (_licenseInfo.IsTryUpdateVersion)
                return string.Format("https://www.store.example/cart/set_upgrade?config[type]=update&config[serial]={0}",
                                     _licenseInfo.GetExistingSerial());
            return "https://www.store.example/cart/buy_check?abbr=dtultra";
        }


        /// <summary>
        /// Exposes the same flag that the texts and the buy link switch on, so the view can bind to
        /// it.
        /// </summary>
        public bool IsTryUpdate
        {
            get
            {
                return _licenseInfo.IsTryUpdateVersion;
            }
        }


        public string CloseButtonText
        {
            get
            {
                return DTLocalization.GetString(DTLocalizationStrings.stClose);
            }
        }

        public string BuyNowButtonText
        {
            get
            {
                return DTLocalization.GetString(DTLocalizationStrings.stBuyNow);
            }
        }
        
    }
}
