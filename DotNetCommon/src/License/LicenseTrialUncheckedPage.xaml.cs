/*
 * Code-behind for a user control that loads its layout and moves keyboard focus to CloseBtn once
 * it has loaded.
 */
using System.Windows;
using System.Windows.Controls;

namespace DotNetCommon.License
{
    /// <summary>
    /// Interaction logic for LicenseTrialUncheckedPage.xaml
    /// </summary>
    public partial class LicenseTrialUncheckedPage : UserControl
    {
        public LicenseTrialUncheckedPage()
        {
            InitializeComponent();
            Loaded += (sender, args) => { CloseBtn.Focus(); };
        }
    }
}
