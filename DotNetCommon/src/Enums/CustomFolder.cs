/*
 * Four folder kinds with implicit values 0 to 3, from Images through VirtualBurner.
 */
namespace DotNetCommon.Enums
{
    public enum CustomFolder
    {
        Images,
        VHD,
        TC,
        VirtualBurner
    }
}
