/*
 * Schedule units from Minute (0) to Month (4), in rising order of length.
 */
namespace DotNetCommon.Enums
{
public enum ScheduleTimeUnits
{
    Minute = 0, Hour = 1, Day = 2, Week = 3, Month = 4
}
}
