/*
 * Code-behind for a user control that focuses CloseBtn once loaded and turns a hyperlink click
 * into an activation refresh.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using JalraLia.NET.Common.Utils;

namespace DotNetCommon.License
{
    /// <summary>
    /// Interaction logic for LicenseInfoPage.xaml
    /// </summary>
    public partial class LicenseInfoPage : UserControl
    {
        public LicenseInfoPage()
        {
            InitializeComponent();
            Loaded += (sender, args) => { CloseBtn.Focus(); };
        }

        /// <summary>
        /// The link's URI is ignored, and the data context has to be a LicenseInfoPageVM for the
        /// call to reach OnRefreshActivation.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            (DataContext as LicenseInfoPageVM).OnRefreshActivation();
            e.Handled = true;
        }
    }
}
