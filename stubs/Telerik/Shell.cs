// Stands in for Telerik UI for WPF; a plain replacement of the shell controls the main window uses:
// ribbon (on TabControl/TabItem, groups on a GroupBox, buttons on Button), tabs (on TabControl/TabItem)
// and docking (split containers docked around a document host in a DockPanel, pane groups on
// TabControl, panes on TabItem).
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Telerik.Windows.Controls.Docking;

namespace Telerik.Windows.Controls
{
    public class RadRibbonView : TabControl
    {
    }

    public class RadRibbonTab : TabItem
    {
    }

    /// <summary>A captioned group of ribbon buttons laid out in a row.</summary>
    public class RadRibbonGroup : HeaderedItemsControl
    {
        static RadRibbonGroup()
        {
            Templates.Use(DefaultStyleKeyProperty, typeof(RadRibbonGroup), Templates.Control("HeaderedItemsControl",
                "<GroupBox Header=\"{TemplateBinding Header}\" Margin=\"2\"><ItemsPresenter /></GroupBox>"));
            ItemsPanelProperty.OverrideMetadata(typeof(RadRibbonGroup),
                new FrameworkPropertyMetadata(Templates.Panel("<StackPanel Orientation=\"Horizontal\" />")));
        }
    }

    public class RadRibbonButton : Button
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(RadRibbonButton), new FrameworkPropertyMetadata(null, OnTextChanged));

        public RadRibbonButton()
        {
            Margin = new Thickness(2);
            Padding = new Thickness(6, 2, 6, 2);
        }

        /// <summary>The caption; shown as the button's content.</summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RadRibbonButton)d).Content = e.NewValue;
        }
    }

    public class RadTabControl : TabControl
    {
    }

    public class RadTabItem : TabItem
    {
    }

    /// <summary>
    /// Lays its split containers along its edges (each on the side named by its InitialPosition) and
    /// gives the remaining space to the document host.
    /// </summary>
    [ContentProperty("Items")]
    public class RadDocking : FrameworkElement
    {
        public static readonly DependencyProperty DocumentHostProperty = DependencyProperty.Register(
            "DocumentHost", typeof(UIElement), typeof(RadDocking), new FrameworkPropertyMetadata(null, OnDocumentHostChanged));

        public static readonly DependencyProperty SerializationTagProperty = DependencyProperty.RegisterAttached(
            "SerializationTag", typeof(string), typeof(RadDocking), new PropertyMetadata(null));

        private readonly DockPanel m_root = new DockPanel();

        private readonly Border m_documentHost = new Border();

        private readonly ObservableCollection<RadSplitContainer> m_items = new ObservableCollection<RadSplitContainer>();

        public RadDocking()
        {
            // The document host stays the last child, so the DockPanel gives it the space left over.
            m_root.Children.Add(m_documentHost);
            AddLogicalChild(m_root);
            AddVisualChild(m_root);
            m_items.CollectionChanged += Items_CollectionChanged;
        }

        public UIElement DocumentHost
        {
            get { return (UIElement)GetValue(DocumentHostProperty); }
            set { SetValue(DocumentHostProperty, value); }
        }

        public ObservableCollection<RadSplitContainer> Items
        {
            get { return m_items; }
        }

        /// <summary>The key under which a pane's layout is saved.</summary>
        public static string GetSerializationTag(DependencyObject element)
        {
            return (string)element.GetValue(SerializationTagProperty);
        }

        public static void SetSerializationTag(DependencyObject element, string value)
        {
            element.SetValue(SerializationTagProperty, value);
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return m_root;
        }

        protected override IEnumerator LogicalChildren
        {
            get { return new object[] { m_root }.GetEnumerator(); }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            m_root.Measure(availableSize);
            return m_root.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            m_root.Arrange(new Rect(finalSize));
            return finalSize;
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Rebuilt in collection order in front of the document host.
            m_root.Children.Clear();
            foreach (RadSplitContainer container in m_items)
            {
                m_root.Children.Add(container);
            }
            m_root.Children.Add(m_documentHost);
        }

        private static void OnDocumentHostChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RadDocking)d).m_documentHost.Child = (UIElement)e.NewValue;
        }
    }

    /// <summary>A column or row of pane groups docked on one side of a RadDocking.</summary>
    public class RadSplitContainer : ItemsControl
    {
        public static readonly DependencyProperty InitialPositionProperty = DependencyProperty.Register(
            "InitialPosition", typeof(DockState), typeof(RadSplitContainer), new FrameworkPropertyMetadata(DockState.DockedLeft, OnInitialPositionChanged));

        static RadSplitContainer()
        {
            ItemsPanelProperty.OverrideMetadata(typeof(RadSplitContainer),
                new FrameworkPropertyMetadata(Templates.Panel("<UniformGrid Columns=\"1\" />")));
        }

        public RadSplitContainer()
        {
            DockPanel.SetDock(this, Dock.Left);
        }

        public DockState InitialPosition
        {
            get { return (DockState)GetValue(InitialPositionProperty); }
            set { SetValue(InitialPositionProperty, value); }
        }

        private static void OnInitialPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Dock dock;
            switch ((DockState)e.NewValue)
            {
                case DockState.DockedRight:
                    dock = Dock.Right;
                    break;
                case DockState.DockedTop:
                    dock = Dock.Top;
                    break;
                case DockState.DockedBottom:
                    dock = Dock.Bottom;
                    break;
                default:
                    dock = Dock.Left;
                    break;
            }
            DockPanel.SetDock((UIElement)d, dock);
        }
    }

    public class RadPaneGroup : TabControl
    {
    }

    public class RadPane : TabItem
    {
    }
}

namespace Telerik.Windows.Controls.Docking
{
    /// <summary>The side of a RadDocking a split container is docked on.</summary>
    public enum DockState
    {
        DockedLeft,
        DockedRight,
        DockedTop,
        DockedBottom
    }
}
