/*
 * Code-behind for the trial welcome page that focuses the close button that fits the license type.
 */
using System.Windows.Controls;

namespace DotNetCommon.License
{
    /// <summary>
    /// Interaction logic for LicenseWelcomeTrialPage.xaml
    /// </summary>
    public partial class LicenseWelcomeTrialPage : UserControl
    {
        public LicenseWelcomeTrialPage()
        {
            InitializeComponent();
            Loaded += (sender, args) =>
            {
                // Requires the DataContext to be a LicensePage; a null or other context throws
                // when loaded.
                if (((LicensePage)DataContext).IsSubscription)
                    SubscriptionCloseBtn.Focus();
                else
                    CloseBtn.Focus();
            };
        }
    }
}
