/*
 * MB is 2 and GB is 3; no member has 0, so the default value names no unit.
 */
namespace DotNetCommon.Enums
{
    public enum SizeMeasurement
    {
        MB = 2, GB = 3
    }
}
