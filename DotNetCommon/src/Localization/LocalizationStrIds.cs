namespace DotNetCommon.Localization
{
    /// <summary>
    /// Translation ids of the general texts; a member is cast to int and passed to the translator.
    /// </summary>
    public enum LocalizationStrIds
    {
        TSL_STR_DATA_PROJECT_EXCEEDED_THE_DISC_SPACE = 1,
        TSL_STR_FORMAT_MESSAGE,
        TSL_STR_TXT_MYDOCUMENTFOLDER,
        TSL_STR_INVALID_ADD_IMG_TO_IC_NAME
    }
}
