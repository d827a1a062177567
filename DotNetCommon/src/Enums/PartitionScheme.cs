/*
 * MBR and GPT numbered 1 and 2; the default zero matches neither scheme.
 */
namespace DotNetCommon.Enums
{
    public enum PartitionScheme
    {
        MBR = 1, GPT = 2
    }
}
