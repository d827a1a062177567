namespace DotNetCommon.Properties
{
    /// <summary>
    /// The per-user settings UserPreferences loads and saves.
    /// </summary>
    internal sealed partial class Settings : System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [System.Configuration.UserScopedSetting]
        public System.Uri CurrentThemeUri
        {
            get { return (System.Uri)this["CurrentThemeUri"]; }
            set { this["CurrentThemeUri"] = value; }
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("True")]
        public bool ConfirmDeleteInvalidImages
        {
            get { return (bool)this["ConfirmDeleteInvalidImages"]; }
            set { this["ConfirmDeleteInvalidImages"] = value; }
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("True")]
        public bool ConfirmUnmountAll
        {
            get { return (bool)this["ConfirmUnmountAll"]; }
            set { this["ConfirmUnmountAll"] = value; }
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("True")]
        public bool ConfirmExit
        {
            get { return (bool)this["ConfirmExit"]; }
            set { this["ConfirmExit"] = value; }
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("True")]
        public bool ConfirmDeleteImage
        {
            get { return (bool)this["ConfirmDeleteImage"]; }
            set { this["ConfirmDeleteImage"] = value; }
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("True")]
        public bool ConfirmEnableBackupTasks
        {
            get { return (bool)this["ConfirmEnableBackupTasks"]; }
            set { this["ConfirmEnableBackupTasks"] = value; }
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("True")]
        public bool ConfirmRemoveBackupTasks
        {
            get { return (bool)this["ConfirmRemoveBackupTasks"]; }
            set { this["ConfirmRemoveBackupTasks"] = value; }
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("True")]
        public bool ConfirmStartBackupTasks
        {
            get { return (bool)this["ConfirmStartBackupTasks"]; }
            set { this["ConfirmStartBackupTasks"] = value; }
        }
    }
}
