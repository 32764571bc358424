namespace SelsaRen.Monitor.Wpf.Dialogs
{
    using SelsaRen.Monitor.Wpf.ViewModels;
    using SelsaRen.Monitor.Wpf.Views.Data;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Input;
    using Telerik.Windows;
    using Telerik.Windows.Controls;
    using SelsaRen.Monitor.Wpf.Helpers;
    using SelsaRen.Monitor.Wpf.Controls;
    using System;

    public partial class ServerGroupsDialog : RadWindow
    {
        /// <summary>
        /// Set just before a drag starts from a tree item; Drop moves items only while it is true
        /// and then clears it, and the end of the drag clears it too.
        /// </summary>
        private bool shouldDrop;

        static ServerGroupsDialog()
        {
            // Class handlers apply to every RadTreeViewItem in the application, not only to this
            // dialog's tree.
            EventManager.RegisterClassHandler(typeof(RadTreeViewItem), Mouse.MouseDownEvent, new MouseButtonEventHandler(OnTreeViewItemMouseDown));
        }

        public ServerGroupsDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Disables wrapping and automatic width calculation of the group name text block
        /// </summary>
        private void axRenamingTextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            axRenamingTextBlock textBlock = sender as axRenamingTextBlock;
            textBlock.Wrap = TextWrapping.NoWrap;
            // NaN lets the text block size itself to the group name instead of using a calculated
            // width.
            textBlock.CalculatedWidth = Double.NaN;
        }

        /// <summary>
        /// Occurs when text block is clicked; switches the selected group name into edit mode
        /// </summary>
        private void axRenamingTextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            axRenamingTextBlock textBlock = sender as axRenamingTextBlock;
            // The root group can never be renamed; the check is by displayed text, so any item
            // showing exactly this name is excluded too.
            if (textBlock.Text == "All instances")
            {
                return;
            }
            else 
            {
                ServerGroupingViewModel dataContext = DataContext as ServerGroupingViewModel;
                // Edit mode starts only when the clicked text equals the selected group's name.
                if (textBlock.Text == dataContext.SelectedGroup.GroupName)
                {
                    textBlock.IsInEditMode = true;
                }
            }
        }

        /// <summary>
        /// Occurs when ENTER key is pressed during group name editing
        /// </summary>
        private void axRenamingTextBlock_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                axRenamingTextBlock textBlock = sender as axRenamingTextBlock;
                // Empty names and unchanged names are never sent to the view model; LostFocus
                // applies the same rule.
                if (textBlock.Text != String.Empty && textBlock.Text != textBlock.OldText)
                {
                    ServerGroupingViewModel dataContext = DataContext as ServerGroupingViewModel;
                    dataContext.UpdateGroupName(textBlock.Text);
                }
            }
        }

        /// <summary>
        /// Occurs when focus is lost during group name editing
        /// </summary>
        private void axRenamingTextBlock_LostFocus(object sender, RoutedEventArgs e)
        {
            axRenamingTextBlock textBlock = sender as axRenamingTextBlock;
            if (textBlock.Text != String.Empty && textBlock.Text != textBlock.OldText)
            {
                ServerGroupingViewModel dataContext = DataContext as ServerGroupingViewModel;
                dataContext.UpdateGroupName(textBlock.Text);
            }
        }

        /// <summary>
        /// Occurs when mouse moves while pressing left button on a group within Hierarchy RadTreeView
        /// </summary>
        private void RadTreeViewItem_MouseMove(object sender, MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // A press that starts on a Thumb, such as a scroll bar's, never starts a drag; the
            // type is matched by its full name string.
            if (e.LeftButton == MouseButtonState.Pressed && !(e.OriginalSource.GetType().ToString() == "System.Windows.Controls.Primitives.Thumb"))
            {
                RadTreeViewItem sourceTreeViewItem = sender as RadTreeViewItem;
                HierarchyItem item = sourceTreeViewItem.Item as HierarchyItem;

                // No drag starts while "All instances" is among the selected items, so the root
                // cannot be moved.
                if (hierarchyTreeView.SelectedItems != null && hierarchyTreeView.SelectedItems.Count(element => (element as HierarchyItem).Header == "All instances") == 0)
                {
                    //Enable dropping on all groups in hierarchy
                    SetAllToAllowDrop();

                    // A group's own descendants are closed as targets so it cannot be dropped
                    // inside its own subtree; servers have no children to close.
                    if (!(item is ServerHierarchyItem))
                    {
                        //Forbid dropping on children of dragged group
                        ForbidDroppingOnChildren(item.ChildItems);
                    }

                    // The dragged item itself is never a drop target.
                    sourceTreeViewItem.AllowDrop = false;
                    shouldDrop = true;
                    // DoDragDrop blocks until the drop finishes or is canceled, so Drop runs
                    // before the lines below.
                    DragDrop.DoDragDrop(sourceTreeViewItem, hierarchyTreeView.SelectedItems, DragDropEffects.Move);
                    // A drag canceled without a drop allows no later drop either.
                    shouldDrop = false;

                    //Forbid dropping on all groups in hierarchy
                    foreach (HierarchyItem item1 in hierarchyTreeView.Items)
                    {
                        // Resets AllowDrop on top-level containers only; nested containers keep
                        // the values set before the drag.
                        RadTreeViewItem allItems = hierarchyTreeView.ContainerFromItemRecursive(item1);
                        allItems.AllowDrop = false;
                    }
                }
            }
        }

        /// <summary>
        /// Occurs when dragged group is dropped on valid drop target
        /// </summary>
        private void RadTreeViewItem_Drop(object sender, DragEventArgs e)
        {
            // Drops that did not begin with a drag from this tree are ignored.
            if (shouldDrop)
            {
                RadTreeViewItem treeViewItemDropTarget = sender as RadTreeViewItem;
                HierarchyItem dropTarget = (HierarchyItem)treeViewItemDropTarget.Item;

                // Servers cannot hold items, so dropping onto a server changes nothing; only the
                // single SelectedItem is passed on, although the drag data is SelectedItems.
                if (!(dropTarget is ServerHierarchyItem) && hierarchyTreeView.SelectedItem != null)
                {
                    ServerGroupingViewModel model = DataContext as ServerGroupingViewModel;
                    HierarchyItem selected = hierarchyTreeView.SelectedItem as HierarchyItem;
                    model.AddItemToHierarchyItem(dropTarget, selected, true);
                }
                // Cleared even when nothing moved, so a later drop needs a new drag.
                shouldDrop = false;
            }
        }

        /// <summary>
        /// Right-click selects the item first, which lets Selected attach the server context menu;
        /// Handled stops later MouseDown handlers on the route.
        /// </summary>
        public static void OnTreeViewItemMouseDown(object sender, MouseButtonEventArgs e)
        {
            RadTreeViewItem treeViewItem = sender as RadTreeViewItem;

            if (e.RightButton == MouseButtonState.Pressed)
            {
                treeViewItem.IsSelected = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Occurs when a RadTreeViewItem is selected
        /// Sets the context menu for a selected server item
        /// </summary>
        private void RadTreeViewItem_Selected(object sender, RadRoutedEventArgs e)
        {
            RadTreeViewItem rtvi = sender as RadTreeViewItem;
            // Only server items get the "Move to group..." menu here, and it is rebuilt on every
            // selection.
            if (rtvi.Item is ServerHierarchyItem)
            {
                SetContextMenuForTreeViewItem(rtvi);
            }
        }

        /// <summary>
        /// Adds AllowDrop = True for all groups in Hierarchy
        /// </summary>
        /// <param name="hierarchy">Collection of groups which will be set to AllowDrop</param>
        public void SetAllToAllowDrop(ThreadSafeObservableCollection<HierarchyItem> hierarchy = null)
        {
            // With no argument the walk starts from a copy of the top-level items; recursive calls
            // pass each group's ChildItems.
            ThreadSafeObservableCollection<HierarchyItem> innerHierarchy = hierarchy != null ? hierarchy : new ThreadSafeObservableCollection<HierarchyItem>(hierarchyTreeView.Items.Cast<HierarchyItem>());
            foreach (HierarchyItem item in innerHierarchy)
            {
                RadTreeViewItem rtvi = hierarchyTreeView.ContainerFromItemRecursive(item);
                // Items under a collapsed group may have no container yet.
                if (rtvi != null)
                    rtvi.AllowDrop = true;

                if (item.ChildItems.Count != 0)
                {
                    SetAllToAllowDrop(item.ChildItems);
                }
            }
        }

        /// <summary>
        /// Sets AllowDrop = False for all children under target group in Hierarchy
        /// </summary>
        /// <param name="hierarchy">A target group under which to forbid dropping</param>
        public void ForbidDroppingOnChildren(ThreadSafeObservableCollection<HierarchyItem> hierarchy)
        {
            // Recurses through every level below the given collection, so the whole subtree is
            // closed.
            foreach (HierarchyItem item in hierarchy)
            {
                RadTreeViewItem rtvi = hierarchyTreeView.ContainerFromItemRecursive(item);
                if (rtvi != null)
                    rtvi.AllowDrop = false;
                if (item.ChildItems.Count != 0)
                {
                    ForbidDroppingOnChildren(item.ChildItems);
                }
            }
        }

        /// <summary>
        /// Sets ContextMenu for target RadTreeViewItem
        /// </summary>
        /// <param name="item">RadTreeViewItem for which to set ContextMenu</param>
        public void SetContextMenuForTreeViewItem(RadTreeViewItem item)
        {
            // Menu and item share the dialog's DataContext so the bindings below resolve against
            // the same view model.
            RadContextMenu contextMenu = new RadContextMenu();
            contextMenu.DataContext = DataContext;
            RadMenuItem moveTo = new RadMenuItem();
            moveTo.Header = "Move to group...";
            moveTo.DataContext = DataContext;

            // The template is looked up in application resources; a missing key leaves
            // ItemTemplate null.
            moveTo.ItemTemplate = App.Current.Resources["ContextMenuGroupsListItemTemplate"] as DataTemplate;
            Binding menuItemsListBinding = new Binding()
            {
                NotifyOnSourceUpdated = true,
                Path = new PropertyPath("GroupsListForContextMenu")
            };

            // The submenu lists the groups the view model exposes; IsEnabled follows
            // IsContextMenuEnabled.
            moveTo.SetBinding(RadMenuItem.ItemsSourceProperty, menuItemsListBinding);
            Binding menuBinding = new Binding()
            {
                NotifyOnSourceUpdated = true,
                Path = new PropertyPath("IsContextMenuEnabled")
            };

            moveTo.SetBinding(RadMenuItem.IsEnabledProperty, menuBinding);
            contextMenu.Items.Add(moveTo);
            RadContextMenu.SetContextMenu(item, contextMenu);
        }
    }
}
