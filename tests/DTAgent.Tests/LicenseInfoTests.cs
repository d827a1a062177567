using System.Linq;
using DotNetCommon.License;
using DotNetCommon.Utils;
using EngineLib;
using Xunit;

namespace DTAgent.Tests
{
    public class LicenseInfoTests
    {
        private static ushort[] Text(string text)
        {
            return (text + "\0").Select(c => (ushort)c).ToArray();
        }

        [Fact]
        public void RefusedCheckAndActivationAreNeverClean()
        {
            var licenseInfo = new LicenseInfo();

            EngineHelper.DaemonEngine.CheckActivation(0, 1, out TCheckingResultInfo checkResult);
            licenseInfo.GetLicenseInfo(checkResult);
            Assert.False(licenseInfo.IsCheckActivationClean());

            EngineHelper.DaemonEngine.ActivateLicense(LicenseType.ltPaid, "0123456789ABCDEF0123456789ABCDEF", "a@b.example", out TCheckingResultInfo activateResult);
            licenseInfo.GetLicenseInfo(activateResult);
            Assert.False(licenseInfo.IsCheckActivationClean());
            Assert.Equal(0, licenseInfo.IsSuccessResult);
        }

        [Fact]
        public void OfferTextWithoutAnEngineOfferLeavesTheButtonEmpty()
        {
            var result = new TCheckingResultInfo
            {
                Result = TLicenseCheckingResult.lcrSuccess,
                Message = Text("checked"),
                OfferText = Text("<p>offer</p>")
            };
            var licenseInfo = new LicenseInfo();

            licenseInfo.GetLicenseInfo(result);

            Assert.True(licenseInfo.IsCheckActivationClean());
            Assert.Equal("checked", licenseInfo.Message);
            Assert.Equal("<p>offer</p>", licenseInfo.OfferHtml);
            Assert.Equal("", licenseInfo.BuyButtonText);
            Assert.Equal("", licenseInfo.BuyButtonUrl);
        }
    }
}
