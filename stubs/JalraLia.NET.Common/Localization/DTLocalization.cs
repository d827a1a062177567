// Stand-in for the maker's shared WPF library (JalraLia.NET.Common): string lookup by id through the installed translation provider.
namespace JalraLia.NET.Common.Localization
{
    public static class DTLocalization
    {
        public enum ID
        {
            IDS_PREPARING_FILES = 1,
            IDS_WAITING_FOR_CONFIRMATION,
            IDS_TRANSFERING_FILES,
            IDS_FILE_TRANSFERED,
            IDS_FILE_RECEIVED,
            IDS_SMB_NOTIFY_TITLE,
            IDS_BACKUP_TASK_NOTIFYCATION,
            IDS_SENT,
            IDS_ERR_COPY_FILE_EXISTS_SKIP,
            IDS_DT_FT_WR_FILE_IS_DIRECTORY,
            IDS_ERR_DEVICE_DESKTOP_NO_SPACE_FILES,
            IDS_TASK_TRANSFFERED_FILES_RECEIVE,
            IDS_TASK_TRANSFFERED_FILES_SEND
        }

        public enum ELocalString
        {
            IDD_ACTIVATION_BUY_NOW = 1,
            IDD_ACTIVATION_ENJOYED_TRIAL_LITE,
            IDD_ACTIVATION_YOU_NEED_BUY,
            IDD_ACTIVATION_GETFULLVERSION_LITE,
            IDD_ACTIVATION_USE_20DISCOUNT
        }

        public static string GetString(int id)
        {
            return TranslationManager.Instance.Translate(id);
        }

        // One provider serves every string, so the flag does not change the lookup.
        public static string GetString(int id, bool engineString)
        {
            return GetString(id);
        }

        public static string GetString(uint id)
        {
            return GetString((int)id);
        }

        public static string GetString(System.Enum id)
        {
            return GetString(System.Convert.ToInt32(id));
        }
    }
}
