/*
 * Exercises FolderConverter over folders from FolderViewModel.Generate(), reading the tree only
 * through Convert, as bindings would. Shown walks the live collections to list every folder
 * reachable from the roots. The tests cover nesting, GetItemIdPath, filtering, AddChild and
 * Remove.
 */
namespace TreeViewSearch.Tests
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Threading;
    using HierarchyConverter.Wpf.Sample.ViewModels;
    using Xunit;

    /// <summary>
    /// The jobs of MainPage as it joins FolderConverter and FolderViewModel.Generate(); one class,
    /// since FolderViewModel counts ids in static fields.
    /// </summary>
    public class FolderConverterTests
    {
        [Fact]
        public void TreeNestsEveryGeneratedFolderUnderItsParent()
        {
            FolderConverter converter = new FolderConverter();
            // MainPage's bindings ask for the roots before it sets ItemsSource.
            IList<FolderViewModel> roots = Children(converter, null);
            converter.ItemsSource = FolderViewModel.Generate();

            Assert.Equal(200, roots.Count);
            Assert.All(roots, folder => Assert.Equal(0, folder.ParentId));
            // First throws unless the last folder's ParentId names another folder, so the test
            // needs that folder to be nested.
            FolderViewModel parent = converter.ItemsSource.First(folder => folder.Id == converter.ItemsSource.Last().ParentId);
            // Children keep the order of ItemsSource, since Fill adds them while walking the flat
            // list.
            Assert.Equal(converter.ItemsSource.Where(folder => folder.ParentId == parent.Id), Children(converter, parent));
            // Convert caches one collection per folder, so repeated calls return the same
            // instance.
            Assert.Same(Children(converter, parent), Children(converter, parent));
            Assert.Equal(1999, Shown(converter).Count);
        }

        [Fact]
        public void SearchPathLeadsThroughTheTreeToTheFolder()
        {
            FolderConverter converter = NewConverter();
            FolderViewModel nested = converter.ItemsSource.Last();

            string[] path = converter.GetItemIdPath(nested).Split('\\');

            Assert.True(path.Length > 1);
            FolderViewModel step = null;
            foreach (string name in path)
            {
                // Starting from null gives the roots, and Single also requires each name to be
                // unique among its siblings.
                step = Children(converter, step).Single(folder => folder.ToString() == name);
            }
            Assert.Same(nested, step);
        }

        [Fact]
        public void FilterShowsMatchesAndTheirAncestorsOnly()
        {
            FolderConverter converter = NewConverter();
            converter.Filter = folder => folder.Name.ToLower().StartsWith("sales");

            List<FolderViewModel> shown = Shown(converter);

            // Checks that every folder the filter matches is reachable from the roots.
            Assert.Subset(new HashSet<FolderViewModel>(shown), new HashSet<FolderViewModel>(converter.ItemsSource.Where(converter.Filter)));
            // A shown folder that fails the filter is there only as an ancestor, so it has a
            // visible child.
            Assert.All(shown.Where(folder => !converter.Filter(folder)), folder => Assert.NotEmpty(Children(converter, folder)));
            converter.Filter = null;
            Assert.Equal(1999, Shown(converter).Count);
        }

        [Fact]
        public void AddNewItemJoinsTheFolderAndGetsAnIdWhenEditEnds()
        {
            FolderConverter converter = NewConverter();
            FolderViewModel folder = converter.ItemsSource.Last();
            // Creating this collection first lets OnChildrenChanged catch an item added to it and
            // record this folder as its parent.
            Children(converter, folder);

            FolderViewModel.AddChild.Execute(folder);

            FolderViewModel added = Children(converter, folder).Last();
            Assert.Equal("New Item", added.Name);
            Assert.True(added.IsInEditMode);
            Assert.True(folder.IsExpanded);
            Assert.Contains(added, converter.ItemsSource);
            // The path runs through this folder because ParentIdOf prefers the recorded parent
            // over the item's own ParentId.
            Assert.Equal(converter.GetItemIdPath(folder) + "\\" + added, converter.GetItemIdPath(added));
            converter.Filter = null;
            Assert.Contains(added, Children(converter, folder));

            added.IsInEditMode = false;
            DispatcherFrame frame = new DispatcherFrame();
            // Attached after edit mode ends, so only a change raised later, while the frame pumps
            // the dispatcher, stops it.
            added.PropertyChanged += (sender, e) => frame.Continue = false;
            Dispatcher.PushFrame(frame);
            Assert.Equal(2001, added.Id);
        }

        [Fact]
        public void UnloadRemovesTheFolderAndNothingElseDoes()
        {
            FolderConverter converter = NewConverter();
            IList<FolderViewModel> roots = Children(converter, null);
            FolderViewModel root = roots.First();
            FolderViewModel nested = converter.ItemsSource.Last();
            FolderViewModel parent = converter.ItemsSource.First(folder => folder.Id == nested.ParentId);
            IList<FolderViewModel> siblings = Children(converter, parent);

            // Any PropertyChanged these raise reaches OnItemPropertyChanged, which removes nothing
            // while ParentId is not -1.
            root.IsExpanded = true;
            root.Name = "Renamed";
            Assert.Contains(root, roots);

            FolderViewModel.Remove.Execute(root);
            FolderViewModel.Remove.Execute(nested);

            Assert.DoesNotContain(root, roots);
            Assert.DoesNotContain(nested, siblings);
            Assert.DoesNotContain(root, converter.ItemsSource);
            Assert.DoesNotContain(nested, converter.ItemsSource);
        }

        private static FolderConverter NewConverter()
        {
            FolderConverter converter = new FolderConverter();
            converter.ItemsSource = FolderViewModel.Generate();
            return converter;
        }

        private static IList<FolderViewModel> Children(FolderConverter converter, FolderViewModel folder)
        {
            // Convert ignores target type, parameter and culture, so nulls suffice here.
            return (IList<FolderViewModel>)converter.Convert(folder, null, null, null);
        }

        private static List<FolderViewModel> Shown(FolderConverter converter)
        {
            List<FolderViewModel> shown = new List<FolderViewModel>();
            // Starting at -1 fetches the roots, and the bound is reread on each pass, so appended
            // folders are expanded in turn, breadth first.
            for (int i = -1; i < shown.Count; i++)
            {
                shown.AddRange(Children(converter, i < 0 ? null : shown[i]));
            }
            return shown;
        }
    }
}
