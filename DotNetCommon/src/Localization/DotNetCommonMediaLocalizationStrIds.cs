namespace DotNetCommon.Localization
{
    /// <summary>
    /// Translation ids of this library's media texts; a member is cast to int and passed on.
    /// </summary>
    public enum DotNetCommonMediaLocalizationStrIds
    {
        RSH_STR_NEWWRITABLE = 201
    }
}
