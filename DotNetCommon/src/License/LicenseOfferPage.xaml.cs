/*
 * Code-behind for a user control that loads its layout and moves keyboard focus to CloseBtn once
 * loaded.
 */
using System.Windows;
using System.Windows.Controls;

namespace DotNetCommon.License
{
    /// <summary>
    /// Interaction logic for LicenseOfferPage.xaml
    /// </summary>
    public partial class LicenseOfferPage : UserControl
    {
        public LicenseOfferPage()
        {
            InitializeComponent();
            Loaded += (sender, args) => { CloseBtn.Focus(); };
        }
    }
}
