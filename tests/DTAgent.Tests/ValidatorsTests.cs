/*
 * Checks the return codes of the Validators path, label and number checks, where 0 means valid and
 * any other number names the error.
 */
using DotNetCommon.Utils;
using Xunit;

namespace DTAgent.Tests
{
    public class ValidatorsTests
    {
        /// <summary>
        /// Paths with a drive and with a UNC share pass. A relative path and a path that ends in a
        /// separator both fail with the same code.
        /// </summary>
        [Theory]
        [InlineData(@"C:\images\disc.iso", 0)]
        [InlineData(@"\\server\share\disc.iso", 0)]
        [InlineData(@"images\disc.iso", 8511)]
        [InlineData(@"C:\images/", 8511)]
        public void DestinationNeedsADriveOrShareAndAFileName(string path, int expected)
        {
            Assert.Equal(expected, Validators.ValidateDestinationImagePath(path));
        }

        [Fact]
        public void AnExistingImageMustBeThere()
        {
            // Assumes that this path does not exist on the test machine.
            Assert.Equal(8725, Validators.ValidateExistingImagePath(@"C:\images\missing.iso"));
        }

        [Theory]
        [InlineData(null, 0)]
        [InlineData("a.b", 104)]
        public void VolumeLabelRefusesWindowsReservedCharacters(string label, int expected)
        {
            Assert.Equal(expected, Validators.ValidateVHDLabel(label));
        }

        [Theory]
        [InlineData(@"  C:\\images\\disc.iso ", true, @"C:\images\disc.iso")]
        [InlineData(null, false, "")]
        public void ImagePathIsTrimmedAndCollapsedAndMustBeRooted(string path, bool valid, string expected)
        {
            Assert.Equal(valid, Validators.ValidateImagePath(path, out string validPath));
            Assert.Equal(expected, validPath);
        }

        [Theory]
        [InlineData("0", true)]
        [InlineData("-1", false)]
        public void NumericMeansDigitsOnly(string text, bool expected)
        {
            Assert.Equal(expected, Validators.NumericRegex.IsMatch(text));
        }
    }
}
