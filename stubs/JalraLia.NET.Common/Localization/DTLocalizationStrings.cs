// Stand-in for the maker's shared WPF library (JalraLia.NET.Common): named string ids of the licence pages and the application.
namespace JalraLia.NET.Common.Localization
{
    public enum DTLocalizationStrings
    {
        stUpdateDescription = 1,
        stForFree,
        stDowngradeSoftwareNotice,
        stThankYouForTryingSoftware,
        stWelcomeTrialDescription,
        stToStopPressBuyNow,
        stToContinueTrialPressActivate,
        stClose,
        stBuyNow,
        strNeverExpires,
        strTimeLeftTill,
        stFailedToCheckLicenseDescription,
        stPleaseCheckYourInternetConnectionActivateTrial,
        stDaemonToolsLiteWelcomePaid,
        strWelcomeFreeIndividual,
        strWelcomeTrialIndividualVersion,
        stPleaseEnterYourEMail,
        stPleaseConfirmEmail,
        stConfirmEmail,
        stWeNeedYourEmailDescription,
        stThankYouForPurchaseSoftware,
        strForAdditionalInfo
    }

    public enum StringCodes
    {
        szErrorEmptyTempMsg = 1,
        szErrorEmptyTempTitle
    }
}
