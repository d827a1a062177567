namespace DotNetCommon.Enums
{
    /// <summary>
    /// FAT32 and NTFS are the file systems; ctDEF (0) makes none and takes the content as it is.
    /// </summary>
    public enum HDDFS
    {
        ctDEF = 0,
        FAT32 = 1,
        NTFS = 2
    }
}
