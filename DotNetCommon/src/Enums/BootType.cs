/*
 * Four boot types numbered from 1, so the default zero value matches none of them.
 */
namespace DotNetCommon.Enums
{
    public enum BootType
    {
        MBRBIOS = 1,
        MBRUEFIBIOS = 2,
        MBRUEFI = 3,
        GPTUEFI = 4
    }
}
