// Stand-in for the maker's shared WPF library (JalraLia.NET.Common): image formats a disc can be saved to.
namespace JalraLia.NET.Engine.Param
{
    public enum ImageType
    {
        MDX,
        MDS,
        ISO,
        APE
    }
}
