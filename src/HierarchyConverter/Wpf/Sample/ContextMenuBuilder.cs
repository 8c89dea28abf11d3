/*
 * Builds a context menu by raising a bubbling routed event from the element that was clicked and
 * collecting commands from data contexts along the way. The static constructor registers the event
 * and a class handler for every Control. That handler asks a DataContext that implements
 * IContextMenuProvider for its commands and records each command with that provider as its
 * parameter. OpenContextMenu clears the menu, raises the event, turns each collected command into
 * a menu item, and opens the menu only when it ends up with items.
 */
namespace HierarchyConverter.Wpf.Sample
{
    using System.Collections.Generic;
    using Telerik.Windows;
    using System.Windows.Controls;
    using Telerik.Windows.Controls;
    using System.Windows;
    using System.Collections;
    using System.Windows.Input;

    public delegate void BuildContextMenuEventHandler(object sender, BuildContextMenuEventArgs e);

    public class ContextMenuBuilder
    {
        public static Telerik.Windows.RoutedEvent BuildContextMenu;
        static ContextMenuBuilder()
        {
            BuildContextMenu = Telerik.Windows.EventManager.RegisterRoutedEvent(
                "BuildContextMenu",
                Telerik.Windows.RoutingStrategy.Bubble,
                typeof(BuildContextMenuEventHandler),
                typeof(ContextMenuBuilder));

            // Registering on Control means every control the event bubbles through gets the chance
            // to contribute, without a handler being attached to each instance.
            Telerik.Windows.EventManager.RegisterClassHandler(typeof(Control), BuildContextMenu, new BuildContextMenuEventHandler(OnControlBuildContextMenu));
        }

        private static void OnControlBuildContextMenu(object sender, BuildContextMenuEventArgs e)
        {
            Control control = sender as Control;
            IContextMenuProvider provider = control.DataContext as IContextMenuProvider;
            if (provider != null)
            {
                foreach (var item in provider.ProvideCommands())
                {
                    // If the provider returns the same command twice, the first entry is kept
                    // instead of being overwritten.
                    if (!e.CommandsAndParameters.ContainsKey(item))
                    {
                        e.CommandsAndParameters[item] = provider;
                    }
                }
                // Marking the event handled keeps class handlers further up the tree, which skip
                // handled events by default, from adding their commands, so only the nearest
                // provider fills the menu.
                e.Handled = true;
            }
        }
        
        internal static void OpenContextMenu(RadContextMenu contextMenu, UIElement sourceUIElement, Point p)
        {
            contextMenu.Placement = Telerik.Windows.Controls.PlacementMode.Absolute;
            // A zero-size rectangle at p with Absolute placement puts the menu's corner at the
            // given point.
            contextMenu.PlacementRectangle = new Rect(p, new Size());

            // Clearing first drops the items from the previous opening, since the same menu
            // instance is reused.
            contextMenu.Items.Clear();

            var e = new BuildContextMenuEventArgs(sourceUIElement);

            sourceUIElement.RaiseEvent(e);

            DataTemplate menuItemTemplate = Application.Current.Resources["AppContextMenuItemTemplate"] as DataTemplate;

            foreach (var item in e.CommandsAndParameters)
            {
                var menuItem = new RadMenuItem();
                menuItem.Header = item.Key;
                menuItem.CommandParameter = item.Value;
                menuItem.HeaderTemplate = menuItemTemplate;
                menuItem.Command = item.Key;
                contextMenu.Items.Add(menuItem);
            }

            // With no collected commands the menu stays closed instead of showing as an empty
            // popup.
            contextMenu.IsOpen = contextMenu.HasItems;
        }
    }

    public class BuildContextMenuEventArgs : RadRoutedEventArgs
    {
        
        public BuildContextMenuEventArgs(object source)
            : base(ContextMenuBuilder.BuildContextMenu, source)
        {
            CommandsAndParameters = new Dictionary<ICommand, object>();
        }

        private IDictionary<ICommand, object> commandsAndParameters;
        public IDictionary<ICommand, object> CommandsAndParameters
        {
            get
            {
                return this.commandsAndParameters;
            }
            set
            {
                this.commandsAndParameters = value;
            }
        }
    }
}
