using System.Windows.Controls.Primitives;

namespace DotNetCommon.View.Controls
{
    /// <summary>
    /// The expand/collapse toggle of a tree list row; a press on it is not the start of a drag
    /// selection.
    /// </summary>
    public class TreeListViewExpander : ToggleButton
    {
    }
}
