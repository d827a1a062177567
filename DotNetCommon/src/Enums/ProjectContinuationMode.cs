/*
 * New is 0 and therefore the default; NotDefined is 2, not the default.
 */
namespace DotNetCommon.Enums
{
    public enum ProjectContinuationMode
    {
        New,
        Continue,
        NotDefined,
    }
}
