using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.Utils.PreferencesUtils;

namespace DTAgent.App
{
    /// <summary>
    /// The tray's confirmations, kept in the registry beside the main program's (which also writes
    /// AskRemoveVD, its unmount-all confirmation). A missing value means "ask".
    /// </summary>
    public class TrayUserPreferences
    {
        private const string Key = "GuiNamespace";

        public TrayUserPreferences()
        {
            Reload();
        }

        public BooleanSetting ConfirmExitTray { get; private set; }
        public BooleanSetting ConfirmImageIsInUse { get; private set; }
        public BooleanSetting ConfirmEnableBackupTasks { get; private set; }
        public BooleanSetting ConfirmUnmountAll { get; private set; }

        public void Reload()
        {
            ConfirmExitTray = RegistryHelper.GetValue(Key, "AskExitTray", 1) != 0;
            ConfirmImageIsInUse = RegistryHelper.GetValue(Key, "AskImageIsInUse", 1) != 0;
            ConfirmEnableBackupTasks = RegistryHelper.GetValue(Key, "AskEnableBackupTasks", 1) != 0;
            ConfirmUnmountAll = RegistryHelper.GetValue(Key, "AskRemoveVD", 1) != 0;
        }

        /// <summary>
        /// Called when a "do not show again" box has turned a confirmation off.
        /// </summary>
        public void Save()
        {
            RegistryHelper.SetValue(Key, "AskExitTray", ConfirmExitTray.Value);
            RegistryHelper.SetValue(Key, "AskImageIsInUse", ConfirmImageIsInUse.Value);
            RegistryHelper.SetValue(Key, "AskEnableBackupTasks", ConfirmEnableBackupTasks.Value);
            RegistryHelper.SetValue(Key, "AskRemoveVD", ConfirmUnmountAll.Value);
        }
    }
}
