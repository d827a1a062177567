/*
 * Code-behind for a user control that sets no focus and opens hyperlink targets through
 * DSUtils.GoUrl.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using JalraLia.NET.Common.Utils;

namespace DotNetCommon.License
{
    /// <summary>
    /// Interaction logic for LicenseTrialWarningPage.xaml
    /// </summary>
    public partial class LicenseTrialWarningPage : UserControl
    {
        public LicenseTrialWarningPage()
        {
            InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            DSUtils.GoUrl(e.Uri);
            // Marks the routed event handled so it stops routing to parent elements.
            e.Handled = true;
        }
    }
}
