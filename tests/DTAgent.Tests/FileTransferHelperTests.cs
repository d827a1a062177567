/*
 * Checks that FileTransferHelper.GetErrorText gives only the cancel text for a user abort, and for
 * any other error gives the device name, a colon, generic text and the error number.
 */
using DotNetCommon.Utils.FileTransfer;
using FileTransfer;
using Xunit;

namespace DTAgent.Tests
{
    public class FileTransferHelperTests
    {
        [Theory]
        [InlineData(DTError.ER_USER_ABORTED, "", false, "#1201")]
        [InlineData((DTError)112, "Phone", false, "Phone: #4579 112")]
        public void ErrorTextIsCancelledOrGenericWithCodeAfterTheDevice(DTError error, string device, bool isSender, string expected)
        {
            Assert.Equal(expected, FileTransferHelper.GetErrorText(error, device, isSender));
        }
    }
}
