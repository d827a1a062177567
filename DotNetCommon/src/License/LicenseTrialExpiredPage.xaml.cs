/*
 * Code-behind for a user control that focuses CloseBtn once loaded and opens hyperlink targets
 * through DSUtils.GoUrl.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using JalraLia.NET.Common.Utils;

namespace DotNetCommon.License
{
    /// <summary>
    /// Interaction logic for LicenseTrialExpiredPage.xaml
    /// </summary>
    public partial class LicenseTrialExpiredPage : UserControl
    {
        public LicenseTrialExpiredPage()
        {
            InitializeComponent();
            Loaded += (sender, args) => { CloseBtn.Focus(); };
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            DSUtils.GoUrl(e.Uri);
            // Marks the routed event handled so it stops routing to parent elements.
            e.Handled = true;
        }
    }
}
