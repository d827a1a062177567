/*
 * View model for the page shown once the trial has ended. It reads an activation flag from the
 * global settings and picks the buy link and link caption according to how long ago the trial ran
 * out.
 */
using System;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.Controls;
using JalraLia.NET.Common.Utils.Clases;

namespace DotNetCommon.License
{
    class LicenseTrialExpiredPageVM : LicensePage
    {
        /// <summary>
        /// The integer setting LSActivation in the Ini section defaults to 0, which gives false;
        /// any nonzero value gives true.
        /// </summary>
        private bool _isDTNetActivation = Convert.ToBoolean(BaseApp.settings.GetIntGlobal("LSActivation", "Ini", 0));
        public bool IsDTNetActivation => _isDTNetActivation;

        public LicenseTrialExpiredPageVM(LicenseInfo licenseInfo) : base(licenseInfo)
        {
        }

        public string EnjoyedTrial => String.Format(DTLocalization.GetString((UInt32)DTLocalization.ELocalString.IDD_ACTIVATION_ENJOYED_TRIAL_LITE), "DAEMON Tools Lite");

        public string BuyToContinue => DTLocalization.GetString((UInt32)DTLocalization.ELocalString.IDD_ACTIVATION_YOU_NEED_BUY);

        /// <summary>
        /// Long-expired users get a plain buy link, while others get a discount coupon plus the
        /// hardware id as system key.
        /// </summary>
        public override string GetBuyUrl()
        {
			if (IsLongTrialExpired)
				return String.Format("https://www.store.example/cart/buy_check?abbr={0}", "DTLite");
			else
				return String.Format("https://www.store.example/cart/buy_check?abbr={0}&coupon_code=20offultra&system_key={1}", "DTLite", _licenseInfo.HardwareId);
        }

        public string LinkName => (IsLongTrialExpired) ? DTLocalization.GetString((UInt32)DTLocalization.ELocalString.IDD_ACTIVATION_GETFULLVERSION_LITE) : DTLocalization.GetString((UInt32)DTLocalization.ELocalString.IDD_ACTIVATION_USE_20DISCOUNT);

        /// <summary>
        /// The trial counts as long expired only more than three days past the end, so -4 gives
        /// true, and -3 or 0 give false.
        /// </summary>
        public bool IsLongTrialExpired => _licenseInfo.TrialDaysLeft < -3;
    }
}
