/*
 * Fourteen sort keys with explicit values 0 to 13, one per key; Name, as 0, is the default.
 */
namespace DotNetCommon.Enums
{
    public enum SortBy
    {
        Name = 0,
        Size = 1,
        nSize = 2,
        Format = 3,
        Path = 4,
        ImagePath = 5,
        State = 6,
        LMT = 7,
        Port = 8,
        Status = 9,
        Source = 10,
        Destination = 11,
        StartDateTime = 12,
        Frequency = 13
    }
}
