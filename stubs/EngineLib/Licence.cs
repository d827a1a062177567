// Stand-in for the engine's COM type library (EngineLib) and the licence server's enums: the engine's licence side, which always refuses.
using System;
using System.Linq;

namespace EngineLib
{
    public enum LicenseType
    {
        ltFree,
        ltTrial,
        ltPaid,
        ltSubscription
    }

    public enum TLicenseCheckingResult
    {
        lcrSuccess,
        lcrApplicationIsCorrupted,
        lcrUpdatePeriodRanOut,
        lcrInvalidLicense,
        lcrConnectionError,
        lcrDTNetConnectionError,
        lcrTrialWarning,
        lcrTrialExpired,
        lcrRequestEmail,
        lcrNotActivated,
        lcrUncheckedWarning,
        lcrUncheckedTimeout,
        lcrSubscriptionAuthError,
        lcrEmailNotConfirmed
    }

    public enum FeatureLicenseStatus
    {
        flsNotActivated,
        flsTrail,
        flsPaid
    }

    public enum InstanceInfoIndex
    {
        iiiCurrent
    }

    public enum CheckingMode
    {
        cmDefault,
        cmForce
    }

    // InstanceInfo.VerifiedLicense is read as an int and against default(LicenseVerificationType).
    public struct LicenseVerificationType
    {
        public static implicit operator int(LicenseVerificationType verification)
        {
            return 0;
        }
    }

    public struct FeatureState
    {
        public FeatureLicenseStatus licenseStatus;
        public int TrialDaysLeft;
        public ushort[] pszFeatureId;
    }

    public struct TCheckingResultInfo
    {
        public TLicenseCheckingResult Result;
        public int IsSuccessResult;
        public int NewVersionAvailable;
        public ushort[] Message;
        public ushort[] OfferText;
        public int FeaturesCount;
        public FeatureState[] FeaturesStates;
    }

    public struct THTMLOffer
    {
        public ushort[] OfferText;
        public ushort[] OfferButtonText;
        public ushort[] AdditionalURLText;
        public ushort[] AdditionalURL;
        public ushort[] OfferLink;
        public ushort[] OfferFeature;
    }

    public struct InstanceInfo
    {
        public LicenseType License;
        public int TrialDaysLeft;
        public int VerifiedLicense;
        public int PaidMajorVersion;
        public ushort[] HardwareId;
        public ushort[] Serial;
        public ushort[] Email;
        public ushort[] EmailValidationUrl;
        public ushort[] ExistingPaidSerial;
    }

    public partial class DaemonProEngineClass
    {
        /// <summary>
        /// offline and forceOnline are ignored; no server is contacted in this stub.
        /// </summary>
        public void CheckActivation(long offline, long forceOnline, out TCheckingResultInfo result)
        {
            result = Refusal(TLicenseCheckingResult.lcrNotActivated);
        }

        public void ActivateLicense(LicenseType licenseType, string serial, string email, out TCheckingResultInfo result)
        {
            result = Refusal(string.IsNullOrEmpty(serial) ? TLicenseCheckingResult.lcrNotActivated : TLicenseCheckingResult.lcrInvalidLicense);
        }

        public void ActivateTrialFeature(string featureId, out TCheckingResultInfo result)
        {
            result = Refusal(TLicenseCheckingResult.lcrNotActivated, featureId);
        }

        public void RegisterUser(string email, out TCheckingResultInfo result)
        {
            result = Refusal(TLicenseCheckingResult.lcrNotActivated);
        }

        public void ChangeUserPassword(string email, string code, string password, out TCheckingResultInfo result)
        {
            result = Refusal(TLicenseCheckingResult.lcrNotActivated);
        }

        /// <summary>
        /// Always 0 in this stub, and GetHTMLOffer gives only empty strings.
        /// </summary>
        public int IsHTMLOfferExist()
        {
            return 0;
        }

        public void GetHTMLOffer(out THTMLOffer offer)
        {
            offer = new THTMLOffer
            {
                OfferText = Text(""),
                OfferButtonText = Text(""),
                AdditionalURLText = Text(""),
                AdditionalURL = Text(""),
                OfferLink = Text(""),
                OfferFeature = Text("")
            };
        }

        public InstanceInfo GetInstanceInfo(uint index)
        {
            return new InstanceInfo
            {
                License = LicenseType.ltFree,
                HardwareId = Text(Environment.MachineName),
                Serial = Text(""),
                Email = Text(""),
                EmailValidationUrl = Text(""),
                ExistingPaidSerial = Text("")
            };
        }

        /// <summary>
        /// IsSuccessResult stays 0, and a feature state is listed only for the features named.
        /// </summary>
        private static TCheckingResultInfo Refusal(TLicenseCheckingResult reason, params string[] featureIds)
        {
            return new TCheckingResultInfo
            {
                Result = reason,
                Message = Text(""),
                OfferText = Text(""),
                FeaturesCount = featureIds.Length,
                FeaturesStates = featureIds.Select(id => new FeatureState { licenseStatus = FeatureLicenseStatus.flsNotActivated, pszFeatureId = Text(id) }).ToArray()
            };
        }

        private static ushort[] Text(string text)
        {
            return (text + "\0").Select(c => (ushort)c).ToArray();
        }
    }
}

namespace LicenseServer
{
    public enum LSActivationMode
    {
        lsamGlobalServer,
        lsamNetServer
    }

    public enum LSHandleUseMode
    {
        lhumNotHandle
    }
}
