using System.Windows.Controls;

namespace DotNetCommon.License
{
    /// <summary>
    /// Interaction logic for LicenseWelcomePage.xaml
    /// </summary>
    public partial class LicenseWelcomePage : UserControl
    {
        /// <summary>
        /// Display-only page. Code-behind just loads the XAML.
        /// </summary>
        public LicenseWelcomePage()
        {
            InitializeComponent();
        }
    }
}
