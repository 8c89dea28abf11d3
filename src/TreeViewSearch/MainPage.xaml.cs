namespace TreeViewSearch
{
    using System.Windows.Controls;
    using HierarchyConverter;
    using HierarchyConverter.Wpf.Sample.ViewModels;
    using System.Windows;
    using System.Linq;
    using Telerik.Windows.Controls;
    using Telerik.Windows.Controls.Animation;
    using System;
    using System.Windows.Input;
    using HierarchyConverter.Wpf.Sample;

    public partial class MainPage : UserControl
    {
        private FolderConverter hierarchy;
        private RadContextMenu contextMenu = new RadContextMenu();

        public MainPage()
        {
            // Set before InitializeComponent, so the controls it creates start with animations
            // already off.
            AnimationManager.IsGlobalAnimationEnabled = false;
            this.InitializeComponent();
            // This is the same converter instance the XAML bindings use, so its ItemsSource feeds
            // the tree.
            this.hierarchy = this.Resources["folderHierarchyConverter"] as FolderConverter;
            this.hierarchy.ItemsSource = FolderViewModel.Generate();
            // RadTreeViewItem may handle mouse events itself, so handled presses come here too.
            this.treeView.AddHandler(UIElement.MouseRightButtonDownEvent, new MouseButtonEventHandler(this.OnTreeRightButtonDown), true);
        }

        private void OnTreeRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Handled, so the plug-in's own menu stays closed.
            e.Handled = true;
            ContextMenuBuilder.OpenContextMenu(this.contextMenu, e.OriginalSource as UIElement, e.GetPosition(null));
        }

        private int skipCount;
        private string searchText;

        private void OnSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            // New text starts stepping again from the first match.
            this.skipCount = 0;
            this.searchText = textBox.Text;

            // Filtering follows the checkbox state only at the moment the text changes.
            if (this.filterCheck.IsChecked == true)
            {
                if (string.IsNullOrEmpty(this.searchText))
                {
                    this.hierarchy.Filter = null;
                }
                else
                {
                    // Lowercased once outside the lambda; the match is a case-insensitive prefix,
                    // the same rule the search uses.
                    string lowerSearchText = this.searchText.ToLower();
                    this.hierarchy.Filter = item => item.Name.ToLower().StartsWith(lowerSearchText);
                }
            }
            this.SearchForItem();
        }
        private void SearchForItem()
        {
            if (string.IsNullOrEmpty(this.searchText))
            {
                return;
            }

            searchText = this.searchText.ToLower();

            var matches = this.hierarchy.ItemsSource.Where(item =>
                item.Name.ToLower().StartsWith(searchText));

            // Count and Skip each enumerate the whole source.
            int count = matches.Count();
            // Next stops at the last match.
            this.skipCount = Math.Min(this.skipCount, Math.Max(count - 1, 0));
            var match = matches.Skip(this.skipCount).FirstOrDefault();

            this.searchResults.Text = string.Format(
                 "Found {0} matches, viewing {1}th.",
                 count,
                 this.skipCount + 1);
            
            if (match != null)
            {
                // Using Dispatcher is not generaly recomended, but here is safe.
                this.Dispatcher.BeginInvoke(() =>
                {
                    // Convert FolderViewModel to itemId/path (where to search)
                    string path = this.hierarchy.GetItemIdPath(match);

                    // Expanding first has the tree build the containers along the path, so an
                    // item inside collapsed folders is found and selected too.
                    this.treeView.ExpandItemByPath(path);

                    // Get the RadTreeViewItem from the visual tree (if it has already builded them)
                    var viewItem = this.treeView.GetItemByPath(path);

                    if (viewItem != null)
                    {
                        viewItem.IsSelected = true;
                    }
                });
            }
        }

        private void OnPrevClick(object sender, RoutedEventArgs e)
        {
            // Prev stops at the first match; SearchForItem stops Next at the last.
            this.skipCount = Math.Max(this.skipCount - 1, 0);

            this.SearchForItem();
        }
        private void OnNextClick(object sender, RoutedEventArgs e)
        {
            this.skipCount++;

            this.SearchForItem();
        }

        private void OnGC(object sender, RoutedEventArgs e)
        {
#pragma warning disable 618
            // Repeated passes also reclaim objects released only after their finalizers ran.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.WaitForPendingFinalizers();
#pragma warning restore 618
        }
    }
}
