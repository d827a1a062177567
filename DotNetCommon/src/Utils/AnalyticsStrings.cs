/*
 * Constant identifiers for analytics reporting: an account id plus category and action name
 * strings. Being const, each value is copied into the calling assembly at compile time, so a
 * changed value reaches callers only after they are rebuilt.
 */
namespace DotNetCommon.Utils
{
    public static class AnalyticsStrings
    {
        public const string ANALYTICS_ID_GOOGLE_ANALYTICS_ACCOUNT = "UA-00000000-0";
        public const string ANALYTICS_ACT_GROUPS_ACTIVATIONS = "GroupsActivations";

        public const string ANALYTICS_CATEGORY_APP = "Application";

        public const string ANALYTICS_CATEGORY_GUI = "GUI";
        public const string ANALYTICS_CATEGORY_OPTION_CHANGES = "OptionChanges";
        public const string ANALYTICS_ACT_WIZARDS = "Wizards";
        public const string ANALYTICS_ACT_WAY = "MountWay";
        public const string ANALYTICS_ACT_TYPE = "MountType";
        public const string ANALYTICS_ACT_SOURCE = "MountSource";
        public const string ANALYTICS_ACT_IMAGE_TYPE = "ImageType";
        public const string ANALYTICS_ACT_THEME = "Theme";

        public const string ANALYTICS_ACT_ALLOW_STAT = "AllowStat";


        public const string ANALYTICS_CATCH = "Catch";
        public const string ANALYTICS_ACT_CATCH_DEVICES = "CatchDevices";

    
    }
}
