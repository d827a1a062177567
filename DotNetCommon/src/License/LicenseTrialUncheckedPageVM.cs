/*
 * View model for the page shown when a trial license could not be checked. It adds two localized
 * texts, each with the product name in its first format placeholder, and inherits every command
 * from the base page.
 */
using System.Windows;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils.Clases;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using DotNetCommon.Utils;
using DotNetCommon.View.SecondaryWindows;
using EngineLib;

namespace DotNetCommon.License
{
    class LicenseTrialUncheckedPageVM : LicensePage
    {
        public LicenseTrialUncheckedPageVM(LicenseInfo licenseInfo) : base(licenseInfo)
        {
        }

        public string ThankYou
        {
            get { return string.Format(DTLocalization.GetString(DTLocalizationStrings.stThankYouForTryingSoftware), "DAEMON Tools Lite"); }
        }

        public string ThankYouDescription
        {
            get { return string.Format(DTLocalization.GetString(DTLocalizationStrings.stPleaseCheckYourInternetConnectionActivateTrial), "DAEMON Tools Lite"); }
        }

    }
}
