/*
 * Factory contract with one parameterless method per wizard page, each returning a WPF
 * UserControl, so callers depend on this interface and not on page classes. The pages named cover
 * audio and data projects, erase, burn, convert, copy and grab tasks, virtual disks, USB work,
 * progress and adding a network drive.
 */
using System.Windows.Controls;

namespace DotNetCommon.Interfaces
{
    public interface IWizardViewFactory
    {
        UserControl CreateAudioProjectPage();
        UserControl CreateDataProjectPage();
        UserControl CreateProtectedPropertiesPage();
        UserControl CreateBootablePropertiesPage();
        UserControl CrateEditImageAdvancedOptionsPage();
        UserControl CreateEraseDiscPage();
        UserControl CreateBurnImagePage();
        UserControl CreateConverterPage();
        UserControl CreateCopyDiscPage();
        UserControl CreateRAMDiscPage(); 
        UserControl CreateTCPage();
        UserControl CreateGrabFormatPage();
        UserControl CreateVHDPage();
        UserControl CreateGrabDiscPage();
        UserControl CreateGrabDiscAdvancedParamsPage();
        UserControl CreateProtectUSBPage();
        UserControl CreateBootableUSBPage();
        UserControl CreateScanPCPage();
        UserControl CreateWritableROMPage();
        UserControl CreateProgressPage();

        // File transfer

        UserControl CreateAddNetworkDrivePage();        
    }
}
