/*
 * Tests settings that are read from and written to the registry through RegistryHelper, each test
 * using a fresh key under HKEY_CURRENT_USER. RegistryKeyTest redirects the static
 * RegistryHelper.strRegKey in its constructor, then restores it and deletes the key in Dispose.
 * Classes in the Registry collection share that static value, so they are put in one collection
 * and do not run at the same time.
 */
using System;
using DotNetCommon.Utils;
using EngineLib;
using JalraLia.NET.Common.Utils;
using Microsoft.Win32;
using Xunit;

namespace DTAgent.Tests
{
    /// <summary>
    /// Points the program's registry key at a key of its own, as the program sets it at start, and
    /// removes it afterwards; the Registry collection keeps such classes from running at once.
    /// </summary>
    public abstract class RegistryKeyTest : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this saves the value that was in
        /// use before the constructor replaces it.
        /// </summary>
        private readonly string _previousKey = RegistryHelper.strRegKey;
        private readonly string _key = @"Software\DTAgentTests\" + Guid.NewGuid().ToString("N");

        protected RegistryKeyTest()
        {
            // Registry.CurrentUser.Name is the hive's full name, so the key becomes the full path
            // of the hive, then the test key, then a trailing backslash.
            RegistryHelper.strRegKey = Registry.CurrentUser.Name + @"\" + _key + @"\";
        }

        public void Dispose()
        {
            RegistryHelper.strRegKey = _previousKey;
            // Passing false means no exception is thrown if the test never created the key.
            Registry.CurrentUser.DeleteSubKeyTree(_key, false);
        }
    }

    [Collection("Registry")]
    public class RegistryTests : RegistryKeyTest
    {
        [Fact]
        public void FolderTheWizardsStoredComesBackWithASeparatorAndUnsetIsDocuments()
        {
            // The folder is stored without a trailing separator and read back with one, while the
            // VHD folder was never set, so it falls back to Documents with exactly one trailing
            // backslash.
            RegistryHelper.SetString(@"GuiNamespace\LastFolders", "Images", @"C:\Img");

            Assert.Equal(@"C:\Img\", Settings.ImagesLastFolder);
            Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments).TrimEnd('\\') + @"\", Settings.VHDLastFolder);
        }

        [Fact]
        public void FoldersOfEarlierVersionsAreImportedWithoutOverwriting()
        {
            // The old values come from the daemon engine's settings. The current key already holds
            // TC, so the import may fill only what is missing.
            ISettings previous = EngineHelper.DaemonEngine.GetSettings();
            previous.SetInt("IsCustomFoldersChecked", @"Config\CustomFolders", 1);
            previous.SetString("Images", @"Config\CustomFolders", @"D:\Old\");
            previous.SetString("TC", @"Config\CustomFolders", @"D:\OldTC\");
            RegistryHelper.SetString(@"GuiNamespace\CustomFolders", "TC", @"E:\Mine\");

            Settings.ImportCustomFoldersSettingsFromPreviousVersions();

            Assert.True(Settings.IsCustomFoldersChecked);
            Assert.Equal(@"D:\Old\", Settings.ImagesCustomFolder);
            Assert.Equal(@"E:\Mine\", Settings.TCCustomFolder);
        }

        [Fact]
        public void ClientIdIsMadeOnceAndKeptForTheInstall()
        {
            // The first call makes a GUID string and stores it, and the second call reads the same
            // value back.
            string id = SenderGoogleAnalytics.GetUniqueIdOfClient();

            Assert.True(Guid.TryParse(id, out _));
            Assert.Equal(id, SenderGoogleAnalytics.GetUniqueIdOfClient());
        }
    }
}
