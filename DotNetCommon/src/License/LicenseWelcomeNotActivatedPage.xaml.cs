/*
 * Code-behind for the not-activated welcome page, which puts focus on the activate button and
 * sends hyperlinks to an outside handler.
 */
using JalraLia.NET.Common.Utils;
using EngineLib;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace DotNetCommon.License
{
    /// <summary>
    /// Interaction logic for LicenseWelcomeNotActivatedPage.xaml
    /// </summary>
    public partial class LicenseWelcomeNotActivatedPage : UserControl
    {
        public LicenseWelcomeNotActivatedPage()
        {
            InitializeComponent();
            // Focus is set on Loaded because the button cannot take focus before the page is in
            // the visual tree.
            Loaded += (sender,args) =>
            {
                ActivateBtn.Focus();
            };
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            e.Uri.GoUrl();
            // Marking the event handled stops the page itself from also navigating to the link.
            e.Handled = true;
        }
    }
}
