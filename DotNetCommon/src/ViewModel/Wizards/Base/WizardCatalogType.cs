namespace DotNetCommon.ViewModel.Wizards.Base
{
    /// <summary>
    /// The group a wizard belongs to; the name is sent as text with the wizard-changed event.
    /// </summary>
    public enum WizardCatalogType
    {
        Imaging,
        VHD,
        BurnDisc,
        USB,
        OTHER
    }
}
