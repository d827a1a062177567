/*
 * Two USB kinds numbered 1 and 2; the default zero matches neither.
 */
namespace DotNetCommon.Enums
{
    public enum UsbType
    {
        Installation = 1,
        WindowsToGo = 2,
    }
}
