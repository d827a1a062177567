/*
 * View model for the wizard page where the user types the activation code sent by e-mail and
 * chooses a password. The three text properties feed both the save command's can-execute rule and
 * the SaveTooltip hint. Activation sends the e-mail, code and new password to the engine, loads
 * the returned result into the shared license info, and then either moves the wizard to a page
 * chosen from that result or reports an error.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Input;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.Utils.Clases;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using DotNetCommon.Utils;
using EngineLib;

namespace DotNetCommon.License
{
	internal class LicenseConfirmSubscriptionUserPageVM : LicensePage
	{
		private string _activationCode;
		private string _password;
		private string _confirmPassword;
		/// <summary>
		/// Fallback address that GetEmail uses when the license info has no e-mail.
		/// </summary>
		public string Email;

		public LicenseConfirmSubscriptionUserPageVM(LicenseInfo licenseInfo) : base(licenseInfo) {}


		#region Commands

		private RelayCommand _changeEmailCommand;
		public ICommand ChangeEmailCommand
		{
			get { return _changeEmailCommand ?? (_changeEmailCommand = new RelayCommand(OnChangeEmailCommand)); }
		}

		private void OnChangeEmailCommand()
		{
			OnShowWizardPageAction(LicenseWizardActions.RegisterSubscriptionEMail);
		}

		private RelayCommand _activateLicenseCommand;
		public ICommand ActivateLicenseCommand
		{
			get { return _activateLicenseCommand ?? (_activateLicenseCommand = new RelayCommand(OnActivateLicenseCommand, ActivateLicenseCanExecute)); }
		}

		private bool ActivateLicenseCanExecute()
		{
			// For example, a non-empty code with password "abc123" and the same confirmation
			// passes, while "abc12" fails because it is shorter than six characters.
			return !string.IsNullOrEmpty(ActivationCode) && (Password != null && (Password.Length >= 6 && Password == ConfirmPassword));
		}

		private void OnActivateLicenseCommand()
		{
			TCheckingResultInfo licenseInfo;
         // Leading and trailing whitespace is trimmed from the code before it is sent.
         string te = new NetworkCredential(string.Empty, this._activationCode.Trim()).Password;
         EngineHelper.DaemonEngine.ChangeUserPassword(GetEmail(), te, Password, out licenseInfo);
			// The engine's answer replaces the shared license state, so all later checks read the
			// new result.
			_licenseInfo.GetLicenseInfo(licenseInfo);
			if (_licenseInfo.IsCheckActivationClean())
			{
				//	call activation window SingleInstance
				uint licenseChangedMsg = DotNetCommon.BaseApp.RegisterWindowMessage("{70CE1D07-FF72-4D1A-AAED-F128025ECD57}");
				BaseApp.PostMessage(new IntPtr(65535), licenseChangedMsg, 0, 0);

				RefreshLicenseInfo();
				// An available update takes priority over an offer, and an offer takes priority
				// over finishing the wizard.
				if (licenseInfo.NewVersionAvailable != 0)
				{
					OnShowWizardPageAction(LicenseWizardActions.UpdateAvailable);
				}
				else
				{
					if(!string.IsNullOrEmpty(_licenseInfo.OfferHtml))
					{
						OnShowWizardPageAction(LicenseWizardActions.LicenseErrorWithOffer);
					}
					else
					{
						OnShowWizardPageAction(LicenseWizardActions.Finish);
					}
				}
			}
			else if (_licenseInfo.CheckLicenseResult == TLicenseCheckingResult.lcrSubscriptionAuthError)
				DTMessageBox.Show(DTLocalization.GetString(6509), MessageBoxButton.OK, MessageBoxImage.Hand);
			else CheckLicenseError();
		}
		#endregion
		public string ResendTextWithLink
		{
			//	"Didn't receive the mail or spam folder? <link>Click here</submit> to resend it."
			get
			{
				string targetUrl = DSUtils.GetStringFromUshortArray(EngineHelper.DaemonEngine.GetInstanceInfo(1).EmailValidationUrl);
				// The engine's validation URL for instance 1 is used when present; otherwise the
				// fixed login page is used.
				if (string.IsNullOrEmpty(targetUrl))
					targetUrl = @"https://www.vendor-site.example/login";

				return string.Format(DTLocalization.GetString(6512), targetUrl);
			}
		}

		public string SaveTooltip
		{
			get
			{
				// The rules are checked in order and the first one that fails gives the hint; null
				// means every rule passes. Unlike the command's rule, a code shorter than six
				// characters is reported here.
				if (ActivationCode.Length < 6)
					return DTLocalization.GetString(6508);
				if (string.IsNullOrEmpty(Password))
					return DTLocalization.GetString(4706);
				if (Password.Length < 6)
					return DTLocalization.GetString(6507);
				if (Password != ConfirmPassword)
					return DTLocalization.GetString(4201);
				return null;
			}
		}

		public override void OnShowPage()
		{
			RefreshLicenseInfo();
			// Each time the page is shown, the code is cleared, which also refreshes the tooltip.
			ActivationCode = "";
		}

		private string GetEmail()
		{
			string email = _licenseInfo.Email;

			//Engine might not know emails
			if (string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(this.Email))
				email = this.Email;

			return email;
		}

		public string Description
		{
			get
			{
				return string.Format(DTLocalization.GetString(6465), GetEmail());
			}
		}

		public string ActivationCode
		{
			get { return _activationCode; }
			set
			{
				// Assigning the same value does nothing. Each real change also raises SaveTooltip,
				// because the tooltip depends on all three inputs.
				if (value == _activationCode) return;
				_activationCode = value;
				OnPropertyChanged("ActivationCode");
				OnPropertyChanged("SaveTooltip");
			}
		}

		public string ConfirmPassword
		{
			get { return _confirmPassword; }
			set
			{
				if (value == _confirmPassword) return;
				_confirmPassword = value;
				OnPropertyChanged("ConfirmPassword");
				OnPropertyChanged("SaveTooltip");
			}
		}

		public string Password
		{
			get { return _password; }
			set
			{
				if (value == _password) return;
				_password = value;
				OnPropertyChanged("Password");
				OnPropertyChanged("SaveTooltip");
			}
		}
	}
}
