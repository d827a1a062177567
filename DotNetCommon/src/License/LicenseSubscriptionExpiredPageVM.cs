using System;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;

namespace DotNetCommon.License
{
	/// <summary>
	/// View model for the expired-subscription page. Its texts and link name depend on a global
	/// activation-mode flag.
	/// </summary>
	internal class LicenseSubscriptionExpiredPageVM : LicensePage
	{
		/// <summary>
		/// The flag is read once, when the view model is built, from the global integer
		/// "LSActivation" in section "Ini"; the default is 0, and any nonzero value gives true.
		/// </summary>
		private bool _isDTNetActivation = Convert.ToBoolean(DotNetCommon.BaseApp.settings.GetIntGlobal("LSActivation", "Ini", 0));
		public LicenseSubscriptionExpiredPageVM(LicenseInfo licenseInfo) : base(licenseInfo) {}

		public bool IsDTNetActivation
		{
			get { return _isDTNetActivation; }
		}

		public string EnjoyedTrial
		{
			get
			{
				if (IsDTNetActivation)
					return string.Format(DTLocalization.GetString(6120), "DAEMON Tools Ultra");
				return string.Format(DTLocalization.GetString(6060), "DAEMON Tools Ultra");
			}
		}

		public string BuyToContinue
		{
			get
			{
				if (IsDTNetActivation)
					return DTLocalization.GetString(6121);
				return DTLocalization.GetString(6031);
			}

		}

		public override string GetBuyUrl()
		{
			// The e-mail is escaped because it becomes a query-string value.
			return string.Format("https://www.vendor-site.example/cart/buy_check?abbr={0}&email={1}", "DTUltra", Uri.EscapeDataString(_licenseInfo.Email));
		}

		public string LinkName
		{ 
			get
			{
				// In that activation mode the link text is empty.
				if (_isDTNetActivation)
					return "";
				return DTLocalization.GetString(6059);
			}
		}

		public bool IsLongTrialExpired
		{
			// This property always returns false.
			get { return false; }
		}
	}
}
