/*
 * Two values starting at 1, so the default zero matches neither MBR nor None.
 */
namespace DotNetCommon.Enums
{
    public enum HDDTD
    {
        MBR = 1,
        None = 2
    }
}
