/*
 * Window that hosts a LicenseWizardVM, built either from a checking result or from an HTML offer.
 * Each DoModal method first tells the view model which page to show, then opens the window
 * modally. It then reports whether the view model asks the program to terminate. The view model
 * closes the window itself through its OnClose event.
 */
using EngineLib;
using System.Windows;

namespace DotNetCommon.License
{
    /// <summary>
    /// Interaction logic for LicenseWizard.xaml
    /// </summary>
    public partial class LicenseWizard : Window
    {
        LicenseWizardVM _viewModel;

        public LicenseWizard(ref TCheckingResultInfo checkingResultInfo, Window owner)
        {
            this.Owner = owner;
            InitializeComponent();
            this.Title = "DAEMON Tools Lite";
            _viewModel = new LicenseWizardVM(ref checkingResultInfo);
            // Lets the view model close this window when the wizard finishes.
            _viewModel.OnClose += new LicenseWizardVM.CloseDelegate(this.Close);
            DataContext = _viewModel;
            
        }

        public LicenseWizard(ref THTMLOffer offer, Window owner)
        {
            this.Owner = owner;
            InitializeComponent();
            this.Title = "DAEMON Tools Lite";
            _viewModel = new LicenseWizardVM(ref offer);
            _viewModel.OnClose += new LicenseWizardVM.CloseDelegate(this.Close);
            DataContext = _viewModel;
        }

        public bool IsTerminate()
        {
            return _viewModel.IsTerminate();
        }

        public bool DoModalUpdateAvailable()
        {
            _viewModel.ShowWizardPageAction(LicenseWizardActions.UpdateAvailable);
            ShowDialog();
            return _viewModel.IsTerminate();
        }

        /// <summary>
        /// The dialog opens only when ProcessLicenseError returns true; otherwise the terminate
        /// state is returned without showing anything.
        /// </summary>
        public bool DoModalLicenseError()
        {
			if (_viewModel.ProcessLicenseError())
			{
				ShowDialog();
			}
            return _viewModel.IsTerminate();
        }

        /// <summary>
        /// Always returns true, whatever the user did in the offer.
        /// </summary>
        public bool DoModalOfferOnly()
        {
            _viewModel.OfferOnly = true;
            ShowDialog();
            // Close is done
            return true;
        }

        public bool DoModalWelcome()
        {
            _viewModel.ShowWelcomePage();
            ShowDialog();
            return _viewModel.IsTerminate(); 
        }

        public bool DoModalLicenseInfo()
        {
            _viewModel.ShowWizardPageAction(LicenseWizardActions.Info);
            ShowDialog();
            return _viewModel.IsTerminate();
        }
        
    }
}
