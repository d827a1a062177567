/*
 * Internal erase choice: quick and full flags plus a read-only EraseDiskType.
 */
using EngineLib;

namespace DotNetCommon.Interfaces
{
    internal interface IEraseMode
    {
        bool IsQuickErase { get; set; }
        bool IsFullErase { get; set; }
        EraseDiskType CurrentEraseType { get; }
    }
}
