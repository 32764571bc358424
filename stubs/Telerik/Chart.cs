// Stands in for Telerik UI for WPF (ChartView); a plain replacement. The chart, its axes, series,
// behaviours and annotations keep what the code sets on them and keep the chart's legend items in step
// with its series. The chart draws its visible series plainly (lines, steps, bars) and its two axis lines,
// without labels, ticks, animation or zoom.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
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
            // A hit-testable surface, so mouse events reach the chart, and the two axis lines.
            var area = new Rect(RenderSize);
            drawingContext.DrawRectangle(Brushes.Transparent, null, area);
            var axisPen = new Pen(Brushes.Gray, 1);
            drawingContext.DrawLine(axisPen, area.TopLeft, area.BottomLeft);
            drawingContext.DrawLine(axisPen, area.BottomLeft, area.BottomRight);
            drawingContext.PushClip(new RectangleGeometry(area));

            // Each visible series' points (category, value), read from its items through its bindings.
            Dictionary<CategoricalSeries, List<Point>> points = m_series.OfType<CategoricalSeries>()
                .Where(s => s.Visibility == Visibility.Visible).ToDictionary(s => s, s => s.GetPoints());
            Point xRange = GetRange(m_horizontalAxis, points.Values.SelectMany(p => p).Select(p => p.X));
            foreach (KeyValuePair<CategoricalSeries, List<Point>> series in points)
            {
                // Series on one vertical axis share its range, or else that of all their values.
                CartesianAxis axis = series.Key.VerticalAxis ?? m_verticalAxis;
                IEnumerable<double> values = points.Where(p => (p.Key.VerticalAxis ?? m_verticalAxis) == axis)
                    .SelectMany(p => p.Value).Select(p => p.Y);
                var line = series.Key as LineSeries;
                Point yRange = GetRange(axis, line != null ? values : values.Concat(new[] { 0d }));

                // Bars stand centred on their categories, the outer ones wholly inside the chart.
                double barWidth = line != null ? 0 : area.Width / Math.Max(1, series.Value.Count) * 0.8;
                Func<Point, Point> toScreen = p => new Point(
                    barWidth / 2 + (p.X - xRange.X) / (xRange.Y - xRange.X) * (area.Width - barWidth),
                    area.Height - (p.Y - yRange.X) / (yRange.Y - yRange.X) * area.Height);
                List<Point> screen = series.Value.OrderBy(p => p.X).Select(toScreen).ToList();
                if (line == null)
                {
                    Brush fill = Palette != null && Palette.GlobalEntries.Count > 0
                        ? Palette.GlobalEntries[m_series.IndexOf(series.Key) % Palette.GlobalEntries.Count].Fill : Brushes.SteelBlue;
                    double zero = toScreen(new Point(0, 0)).Y;
                    screen.ForEach(p => drawingContext.DrawRectangle(fill, null,
                        new Rect(new Point(p.X - barWidth / 2, p.Y), new Point(p.X + barWidth / 2, zero))));
                    continue;
                }
                if (line is StepLineSeries)
                {
                    // A step holds each value up to the next category, then rises or falls there.
                    screen = screen.SelectMany((p, i) => i == 0 ? new[] { p } : new[] { new Point(p.X, screen[i - 1].Y), p }).ToList();
                }
                var figure = new PathFigure(screen.FirstOrDefault(), new[] { new PolyLineSegment(screen.Skip(1), true) }, false);
                drawingContext.DrawGeometry(null, new Pen(line.Stroke ?? Foreground, 1), new PathGeometry(new[] { figure }));
            }
            drawingContext.Pop();
        }

        /// <summary>Draws the chart again, on its own thread whichever thread the change came from.</summary>
        internal void Redraw()
        {
            Dispatcher.BeginInvoke(new Action(InvalidateVisual));
        }

        /// <summary>
        /// The range of an axis as (minimum, maximum): each end the axis is given, else that of the values.
        /// The axis remembers this chart, to have it redrawn when its range changes.
        /// </summary>
        private Point GetRange(CartesianAxis axis, IEnumerable<double> values)
        {
            List<double> list = values.DefaultIfEmpty(0).ToList();
            Point given = axis != null ? axis.Range : new Point(double.NaN, double.NaN);
            if (axis != null)
            {
                axis.Chart = this;
            }
            double minimum = double.IsNaN(given.X) ? list.Min() : given.X;
            double maximum = double.IsNaN(given.Y) ? list.Max() : given.Y;
            return maximum > minimum ? new Point(minimum, maximum) : new Point(minimum - 1, minimum + 1);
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
            Redraw();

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

        /// <summary>The range given as (minimum, maximum) in the numbers the chart draws with (dates as
        /// ticks); NaN at an end not given, which the chart then takes from the data.</summary>
        internal Point Range { get; private set; } = new Point(double.NaN, double.NaN);

        /// <summary>The chart that last drew with this axis.</summary>
        internal RadCartesianChart Chart { get; set; }

        protected void SetRange(double minimum, double maximum)
        {
            Range = new Point(minimum, maximum);
            Chart?.Redraw();
        }
    }

    public class LinearAxis : CartesianAxis
    {
        /// <summary>NaN (the default) takes the lowest value from the data.</summary>
        public double Minimum
        {
            get { return Range.X; }
            set { SetRange(value, Range.Y); }
        }

        /// <summary>NaN (the default) takes the highest value from the data.</summary>
        public double Maximum
        {
            get { return Range.Y; }
            set { SetRange(Range.X, value); }
        }

        public double MajorStep { get; set; }
    }

    public class DateTimeContinuousAxis : CartesianAxis
    {
        private DateTime m_minimum;

        private DateTime m_maximum;

        public DateTime Minimum
        {
            get { return m_minimum; }
            set { m_minimum = value; SetRange(value.Ticks, Range.Y); }
        }

        public DateTime Maximum
        {
            get { return m_maximum; }
            set { m_maximum = value; SetRange(Range.X, value.Ticks); }
        }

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

        /// <summary>Has the chart redrawn when the items, the items' collection or the visibility change.</summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == ItemsSourceProperty)
            {
                var oldItems = e.OldValue as INotifyCollectionChanged;
                var newItems = e.NewValue as INotifyCollectionChanged;
                if (oldItems != null)
                {
                    oldItems.CollectionChanged -= Items_CollectionChanged;
                }
                if (newItems != null)
                {
                    newItems.CollectionChanged += Items_CollectionChanged;
                }
            }
            if (e.Property == ItemsSourceProperty || e.Property == VisibilityProperty)
            {
                Chart?.Redraw();
            }
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Chart?.Redraw();
        }
    }

    /// <summary>A series whose points each have a category (x) and a value (y).</summary>
    public abstract class CategoricalSeries : CartesianSeries
    {
        public DataPointBinding ValueBinding { get; set; }

        public DataPointBinding CategoryBinding { get; set; }

        /// <summary>
        /// The points as (category, value) numbers, read from each item of ItemsSource through CategoryBinding
        /// and ValueBinding (a CategoricalDataPoint gives its own; with no ValueBinding the item is the value).
        /// A category that is no date or number is the item's index; an item without a value gives no point.
        /// </summary>
        internal List<Point> GetPoints()
        {
            var points = new List<Point>();
            List<object> items = ItemsSource != null ? ItemsSource.Cast<object>().ToList() : new List<object>();
            for (int index = 0; index < items.Count; index++)
            {
                var dataPoint = items[index] as CategoricalDataPoint;
                object category = dataPoint != null ? dataPoint.Category : CategoryBinding?.GetValue(items[index]);
                object value = dataPoint != null ? dataPoint.Value : ValueBinding != null ? ValueBinding.GetValue(items[index]) : items[index];
                double? y = ToNumber(value);
                if (y.HasValue)
                {
                    points.Add(new Point(ToNumber(category) ?? index, y.Value));
                }
            }
            return points;
        }

        /// <summary>A date as its (local) ticks, a number as itself, anything else null.</summary>
        private static double? ToNumber(object value)
        {
            TypeCode code = value == null ? TypeCode.Empty : Type.GetTypeCode(value.GetType());
            if (value is DateTimeOffset)
            {
                return ((DateTimeOffset)value).LocalDateTime.Ticks;
            }
            if (code == TypeCode.DateTime)
            {
                return ((DateTime)value).Ticks;
            }
            return code >= TypeCode.SByte && code <= TypeCode.Decimal ? Convert.ToDouble(value, CultureInfo.InvariantCulture) : (double?)null;
        }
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

    /// <summary>Reads a point's category or value from a data item; XAML gives it as a property name.</summary>
    [TypeConverter(typeof(DataPointBindingConverter))]
    public abstract class DataPointBinding
    {
        /// <summary>The category or value of the item, or null for an item the binding does not read.</summary>
        internal abstract object GetValue(object item);
    }

    /// <summary>Makes a property name given as a string in XAML a PropertyNameDataPointBinding.</summary>
    public class DataPointBindingConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            return value is string ? new PropertyNameDataPointBinding { PropertyName = (string)value } : base.ConvertFrom(context, culture, value);
        }
    }

    /// <summary>Reads the item's property of that name.</summary>
    public class PropertyNameDataPointBinding : DataPointBinding
    {
        public string PropertyName { get; set; }

        internal override object GetValue(object item)
        {
            var property = item != null && PropertyName != null ? item.GetType().GetProperty(PropertyName) : null;
            return property != null ? property.GetValue(item) : null;
        }
    }

    public class GenericDataPointBinding<TElement, TResult> : DataPointBinding
    {
        public Func<TElement, TResult> ValueSelector { get; set; }

        internal override object GetValue(object item)
        {
            return item is TElement && ValueSelector != null ? (object)ValueSelector((TElement)item) : null;
        }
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
