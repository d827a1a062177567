/*
 * Wizard pages and navigation actions with explicit values 0 to 16 and no gaps; Info, as 0, is the
 * default. New members need 17 or above so existing numeric values stay the same.
 */
namespace DotNetCommon.License
{
    public enum LicenseWizardActions
    {
        Info = 0,
        LicensePaidUnchecked = 1,
        LicenseTrialUnchecked = 2,
        LicenseErrorWithOffer = 3,
        LicenseTrialWarning = 4,
        LicenseTrialExpired = 5,
        LicenseTryExpired = 6,
        WelcomeNotActivatedPage = 7,
        WelcomeTrialPage = 8,
        EnterSerial = 9,
        EnterEMail = 10,
        Finish = 11,
        UpdateAvailable = 12,
        RegisterSubscriptionEMail = 13,
        ConfirmSubscriptionUser = 14,

        Close = 15,
        Back = 16
    }
}
