/*
 * View model for the wizard's first choice. A new user is sent to e-mail registration and an
 * existing subscriber to serial entry, both through OnShowWizardPageAction.
 */
using System.Windows.Input;
using JalraLia.NET.Common.Utils.Clases;

namespace DotNetCommon.License
{
	internal class LicenseNewUserOrSubscriptionVM : LicensePage
	{
		public LicenseNewUserOrSubscriptionVM(LicenseInfo licenseInfo) : base(licenseInfo) {}

		#region Commands

		private RelayCommand _newUserCommand;
		public ICommand NewUserCommand
		{
			// Each command is created on first access and reused after that.
			get { return _newUserCommand ?? (_newUserCommand = new RelayCommand(OnNewUserCommand)); }
		}

		private void OnNewUserCommand()
		{
			OnShowWizardPageAction(LicenseWizardActions.RegisterSubscriptionEMail);
		}

		private RelayCommand _subscriptionCommand;
		public ICommand SubscriptionCommand
		{
			get { return _subscriptionCommand ?? (_subscriptionCommand = new RelayCommand(OnSubscriptionCommand)); }
		}

		private void OnSubscriptionCommand()
		{
			OnShowWizardPageAction(LicenseWizardActions.EnterSerial);
		}

		#endregion
	}
}
