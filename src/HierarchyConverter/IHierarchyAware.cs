namespace HierarchyConverter
{
    /// <summary>
    /// An item that wants the collection of its children that ReverseHierarchyConverter hands
    /// out for it.
    /// </summary>
    public interface IHierarchyAware
    {
        void SetChildren(System.Collections.IEnumerable children, object converter);
    }
}
