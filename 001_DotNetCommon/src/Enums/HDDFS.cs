namespace DotNetCommon.Enums
{
    /// <summary>
    /// Numbering starts at 1, so 0 is not a defined file system.
    /// </summary>
    public enum HDDFS
    {
        FAT32 = 1,
        NTFS = 2
    }
}
