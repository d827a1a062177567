/*
 * Code-behind for the e-mail registration page; it opens hyperlinks through DSUtils.GoUrl and
 * marks the event handled.
 */
using System.Windows.Controls;
using System.Windows.Navigation;
using JalraLia.NET.Common.Utils;

namespace DotNetCommon.License
{
	public partial class LicenseRegisterSubscriptionEMailPage : UserControl
	{
		public LicenseRegisterSubscriptionEMailPage()
		{
			InitializeComponent();
		}

		private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			DSUtils.GoUrl(e.Uri);
			e.Handled = true;
		}
	}
}
