/*
 * Image type groups numbered 0 to 9 by position, from AllDiscImages to AllInOne.
 */
namespace DotNetCommon.Utils
{
    public enum ImagesType
    {
        AllDiscImages,
        AllMountDiscImages,
        AllDiscImagesExcludeAudio,
        AudioOnly,
        AllImagesAndVhd,
        AllImagesAndVhdAndIscsi,
        BurnEditAvailiableImages,
        BootableImages,
        DtImages,
        AllInOne
    }
}
