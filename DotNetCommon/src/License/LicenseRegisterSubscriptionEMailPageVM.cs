/*
 * View model for the page where the user registers an e-mail address for a subscription. The Next
 * command is enabled only for a valid address with the agreement ticked. It registers the user
 * with the engine, loads the result into the license info, and moves to the confirmation page or
 * reports the error.
 */
using System.Windows.Input;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.Utils.Clases;
using DotNetCommon.Utils;
using EngineLib;

namespace DotNetCommon.License
{
	internal class LicenseRegisterSubscriptionEMailPageVM : LicensePage
	{
		private string _email;
		private bool _isAgree;

		public LicenseRegisterSubscriptionEMailPageVM(LicenseInfo licenseInfo) : base(licenseInfo) {}

		#region Commands
		private RelayCommand _nextCommand;
		public ICommand NextCommand
		{
			get { return _nextCommand ?? (_nextCommand = new RelayCommand(OnNextCommand, OnCanNextCommand)); }
		}

		private bool OnCanNextCommand()
		{
			// The address is trimmed before validation, so surrounding spaces do not block the
			// command.
			return EMail != null
			       && IsAgree
			       && DSUtils.CheckEmail(EMail.Trim());
		}

		private void OnNextCommand()
		{
			TCheckingResultInfo licenseInfo;
			EngineHelper.DaemonEngine.RegisterUser(_email.Trim(), out licenseInfo);
			_licenseInfo.GetLicenseInfo(licenseInfo);
			// An unconfirmed e-mail still moves forward, because the next page is where the mailed
			// code gets entered.
			if (_licenseInfo.IsCheckActivationClean() || _licenseInfo.CheckLicenseResult == TLicenseCheckingResult.lcrEmailNotConfirmed)
				OnShowWizardPageAction(LicenseWizardActions.ConfirmSubscriptionUser);
			else CheckLicenseError();
		}
		#endregion

		public override void OnShowPage()
		{
			RefreshLicenseInfo();
			// The agreement checkbox is cleared every time the page is shown.
			IsAgree = false;
		}

		public bool IsAgree
		{
			get { return _isAgree; }
			set
			{
				// Changes to either input also raise ActivateTooltip, which depends on both.
				if (value == _isAgree) return;

				_isAgree = value;
				OnPropertyChanged("IsAgree");
				OnPropertyChanged("ActivateTooltip");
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
				OnPropertyChanged("ActivateTooltip");
			}
		}


		public string ActivateTooltip
		{
			get
			{
				// The address is checked before the agreement, so a bad address hides the
				// agreement hint.
				if (EMail == null || !DSUtils.CheckEmail(EMail.Trim()))
				   return DTLocalization.GetString(4471);
				if (!IsAgree)
					return DTLocalization.GetString(6520);
				return null;
			}
		}
	}
}
