/*
 * Code-behind for the subscription confirmation page. It copies both password boxes into the view
 * model as they change, and it runs the save command when Enter is pressed.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace DotNetCommon.License
{
	public partial class LicenseConfirmSubscriptionUserPage : UserControl
	{
		public LicenseConfirmSubscriptionUserPage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// PasswordBox.Password cannot be bound in XAML, so each change is pushed into the view
		/// model by hand.
		/// </summary>
		private void PasswordBox_PasswordChanged(object sender, System.Windows.RoutedEventArgs e)
		{
			(DataContext as LicenseConfirmSubscriptionUserPageVM).Password = passwordBox.Password;
		}

		private void PasswordBox_ConfirmPasswordChanged(object sender, System.Windows.RoutedEventArgs e)
		{
			(DataContext as LicenseConfirmSubscriptionUserPageVM).ConfirmPassword = confirmPasswordBox.Password;
		}

		private void UserControl_KeyDown(object sender, KeyEventArgs e)
		{
			// The key is marked handled even when the save button is disabled, so Enter does
			// nothing then.
			if (e.Key == Key.Return)
			{
				e.Handled = true;
				//	สำหรับการ return Handled = false, ระบบบะยิงอีกครั้งไปที่ปุ่ม saveButton เพื่อ activate ให้เราอีกที แต่ดันเป็นปุ่ม disable อยู่
				//	สรุปคือ เราเลย activate ให้มันเองเลย
				if (saveButton.IsEnabled)
				{
					// The command runs with the button's own parameter, so Enter acts the same as
					// a click.
					saveButton.Command.Execute(saveButton.CommandParameter);
				}
			}
		}
	}
}
