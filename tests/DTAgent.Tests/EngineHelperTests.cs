/*
 * Tests for EngineHelper's helpers for image paths and kinds, disc types, file-dialog masks and
 * time and size text, plus the GetFileSizeString extension. xUnit builds a new instance for each
 * test, so each test gets its own temp folder: the constructor creates it and Dispose removes it.
 * Only the naming and deletion tests touch that folder; the other tests call the helpers on
 * strings and values alone.
 */
using System;
using System.IO;
using DotNetCommon.Utils;
using EngineLib;
using Xunit;

namespace DTAgent.Tests
{
    public class EngineHelperTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" format gives 32 hex digits without hyphens, so the folder name cannot
        /// clash with another run's.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "EngineHelperTests-" + Guid.NewGuid().ToString("N"));

        public EngineHelperTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // The delete is recursive, so files a test leaves behind do not stop the removal.
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void TakenImageNameGetsTheFirstFreeNumber()
        {
            // The helper splits at '\'; under Mono the part before it is one file name in the temp folder.
            string images = _folder + "/images\\";
            // With NewImage.iso and NewImage(1).iso taken, the first free number for that name is
            // 2.
            File.WriteAllText(images + "NewImage.iso", "");
            File.WriteAllText(images + "NewImage(1).iso", "");

            Assert.Equal(images + "NewImage(2).iso", EngineHelper.CorrectPathAndGetUniqueFileName(images + "NewImage.iso"));
            // A name that already ends in "(1)" also gives "(2)", not "(1)(1)": the count is added
            // to the bare name.
            Assert.Equal(images + "NewImage(2).iso", EngineHelper.CorrectPathAndGetUniqueFileName(images + "NewImage(1).iso"));
            Assert.Equal(images + "Free.iso", EngineHelper.CorrectPathAndGetUniqueFileName(images + "Free.iso"));
            // With the second argument true, the existing name comes back unchanged.
            Assert.Equal(images + "NewImage.iso", EngineHelper.CorrectPathAndGetUniqueFileName(images + "NewImage.iso", true));
        }

        /// <summary>
        /// Runs of backslashes shrink to one, a '/' inside the name is dropped ("Disc/Label"
        /// becomes "DiscLabel"), a leading "\\" network prefix survives, and null gives null.
        /// </summary>
        [Theory]
        [InlineData(@"C:\\images\\\Disc/Label.iso", @"C:\images\DiscLabel.iso")]
        [InlineData(@"\\\server\\share\a.iso", @"\\server\share\a.iso")]
        [InlineData(null, null)]
        public void PathIsCorrectedKeepingANetworkPrefix(string path, string expected)
        {
            Assert.Equal(expected, EngineHelper.CorrectPathAndGetUniqueFileName(path, true));
        }

        [Fact]
        public void NumerationIsRemovedOnlyAtTheEndOfTheName()
        {
            // Only the "(10)" just before the extension goes; the "(1)" in the folder name stays,
            // and a count of two digits is removed too.
            Assert.Equal(@"C:\a(1)\Disc.iso", EngineHelper.GetFileNameWithoutNumerationInBraces(@"C:\a(1)\Disc(10).iso"));
        }

        /// <summary>
        /// A .VHDX file counts as both HDD and VHD, and a .hc file as both HDD and TrueCrypt; null
        /// is none of the kinds.
        /// </summary>
        [Theory]
        [InlineData(@"C:\a\disk.VHDX", true, true, false, false)]
        [InlineData(@"C:\a\secret.hc", true, false, true, false)]
        [InlineData(@"C:\a\disc.Mds", false, false, false, true)]
        [InlineData(null, false, false, false, false)]
        public void ImageKindComesFromTheExtensionInAnyCase(string path, bool hdd, bool vhd, bool trueCrypt, bool discImage)
        {
            Assert.Equal(hdd, EngineHelper.IsHDD(path));
            Assert.Equal(vhd, EngineHelper.IsVHD(path));
            Assert.Equal(trueCrypt, EngineHelper.IsTrueCrypt(path));
            Assert.Equal(discImage, EngineHelper.IsSPTDImage(path));
        }

        /// <summary>
        /// DVD-RAM is rewritable but not a CD; CD-R is a CD but not rewritable.
        /// </summary>
        [Theory]
        [InlineData(DiskType.dtDVDRAM, true, false)]
        [InlineData(DiskType.dtCDR, false, true)]
        public void OnlyRewritableDiscsAreErasableAndOnlyCDsTakeAudio(DiskType diskType, bool rewritable, bool cd)
        {
            Assert.Equal(rewritable, EngineHelper.IsRWDisc(diskType));
            Assert.Equal(cd, EngineHelper.IsCDDisc(diskType));
        }

        [Fact]
        public void FileDialogMasksListTheExtensionsOfTheKind()
        {
            // Each mask is the extension list on both sides of '|', the description|pattern form
            // of a file-dialog filter.
            Assert.Equal("*.mds;*.mdx|*.mds;*.mdx", EngineHelper.GetReadImageMask(ImagesType.DtImages));
            Assert.Equal("*.ape;*.flac;*.wav|*.ape;*.flac;*.wav", EngineHelper.GetReadImageMask(ImagesType.AudioOnly));
            Assert.DoesNotContain("*.wav", EngineHelper.GetReadImageMask(ImagesType.AllDiscImagesExcludeAudio));
            // The trailing ';' checks that another extension follows in the combined mask.
            Assert.Contains("*.iso;", EngineHelper.GetReadImageMask(ImagesType.AllInOne));
            Assert.Contains("*.vhdx;", EngineHelper.GetReadImageMask(ImagesType.AllInOne));
            Assert.Equal("IMG (*.img)|*.img", EngineHelper.GetSingleReadMaskByExtension("img"));
        }

        [Fact]
        public void TimeIsHoursMinutesSeconds()
        {
            // 3725 s is 3600 + 120 + 5, so one hour, two minutes and five seconds, each with two
            // digits.
            Assert.Equal("01:02:05", EngineHelper.FormatTime(3725));
        }

        [Theory]
        [InlineData(1023L, 1023.0, "B")]
        [InlineData(1536L, 1.5, "KB")]
        [InlineData(1125899906842624L, 1024.0, "TB")]
        public void SizeTakesTheLargestUnitKeepingOneOrMore(long size, double value, string unit)
        {
            // "0.##" keeps at most two decimals and no trailing zeros, so 1023.0 gives "1023".
            Assert.Equal(value.ToString("0.##") + " " + unit, size.GetFileSizeString());
        }

        [Fact]
        public void DeletingAnMdsImageTakesItsMdfDataFile()
        {
            string mds = Path.Combine(_folder, "disc.mds");
            string iso = Path.Combine(_folder, "other.iso");
            File.WriteAllText(mds, "");
            File.WriteAllText(Path.ChangeExtension(mds, "mdf"), "");
            File.WriteAllText(iso, "");
            File.WriteAllText(Path.ChangeExtension(iso, "mdf"), "");

            EngineHelper.DeleteImageFile(mds);
            EngineHelper.DeleteImageFile(iso);

            // The .mds took its .mdf with it, while deleting the .iso left its .mdf, so only
            // other.mdf remains.
            Assert.Equal(new[] { Path.ChangeExtension(iso, "mdf") }, Directory.GetFiles(_folder));
        }
    }
}
