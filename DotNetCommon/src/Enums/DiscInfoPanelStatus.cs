/*
 * Seven panel states numbered 0 to 6 by position; NoDisc, as 0, is the default.
 */
namespace DotNetCommon.Enums
{
    public enum DiscInfoPanelStatus
    {
        NoDisc,
        UsedSpaceShow,
        EmptyDiscShow,
        FinalizedShow,
        PlannedShow,
        ExceededSpaceShow,
        CustomShow
    }
}
