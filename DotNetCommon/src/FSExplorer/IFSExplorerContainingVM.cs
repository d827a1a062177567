/*
 * Marks a view model that holds a settable FSExplorerTransportForVM, with property and type named
 * alike.
 */
namespace DotNetCommon.FSExplorer
{
    public interface IFSExplorerContainingVM
    {
        FSExplorerTransportForVM FSExplorerTransportForVM { get; set; }
    }
}
