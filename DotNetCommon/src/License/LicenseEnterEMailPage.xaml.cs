/*
 * Code-behind for a user control whose constructor only loads its XAML layout; it holds no logic
 * of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace DotNetCommon.License
{
    /// <summary>
    /// Interaction logic for LicenseEnterEMailPage.xaml
    /// </summary>
    public partial class LicenseEnterEMailPage : UserControl
    {
        public LicenseEnterEMailPage()
        {
            InitializeComponent();
        }
    }
}
