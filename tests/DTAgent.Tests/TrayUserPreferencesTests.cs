using System;
using DTAgent.App;
using JalraLia.NET.Common.Utils;
using Microsoft.Win32;
using Xunit;

namespace DTAgent.Tests
{
    [Collection("Registry")]
    public class TrayUserPreferencesTests : IDisposable
    {
        private readonly string _previousKey = RegistryHelper.strRegKey;
        private readonly string _key = @"Software\DTAgentTests\" + Guid.NewGuid().ToString("N");

        public TrayUserPreferencesTests()
        {
            RegistryHelper.strRegKey = Registry.CurrentUser.Name + @"\" + _key + @"\";
        }

        public void Dispose()
        {
            RegistryHelper.strRegKey = _previousKey;
            Registry.CurrentUser.DeleteSubKeyTree(_key, false);
        }

        [Fact]
        public void ConfirmationTurnedOffStaysOffAndTheMainProgramsUnmountAllAnswerIsRead()
        {
            var preferences = new TrayUserPreferences();
            Assert.True(preferences.ConfirmExitTray && preferences.ConfirmImageIsInUse && preferences.ConfirmEnableBackupTasks && preferences.ConfirmUnmountAll);

            // What the "do not show again" box does: clear the setting, then save the preferences.
            preferences.ConfirmImageIsInUse.Value = false;
            preferences.Save();
            RegistryHelper.SetValue("GuiNamespace", "AskRemoveVD", 0);
            preferences.Reload();

            Assert.True(preferences.ConfirmExitTray);
            Assert.False(preferences.ConfirmImageIsInUse);
            Assert.True(preferences.ConfirmEnableBackupTasks);
            Assert.False(preferences.ConfirmUnmountAll);
        }
    }
}
