using JalraLia.NET.Common.Utils;
using DotNetCommon.Utils;
using EngineLib;

namespace DotNetCommon.License
{
    /// <summary>
    /// The licence state the wizard pages work on: the last engine result, the current instance's
    /// licence data and, when the result carries an offer, the engine's offer.
    /// </summary>
    public class LicenseInfo
    {
        public TLicenseCheckingResult CheckLicenseResult { get; private set; }
        public int IsSuccessResult { get; private set; }
        public string Message { get; private set; }
        public string OfferHtml { get; private set; }
        public string BuyButtonText { get; private set; }
        public string BuyButtonUrl { get; private set; }
        public string AdditionalLinkText { get; private set; }
        public string AdditionalLinkUrl { get; private set; }
        public LicenseType LicenseType { get; private set; }
        public string Serial { get; private set; }
        public string ExistingPaidSerial { get; private set; }
        public string HardwareId { get; private set; }
        public string Email { get; private set; }
        public int TrialDaysLeft { get; private set; }
        public int PaidMajorVersion { get; private set; }

        /// <summary>
        /// A paid licence of an older major version: this version runs as a trial of the update.
        /// </summary>
        public bool IsTryUpdateVersion
        {
            get { return PaidMajorVersion != 0 && PaidMajorVersion < DTEngine.DTVersion.VERSION_MAJOR; }
        }

        public void GetLicenseInfo(TCheckingResultInfo checkingResultInfo)
        {
            CheckLicenseResult = checkingResultInfo.Result;
            IsSuccessResult = checkingResultInfo.IsSuccessResult;
            Message = checkingResultInfo.Message.GetStringFromUshortArray();
            OfferHtml = checkingResultInfo.OfferText.GetStringFromUshortArray();

            // The offer's button and link come with the engine's HTML offer, which exists only
            // while the result carries an offer.
            THTMLOffer offer = new THTMLOffer();
            if (!string.IsNullOrEmpty(OfferHtml) && EngineHelper.DaemonEngine.IsHTMLOfferExist() != 0)
                EngineHelper.DaemonEngine.GetHTMLOffer(out offer);
            BuyButtonText = offer.OfferButtonText.GetStringFromUshortArray();
            BuyButtonUrl = offer.OfferLink.GetStringFromUshortArray();
            AdditionalLinkText = offer.AdditionalURLText.GetStringFromUshortArray();
            AdditionalLinkUrl = offer.AdditionalURL.GetStringFromUshortArray();

            InstanceInfo info = EngineHelper.DaemonEngine.GetInstanceInfo((uint)InstanceInfoIndex.iiiCurrent);
            LicenseType = info.License;
            Serial = info.Serial.GetStringFromUshortArray();
            ExistingPaidSerial = info.ExistingPaidSerial.GetStringFromUshortArray();
            HardwareId = info.HardwareId.GetStringFromUshortArray();
            Email = info.Email.GetStringFromUshortArray();
            TrialDaysLeft = info.TrialDaysLeft;
            PaidMajorVersion = info.PaidMajorVersion;
        }

        public bool IsCheckActivationClean()
        {
            return CheckLicenseResult == TLicenseCheckingResult.lcrSuccess;
        }

        public string GetExistingSerial()
        {
            return ExistingPaidSerial;
        }
    }
}
