// Stands in for Telerik UI for WPF (ChartView); a plain replacement. The chart, its axes, series,
// behaviours and annotations keep what the code sets on them and keep the chart's legend items in step
// with its series; they do not draw a chart.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Telerik.Charting;
using Telerik.Windows.Controls.ChartView;
using Telerik.Windows.Controls.Legend;

namespace Telerik.Windows.Controls
{
    public class RadCartesianChart : Control
    {
        public static readonly DependencyProperty PaletteProperty = DependencyProperty.Register(
            "Palette", typeof(ChartPalette), typeof(RadCartesianChart), new FrameworkPropertyMetadata(null));

        private readonly ObservableCollection<CartesianSeries> m_series = new ObservableCollection<CartesianSeries>();

        private readonly ObservableCollection<ChartBehavior> m_behaviors = new ObservableCollection<ChartBehavior>();

        private readonly ObservableCollection<CartesianChartAnnotation> m_annotations = new ObservableCollection<CartesianChartAnnotation>();

        private readonly LegendItemCollection m_legendItems = new LegendItemCollection();

        private readonly ObservableCollection<DataPoint> m_selectedPoints = new ObservableCollection<DataPoint>();

        private readonly List<object> m_logicalChildren = new List<object>();

        private CartesianAxis m_horizontalAxis;

        private CartesianAxis m_verticalAxis;

        public RadCartesianChart()
        {
            m_series.CollectionChanged += Series_CollectionChanged;
            m_behaviors.CollectionChanged += Behaviors_CollectionChanged;
            m_annotations.CollectionChanged += (s, e) => SyncLogicalChildren();
        }

        public CartesianAxis HorizontalAxis
        {
            get { return m_horizontalAxis; }
            set { m_horizontalAxis = value; SyncLogicalChildren(); }
        }

        public CartesianAxis VerticalAxis
        {
            get { return m_verticalAxis; }
            set { m_verticalAxis = value; SyncLogicalChildren(); }
        }

        public ObservableCollection<CartesianSeries> Series
        {
            get { return m_series; }
        }

        public ObservableCollection<ChartBehavior> Behaviors
        {
            get { return m_behaviors; }
        }

        public ObservableCollection<CartesianChartAnnotation> Annotations
        {
            get { return m_annotations; }
        }

        /// <summary>One item per series that has legend settings, in series order.</summary>
        public LegendItemCollection LegendItems
        {
            get { return m_legendItems; }
        }

        public IEnumerable<DataPoint> SelectedPoints
        {
            get { return m_selectedPoints; }
        }

        public ChartPalette Palette
        {
            get { return (ChartPalette)GetValue(PaletteProperty); }
            set { SetValue(PaletteProperty, value); }
        }

        protected override IEnumerator LogicalChildren
        {
            get { return m_logicalChildren.ToList().GetEnumerator(); }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // An empty but hit-testable surface, so mouse events reach the chart.
            drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));
        }

        private void Series_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SyncLogicalChildren();
            if (e.OldItems != null)
            {
                foreach (CartesianSeries series in e.OldItems)
                {
                    series.Chart = null;
                }
            }
            foreach (CartesianSeries series in m_series)
            {
                series.Chart = this;
            }

            m_legendItems.Clear();
            foreach (CartesianSeries series in m_series.Where(s => s.LegendSettings != null))
            {
                var line = series as LineSeries;
                m_legendItems.Add(new LegendItem
                {
                    Title = series.LegendSettings.Title,
                    MarkerFill = line != null ? line.Stroke : null
                });
            }
        }

        private void Behaviors_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (ChartBehavior behavior in m_behaviors)
            {
                behavior.Chart = this;
            }
        }

        /// <summary>Makes the axes, series and annotations (and nothing else) logical children of the chart.</summary>
        private void SyncLogicalChildren()
        {
            var wanted = new List<object>();
            if (m_horizontalAxis != null)
            {
                wanted.Add(m_horizontalAxis);
            }
            if (m_verticalAxis != null)
            {
                wanted.Add(m_verticalAxis);
            }
            wanted.AddRange(m_series);
            wanted.AddRange(m_annotations);

            foreach (object child in m_logicalChildren.Where(c => !wanted.Contains(c)).ToList())
            {
                m_logicalChildren.Remove(child);
                RemoveLogicalChild(child);
            }
            foreach (object child in wanted.Where(c => !m_logicalChildren.Contains(c)))
            {
                m_logicalChildren.Add(child);
                AddLogicalChild(child);
            }
        }
    }
}

namespace Telerik.Windows.Controls.ChartView
{
    /// <summary>An axis of a cartesian chart.</summary>
    public abstract class CartesianAxis : Control
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            "Title", typeof(object), typeof(CartesianAxis), new FrameworkPropertyMetadata(null));

        public object Title
        {
            get { return GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public DataTemplate LabelTemplate { get; set; }

        /// <summary>The brush of the axis line, ticks and labels.</summary>
        public Brush ElementBrush { get; set; }

        public AxisHorizontalLocation HorizontalLocation { get; set; }
    }

    public class LinearAxis : CartesianAxis
    {
        public double Minimum { get; set; }

        public double Maximum { get; set; }

        public double MajorStep { get; set; }
    }

    public class DateTimeContinuousAxis : CartesianAxis
    {
        public DateTime Minimum { get; set; }

        public DateTime Maximum { get; set; }

        /// <summary>The format string of the axis labels.</summary>
        public string LabelFormat { get; set; }
    }

    /// <summary>A series of a cartesian chart.</summary>
    public abstract class CartesianSeries : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(IEnumerable), typeof(CartesianSeries), new FrameworkPropertyMetadata(null));

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>The chart this series belongs to.</summary>
        public RadCartesianChart Chart { get; internal set; }

        /// <summary>The vertical axis of this series, when it does not use the chart's.</summary>
        public CartesianAxis VerticalAxis { get; set; }

        public bool ShowLabels { get; set; }

        public DataTemplate TrackBallInfoTemplate { get; set; }

        public SeriesLegendSettings LegendSettings { get; set; }
    }

    /// <summary>A series whose points each have a category (x) and a value (y).</summary>
    public abstract class CategoricalSeries : CartesianSeries
    {
        public DataPointBinding ValueBinding { get; set; }

        public DataPointBinding CategoryBinding { get; set; }
    }

    public class LineSeries : CategoricalSeries
    {
        public Brush Stroke { get; set; }
    }

    public class StepLineSeries : LineSeries
    {
    }

    public class BarSeries : CategoricalSeries
    {
    }

    /// <summary>Reads a point's category or value from a data item.</summary>
    public abstract class DataPointBinding
    {
    }

    public class GenericDataPointBinding<TElement, TResult> : DataPointBinding
    {
        public Func<TElement, TResult> ValueSelector { get; set; }
    }

    public class SeriesLegendSettings
    {
        public string Title { get; set; }
    }

    public abstract class ChartBehavior
    {
        public RadCartesianChart Chart { get; internal set; }
    }

    public enum DataPointSelectionMode
    {
        Single
    }

    public class ChartSelectionBehavior : ChartBehavior
    {
        public DataPointSelectionMode DataPointSelectionMode { get; set; }

        /// <summary>Raised when the chart's selected points change.</summary>
        public event EventHandler<ChartSelectionChangedEventArgs> SelectionChanged;
    }

    public class ChartSelectionChangedEventArgs : EventArgs
    {
    }

    public class ChartTrackBallBehavior : ChartBehavior
    {
        /// <summary>Raised when the track ball moves to other points.</summary>
        public event EventHandler<TrackBallInfoEventArgs> TrackInfoUpdated;
    }

    public class TrackBallInfoEventArgs : EventArgs
    {
        public TrackBallInfoEventArgs(ChartDataContext context)
        {
            Context = context;
        }

        public ChartDataContext Context { get; private set; }
    }

    public class ChartDataContext
    {
        public ChartDataContext(DataPointInfo closestDataPoint)
        {
            ClosestDataPoint = closestDataPoint;
        }

        public DataPointInfo ClosestDataPoint { get; private set; }
    }

    public class DataPointInfo
    {
        public DataPointInfo(DataPoint dataPoint)
        {
            DataPoint = dataPoint;
        }

        public DataPoint DataPoint { get; private set; }
    }

    public abstract class CartesianChartAnnotation : Control
    {
    }

    /// <summary>A line across the chart at a value of an axis.</summary>
    public class CartesianGridLineAnnotation : CartesianChartAnnotation
    {
        public object Value { get; set; }

        public Brush Stroke { get; set; }

        public double StrokeThickness { get; set; }

        public DoubleCollection DashArray { get; set; }

        public CartesianAxis Axis { get; set; }
    }

    public class ChartPalette
    {
        private readonly List<PaletteEntry> m_globalEntries = new List<PaletteEntry>();

        /// <summary>The fills given to series in turn.</summary>
        public IList<PaletteEntry> GlobalEntries
        {
            get { return m_globalEntries; }
        }
    }

    public class PaletteEntry
    {
        public Brush Fill { get; set; }
    }
}

namespace Telerik.Charting
{
    public enum AxisHorizontalLocation
    {
        Left,
        Right
    }

    public class DataPoint
    {
        /// <summary>The data item the point was made from.</summary>
        public object DataItem { get; set; }

        /// <summary>The series that shows the point.</summary>
        public object Presenter { get; set; }
    }

    public class CategoricalDataPoint : DataPoint
    {
        public object Category { get; set; }

        public double? Value { get; set; }
    }
}

namespace Telerik.Windows.Controls.Legend
{
    public class LegendItem
    {
        public string Title { get; set; }

        public Brush MarkerFill { get; set; }
    }

    public class LegendItemCollection : ObservableCollection<LegendItem>
    {
    }
}

namespace Telerik.Windows.Controls
{
    /// <summary>Shows legend items in a row, each through ItemTemplate.</summary>
    public class RadLegend : Control
    {
        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register(
            "Items", typeof(LegendItemCollection), typeof(RadLegend), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register(
            "ItemTemplate", typeof(DataTemplate), typeof(RadLegend), new FrameworkPropertyMetadata(null));

        static RadLegend()
        {
            Templates.Use(DefaultStyleKeyProperty, typeof(RadLegend), Templates.Control("Control",
                "<ItemsControl ItemsSource=\"{Binding Items, RelativeSource={RelativeSource TemplatedParent}}\"" +
                " ItemTemplate=\"{Binding ItemTemplate, RelativeSource={RelativeSource TemplatedParent}}\">" +
                "<ItemsControl.ItemsPanel><ItemsPanelTemplate><WrapPanel Orientation=\"Horizontal\" /></ItemsPanelTemplate></ItemsControl.ItemsPanel>" +
                "</ItemsControl>"));
        }

        public LegendItemCollection Items
        {
            get { return (LegendItemCollection)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }
    }
}
