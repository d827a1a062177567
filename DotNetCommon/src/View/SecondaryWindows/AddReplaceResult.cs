/*
 * Aliases share values: Replace and AlwaysReplace are 0, ReplaceAll and AllAlwaysReplace 1, Leave
 * and LeaveBoth 2, LeaveAll and AllLeaveBoth 3; None is 4.
 */
using DotNetCommon.View.SecondaryWindows;
namespace DotNetCommon.View.SecondaryWindows
{
    public enum AddReplaceResult
    {
        Replace,
        AlwaysReplace = Replace,
        ReplaceAll,
        AllAlwaysReplace = ReplaceAll,
        Leave,
        LeaveBoth = Leave,
        LeaveAll,
        AllLeaveBoth = LeaveAll,
        None,
        Cancelled,
        NotDefined
    }
}
