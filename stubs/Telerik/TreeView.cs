// Stands in for Telerik UI for WPF; a plain replacement of RadTreeView / RadTreeViewItem on WPF's
// TreeView / TreeViewItem, with a settable SelectedItem, a SelectedItems list, a recursive container
// lookup, the item's data (Item) and a Selected event that carries RadRoutedEventArgs.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows
{
    public class RadRoutedEventArgs : RoutedEventArgs
    {
        public RadRoutedEventArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
        }
    }
}

namespace Telerik.Windows.Controls
{
    public class RadTreeView : TreeView
    {
        public static readonly new DependencyProperty SelectedItemProperty = DependencyProperty.Register(
            "SelectedItem", typeof(object), typeof(RadTreeView),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedItemPropertyChanged));

        private readonly ObservableCollection<object> m_selectedItems = new ObservableCollection<object>();

        /// <summary>Raised when one of the tree's items is selected.</summary>
        public event EventHandler<RadRoutedEventArgs> Selected
        {
            add { AddHandler(RadTreeViewItem.SelectedEvent, value); }
            remove { RemoveHandler(RadTreeViewItem.SelectedEvent, value); }
        }

        /// <summary>The selected data item; setting it selects the item's container when it exists.</summary>
        public new object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        /// <summary>The selected items (the tree selects one item at a time).</summary>
        public ObservableCollection<object> SelectedItems
        {
            get { return m_selectedItems; }
        }

        /// <summary>The container of a data item at any depth, among the containers generated so far.</summary>
        public RadTreeViewItem ContainerFromItemRecursive(object item)
        {
            return FindContainer(this, item);
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadTreeViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is RadTreeViewItem;
        }

        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            SetCurrentValue(SelectedItemProperty, e.NewValue);
            m_selectedItems.Clear();
            if (e.NewValue != null)
            {
                m_selectedItems.Add(e.NewValue);
            }
            base.OnSelectedItemChanged(e);
        }

        private static RadTreeViewItem FindContainer(ItemsControl parent, object item)
        {
            var container = parent.ItemContainerGenerator.ContainerFromItem(item) as RadTreeViewItem;
            if (container != null)
            {
                return container;
            }
            foreach (object child in parent.Items)
            {
                var childContainer = parent.ItemContainerGenerator.ContainerFromItem(child) as ItemsControl;
                if (childContainer != null)
                {
                    container = FindContainer(childContainer, item);
                    if (container != null)
                    {
                        return container;
                    }
                }
            }
            return null;
        }

        private static void OnSelectedItemPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tree = (RadTreeView)d;
            object current = ((TreeView)tree).SelectedItem;
            if (Equals(e.NewValue, current))
            {
                return;
            }
            if (e.NewValue != null)
            {
                RadTreeViewItem container = tree.ContainerFromItemRecursive(e.NewValue);
                if (container != null)
                {
                    container.IsSelected = true;
                }
            }
            else if (current != null)
            {
                RadTreeViewItem container = tree.ContainerFromItemRecursive(current);
                if (container != null)
                {
                    container.IsSelected = false;
                }
            }
        }
    }

    public class RadTreeViewItem : TreeViewItem
    {
        /// <summary>Raised (bubbling) when this item becomes selected.</summary>
        public static readonly new RoutedEvent SelectedEvent = EventManager.RegisterRoutedEvent(
            "Selected", RoutingStrategy.Bubble, typeof(EventHandler<RadRoutedEventArgs>), typeof(RadTreeViewItem));

        public new event EventHandler<RadRoutedEventArgs> Selected
        {
            add { AddHandler(SelectedEvent, value); }
            remove { RemoveHandler(SelectedEvent, value); }
        }

        /// <summary>The data item this container shows (the container itself when it is its own item).</summary>
        public object Item
        {
            get
            {
                ItemsControl owner = ItemsControlFromItemContainer(this);
                object item = owner == null ? DependencyProperty.UnsetValue : owner.ItemContainerGenerator.ItemFromContainer(this);
                return item == DependencyProperty.UnsetValue ? DataContext : item;
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadTreeViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is RadTreeViewItem;
        }

        protected override void OnSelected(RoutedEventArgs e)
        {
            base.OnSelected(e);
            RaiseEvent(new RadRoutedEventArgs(SelectedEvent, this));
        }
    }
}
