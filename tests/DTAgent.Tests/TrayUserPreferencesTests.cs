/*
 * Checks TrayUserPreferences: every confirmation defaults to on, one that is turned off and saved
 * stays off after Reload, and ConfirmUnmountAll follows the value that the main program writes.
 */
using DTAgent.App;
using JalraLia.NET.Common.Utils;
using Xunit;

namespace DTAgent.Tests
{
    [Collection("Registry")]
    public class TrayUserPreferencesTests : RegistryKeyTest
    {
        [Fact]
        public void ConfirmationTurnedOffStaysOffAndTheMainProgramsUnmountAllAnswerIsRead()
        {
            var preferences = new TrayUserPreferences();
            Assert.True(preferences.ConfirmExitTray && preferences.ConfirmImageIsInUse && preferences.ConfirmEnableBackupTasks && preferences.ConfirmUnmountAll);

            // What the "do not show again" box does: clear the setting, then save the preferences.
            preferences.ConfirmImageIsInUse.Value = false;
            preferences.Save();
            // Written straight to the registry, as the main program would write it, so that Reload
            // has to pick it up.
            RegistryHelper.SetValue("GuiNamespace", "AskRemoveVD", 0);
            preferences.Reload();

            Assert.True(preferences.ConfirmExitTray);
            Assert.False(preferences.ConfirmImageIsInUse);
            Assert.True(preferences.ConfirmEnableBackupTasks);
            Assert.False(preferences.ConfirmUnmountAll);
        }
    }
}
