/*
 * Code-behind for a user control that loads its layout and moves keyboard focus to CloseBtn once
 * it has loaded.
 */
using System.Windows;
using System.Windows.Controls;

namespace DotNetCommon.License
{
    /// <summary>
    /// Interaction logic for LicensePaidUncheckedPage.xaml
    /// </summary>
    public partial class LicensePaidUncheckedPage : UserControl
    {
        public LicensePaidUncheckedPage()
        {
            InitializeComponent();
            Loaded += (sender, args) => { CloseBtn.Focus(); };
        }
    }
}
