using System.Linq;
using DotNetCommon.License;
using DotNetCommon.Utils;
using EngineLib;
using Xunit;

namespace DTAgent.Tests
{
    public class LicenseInfoTests
    {
        [Fact]
        public void OnlyASuccessfulCheckIsCleanAndItsOfferTextReachesTheOfferPage()
        {
            var licenseInfo = new LicenseInfo();

            // Only lcrSuccess counts as clean, and the engine's answer to this check is expected
            // to be another result.
            EngineHelper.DaemonEngine.CheckActivation(0, 1, out TCheckingResultInfo checkResult);
            licenseInfo.GetLicenseInfo(checkResult);
            Assert.False(licenseInfo.IsCheckActivationClean());

            // OfferText holds UTF-16 code units ended by '\0', and the terminator is cut from
            // OfferHtml.
            ushort[] offer = "<p>offer</p>\0".Select(c => (ushort)c).ToArray();
            licenseInfo.GetLicenseInfo(new TCheckingResultInfo { Result = TLicenseCheckingResult.lcrSuccess, OfferText = offer });
            Assert.True(licenseInfo.IsCheckActivationClean());
            Assert.Equal("<p>offer</p>", licenseInfo.OfferHtml);
        }
    }
}
