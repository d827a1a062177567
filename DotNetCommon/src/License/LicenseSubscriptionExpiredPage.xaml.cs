/*
 * Code-behind for the expired-subscription page. It focuses the close button once loaded, and a
 * hyperlink click opens the link and then moves the wizard to serial entry.
 */
using System.Windows.Controls;
using System.Windows.Navigation;
using JalraLia.NET.Common.Utils;

namespace DotNetCommon.License
{
	public partial class LicenseSubscriptionExpiredPage : UserControl
	{
		public LicenseSubscriptionExpiredPage()
		{
			InitializeComponent();
			// Focus is set in Loaded, after the button is part of the live visual tree.
			this.Loaded += (sender, args) =>
			{
				this.CloseBtn.Focus();
			};
		}

      private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
      {
         DSUtils.GoUrl(e.Uri);
         (DataContext as LicenseSubscriptionExpiredPageVM).OnShowWizardPageAction(LicenseWizardActions.EnterSerial);
         e.Handled = true;
      }
   }
}
