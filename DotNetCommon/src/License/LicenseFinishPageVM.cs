/*
 * View model for the final page after a purchase. It exposes localized thank-you and
 * additional-info texts, with the product name filled in, and a fixed account page address for its
 * link.
 */
using JalraLia.NET.Common.Localization;

namespace DotNetCommon.License
{
    class LicenseFinishPageVM : LicensePage
    {
        public LicenseFinishPageVM(LicenseInfo licenseInfo) : base(licenseInfo)
        {
        }

        public string ThankYou
        {
            // The product name fills the first format placeholder of the localized template.
            get { return string.Format(DTLocalization.GetString(DTLocalizationStrings.stThankYouForPurchaseSoftware), "DAEMON Tools Lite"); }
        }

        public string ThankYouDescription
        {
            get { return ""; }
        }

        public string AdditionalInfo
        {
            get { return DTLocalization.GetString( DTLocalizationStrings.strForAdditionalInfo); }
        }
        public string VisitAccountLink
        {
            get
            {
                return "https://www.store.example/account/serials";
            }
        }
    }
}
