/*
 * Four device types numbered 0 to 3; Fixed, as 0, is the default value.
 */
namespace DotNetCommon.Enums
{
    public enum HDDType
    {
        Fixed = 0,
        Removable = 1,
        Third = 2,
        Fourth = 3
    }
}
