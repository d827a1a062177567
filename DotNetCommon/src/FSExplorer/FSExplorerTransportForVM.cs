namespace DotNetCommon.FSExplorer
{
    /// <summary>
    /// Lets a view model reach the tree view it feeds and see whether loads are still running.
    /// </summary>
    public class FSExplorerTransportForVM
    {
        public FSExplorerTreeView FSExplorerTreeView { get; set; }

        public int NumOfRefreshThreads { get; set; }
    }
}
