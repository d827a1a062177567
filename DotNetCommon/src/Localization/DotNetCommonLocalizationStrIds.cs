namespace DotNetCommon.Localization
{
    /// <summary>
    /// Translation ids of this library's own messages; a member is cast to int and passed on.
    /// </summary>
    public enum DotNetCommonLocalizationStrIds
    {
        RSH_STR_NOT_ENOUGH_SPACE = 101,
        RSH_STR_SELECT_ANOTHER_DESTINATION,
        RSH_STR_FAT32_FILE_TOO_BIG,
        RSH_STR_INVALID_LABEL
    }
}
