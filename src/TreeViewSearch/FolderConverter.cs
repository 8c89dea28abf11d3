/*
 * Configures the hierarchy converter for folders: Id and ParentId link them, 0 marks roots, -1
 * marks removal.
 */
namespace TreeViewSearch
{
    using HierarchyConverter;
    using HierarchyConverter.Wpf.Sample.ViewModels;

    public class FolderConverter : ReverseHierarchyConverter<FolderViewModel, int>
    {
        public FolderConverter()
        {
            this.Initialize(f => f.Id, f => f.ParentId, 0, -1);
        }
    }
}
