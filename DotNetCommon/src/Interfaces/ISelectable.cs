namespace DotNetCommon.Interfaces
{
    /// <summary>
    /// Marks an item that an ISelectableContainer can select, for example by drag selection.
    /// </summary>
    public interface ISelectable
    {
    }
}
