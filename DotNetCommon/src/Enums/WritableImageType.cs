/*
 * Two writable image formats: MDX as 0, the default, and MDS as 1.
 */
namespace DotNetCommon.Enums
{
    public enum WritableImageType
    {
        MDX = 0, MDS = 1
    }
}
