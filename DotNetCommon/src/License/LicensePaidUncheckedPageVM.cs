/*
 * View model for the page shown when a paid license could not be checked; it adds only a localized
 * description with the product name filled in.
 */
using System;
using JalraLia.NET.Common.Localization;

namespace DotNetCommon.License
{
    class LicensePaidUncheckedPageVM : LicensePage
    {
        public LicensePaidUncheckedPageVM(LicenseInfo licenseInfo) : base(licenseInfo)
        {
        }

        public string Description
        {
            get { return String.Format( DTLocalization.GetString( DTLocalizationStrings.stFailedToCheckLicenseDescription), "DAEMON Tools Lite"); }
        }
    }
}
