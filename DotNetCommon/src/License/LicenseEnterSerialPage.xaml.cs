/*
 * Code-behind for a user control that focuses EmailTB once loaded and copies the password box's
 * secure text into its data context.
 */
using System.Windows;
using System.Windows.Controls;

namespace DotNetCommon.License
{
    /// <summary>
    /// Interaction logic for LicenseEnterSerialPage.xaml
    /// </summary>
    public partial class LicenseEnterSerialPage : UserControl
    {
        public LicenseEnterSerialPage()
        {
            InitializeComponent();
            Loaded += (sender, args) => { EmailTB.Focus(); };
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Late-bound through dynamic, so the data context only needs an ActivationPassword
            // property; a null context is skipped.
            if (DataContext != null)
                ((dynamic)DataContext).ActivationPassword = ((System.Windows.Controls.PasswordBox)sender).SecurePassword;
        }
    }
}
