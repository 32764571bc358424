using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SelsaRen.Monitor.Shared.CRD.Types;
using SelsaRen.Monitor.Shared.Scheduler;
using SelsaRen.Monitor.Wpf.Helpers;
using SelsaRen.Monitor.Wpf.Options;
using SelsaRen.Monitor.Wpf.Properties;
using SelsaRen.Monitor.Wpf.ViewModels;
using SelsaRen.Monitor.Wpf.ViewModels.Charts;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Telerik.Charting;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;
using SelsaRen.Monitor.Crd.Api;
using SelsaRen.Common.Logging;


namespace SelsaRen.Monitor.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for MonitorValueDateChart.xaml
    /// </summary>
    public partial class MonitorValueDateChart : UserControl
    {
        /// <summary>
        /// Max number of the chart's data series allowed
        /// </summary>
        private const int MAX_DATA_SERIES = 10;

        /// <summary>
        /// Data series brushes used for coloring vertical axis
        /// </summary>
        private SolidColorBrush[] m_vertAxisBrushesPallete;

        /// <summary>
        /// Data template for trackball info box
        /// </summary>
        private static DataTemplate s_trackballDataTemplate = null;

        /// <summary>
        /// Data template for multiple series trackball info box
        /// </summary>
        private static DataTemplate s_multipleSeriesTrackballDataTemplate = null;

        /// <summary>
        /// Vertical axis collection dictionary.
        /// </summary>
        private Dictionary<DataSerie, LinearAxis> m_verticalAxis = new Dictionary<DataSerie, LinearAxis>();


        /// <summary>
        /// MonitorValueDateChart constructor.
        /// </summary>
        public MonitorValueDateChart()
        {
            InitializeComponent();

            InitializeVertAxisBrushesPallete();
        }

        /// <summary>
        /// InitializeMessenger
        /// </summary>
        /// <param name="token"></param>
        private void InitializeMessenger(object token)
        {
            // register to receive notification to redraw VerticalAxisMaxMinY
            Messenger.Default.Register<NotificationMessage>(this,
            "RecalculateVertAxisMaxMinY",
                (msg) => DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    // The handler runs on the UI thread through the dispatcher because axis
                    // properties may only be set there, while the message can come from any
                    // thread.
                    try
                    {
                        if (DataContext != null)
                        {
                            // A DataContext that is not a ChartViewModel makes cvm null and the
                            // loop throws; the catch below logs it and leaves the axes unchanged.
                            var cvm = DataContext as ChartViewModel;

                            foreach (DataSerie serie in cvm.Series)
                            {
                                // VerticalAxisMaxMin holds the minimum in X and the maximum in Y,
                                // e.g. (0, 250) gives an axis from 0 to 250.
                                if (cvm.VerticalAxisMaxMin.ContainsKey(serie))
                                {
                                    Point maxMin = cvm.VerticalAxisMaxMin[serie];

                                    if (m_verticalAxis.ContainsKey(serie))
                                    {
                                        m_verticalAxis[serie].Minimum = maxMin.X;
                                        // Processor percentage always tops out at 100 so its axis
                                        // does not rescale with each new peak; the minimum still
                                        // follows the computed range.
                                        if (serie.Config.MeasurementId == MeasurementGuid.PcProcessorPercentageProcessorTime)
                                        {
                                            m_verticalAxis[serie].Maximum = 100;
                                        }
                                        else
                                        {
                                            m_verticalAxis[serie].Maximum = maxMin.Y;
                                        }
                                    }
                                    else
                                    {
                                        // A series without its own axis rescales the chart's
                                        // shared vertical axis, so with several such series the
                                        // last one in Series order decides the range.
                                        var cartChart = WpfHelpers.FindVisualChild<RadCartesianChart>(this);
                                        var axis = cartChart.VerticalAxis as LinearAxis;
                                        if (axis != null)
                                        {
                                            axis.Minimum = maxMin.X;
                                            axis.Maximum = maxMin.Y;
                                        }
                                    }

                                }
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Problem when trying to refresh chart's vertical axis: {0}", ex.Message);
                    }

                }));

            //recalculate chart axis when user changes colors in Settings
            Messenger.Default.Register<NotificationMessage>(this, "ChangeChartColors",
                (msg) =>
                {
                    if (DataContext != null)
                    {
                        // The palette is read again because the colors live in ApplicationOptions
                        // and are copied into brushes only here.
                        InitializeVertAxisBrushesPallete();
                        // Rebuilding all series is how the new brushes reach the lines, axes and
                        // legend; existing series keep their old Stroke otherwise.
                        UserControl_DataContextChanged(null, new DependencyPropertyChangedEventArgs());
                    }                    
                });

            // handle switching to realtime monitoring or sqlserver status - chart's horizontal axis change
            Messenger.Default.Register<NotificationMessage>(this, "ChangeChartHorizontalAxis",
                 (msg) =>
                 {
                     // The notification is expected as "max#min"; a message without '#' makes
                     // times[1] throw, and the handler has no catch.
                     var times = msg.Notification.Split('#');
                     DateTimeOffset maxDate, minDate;

                     if (DateTimeOffset.TryParse(times[0], out maxDate)
                         && DateTimeOffset.TryParse(times[1], out minDate))
                     {
                        // Rebuilding from the parts drops the offset and sub-second precision; the
                        // axis takes the wall-clock time as written in the string, not converted
                        // to local time.
                        chartHorizAxis.Minimum = new DateTime(minDate.Year, minDate.Month, minDate.Day, minDate.Hour, minDate.Minute, minDate.Second);
                        chartHorizAxis.Maximum = new DateTime(maxDate.Year, maxDate.Month, maxDate.Day, maxDate.Hour, maxDate.Minute, maxDate.Second);                         
                     }
                 });

        }

        /// <summary>
        /// Initialize vertical axis brushes pallete
        /// </summary>
        private void InitializeVertAxisBrushesPallete()
        {
            try
            {
                // One brush per allowed series; ChartMetricColorList must hold at least
                // MAX_DATA_SERIES colors or the loop throws and the remaining slots stay null.
                m_vertAxisBrushesPallete = new SolidColorBrush[MAX_DATA_SERIES];
                for (int index = 0; index < MAX_DATA_SERIES; index++)
                {
                    m_vertAxisBrushesPallete[index] = new SolidColorBrush(ApplicationOptions.Instance.LayoutOptions.ChartMetricColorList[index]);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured when trying to initialize vertical axis brushes: {0}", ex.Message);
            }
        }

        /// <summary>
        /// event handler for trackball updated event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ChartTrackBallBehavior_TrackInfoUpdated(object sender, TrackBallInfoEventArgs e)
        {
            DataPointInfo dataPoint = e.Context.ClosestDataPoint;
            var context = this.DataContext as ChartViewModel;

            if (context != null && dataPoint.DataPoint.DataItem is MonitorMeasuredValue)
            {

                MonitorMeasuredValue data = dataPoint.DataPoint.DataItem as MonitorMeasuredValue;
                // Parsing the string form of MeasuredAt turns the offset value into a local
                // DateTime for the selected-point display.
                context.SelectedPointDate = DateTime.Parse(data.MeasuredAt.ToString());
                // A point without a value reports 0 as the selected value.
                context.SelectedPointValue = data.Value.HasValue ? data.Value.Value : 0;
            }
        }

        /// <summary>
        /// Returns a data template resource from Application for
        /// trackball info based on parameter
        /// </summary>
        /// <param name="multipleSeries">True if requested data template is for chart
        /// with multiple data series</param>
        /// <returns>Data template for trackball info</returns>
        private static DataTemplate GetTrackballDataTemplate(bool multipleSeries)
        {
            if(!multipleSeries)
            {
                if (s_trackballDataTemplate == null)
                {
                    s_trackballDataTemplate = Application.Current.TryFindResource("seriesTrackBallInfoTemplate") as DataTemplate;
                }

                return s_trackballDataTemplate;
            }

            if (multipleSeries)
            {
                if (s_multipleSeriesTrackballDataTemplate == null)
                {
                    s_multipleSeriesTrackballDataTemplate =
                        Application.Current.TryFindResource("multipleSeriesTrackBallInfoTemplate") as DataTemplate;
                }

                return s_multipleSeriesTrackballDataTemplate;
            }

            return null;
        }

        /// <summary>
        /// UserControl_DataContextChanged event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The chart and legend are looked up in the visual tree, which a control gets only once it
            // is loaded; until then UserControl_Loaded builds the series.
            if (!IsLoaded)
            {
                return;
            }

            var dataModel = this.DataContext as ChartViewModel;
            // Axes from the previous data context are dropped first so stale series never get
            // alert lines or range updates.
            m_verticalAxis.Clear();

            try
            {
                if (dataModel != null)
                {
                    // set proper data template for trackball 
                    DataTemplate trackBallDataTemplate = null;
               
                    // Charts with three or more series use the multiple-series trackball template;
                    // one or two series share the single-series template.
                    if (dataModel.Series.Count > 2)
                    {
                        trackBallDataTemplate = GetTrackballDataTemplate(true);
                    }
                    else
                    {
                        trackBallDataTemplate = GetTrackballDataTemplate(false);
                    }

                    // If the template resource cannot be found nothing is rebuilt and the previous
                    // series stay on screen.
                    if (trackBallDataTemplate != null)
                    {
                        // notify UI that busy indicator should be activated
                        dataModel.IsBusy = true;

                        var cartChart = WpfHelpers.FindVisualChild<RadCartesianChart>(this);
                        
                        //clear original chart series and threshold lines
                        if (cartChart != null && cartChart.Series != null)
                        {
                           cartChart.Series.Clear();
                           cartChart.Annotations.Clear();
                        }

                        // cartChart is used here without the null check above, so a chart missing
                        // from the visual tree ends in the catch below.
                        cartChart.DataContext = dataModel;
                        cartChart.LegendItems.Clear();                    

                        // check if we are exceeding max data series count for this chart control
                        if (dataModel.Series.Count() > MAX_DATA_SERIES)
                        {
                            throw new Exception(string.Format(GuiStrings.ChartControlSupportsMaxDataSeries, MAX_DATA_SERIES));
                        }

                        int separateAxisIndex = 0;
                        int seriesIndex = 0;

                        // prepare Series, order them by Measurement Title
                        var output = dataModel.Series.OrderBy(key => 
                            MainViewModel.GetMeasurementCaptionById(key.Config.MeasurementId));
                        
                        foreach (DataSerie serie in output)
                        {
                            // setup LineSeries for each value in DataSerie instance
                            CreateChartSeries(dataModel, serie, seriesIndex, separateAxisIndex, cartChart, trackBallDataTemplate);

                            // keep index for each data serie, used for coloring line series; the
                            // axis index counts only the series given a separate axis
                            if (serie.YAxis != null)
                            {
                                separateAxisIndex++;
                            }
                            seriesIndex++;
                        }
                        
                        // bind legend to series
                        var chartLegend = WpfHelpers.FindVisualChild<RadLegend>(this);
                        chartLegend.Items = cartChart.LegendItems;
                    }
                }

                // Runs even when the data context is not a chart model; with no separate axes the
                // annotation loop does nothing.
                InitializeAlertAnnotations();
            }
            catch(Exception ex)
            {
                Logger.Error("Problem when trying to initialize the chart's data series: {0}", ex.Message);
            }
            finally
            {
                // notify UI that busy indicator should be deactivated
                if (dataModel != null) dataModel.IsBusy = false;
            }
        }

        /// <summary>
        /// Create one data serie line ine the cartesian chart
        /// </summary>
        /// <param name="cvm">Chart view model</param>
        /// <param name="serie">Data serie to be added to the chart</param>
        /// <param name="seriesIndex">Index of the serie to be added, used to determine color</param>
        /// <param name="separateAxisIndex">Index needed for multiple y-axes positioning</param>
        /// <param name="cartChart">Chart instance</param>
        /// <param name="tbInfoTemplate">Data template for trackball info</param>
        private void CreateChartSeries(ChartViewModel cvm, DataSerie serie, int seriesIndex, int separateAxisIndex, RadCartesianChart cartChart,
                DataTemplate tbInfoTemplate)
        {
            // set the brush for line, vertical axis (and labels) and legend
            var serieBrush = m_vertAxisBrushesPallete[seriesIndex];

            // setup data mapping
            var yBinding = new GenericDataPointBinding<MonitorMeasuredValue, double?>()
            {
                ValueSelector = (MonitorMeasuredValue cd) => cd.Value
            };
            var xBinding = new GenericDataPointBinding<MonitorMeasuredValue, DateTimeOffset>()
            {
                ValueSelector = (MonitorMeasuredValue cd) => cd.MeasuredAt
            };

            var legendsSettings = new SeriesLegendSettings();
            var measurement = MainViewModel.GetMeasurementById(serie.Config.MeasurementId);

            if(cvm.IsAlertChart)
            {
                cntrlAlertPanel.Visibility = System.Windows.Visibility.Visible;
            }

            legendsSettings.Title = serie.GetLegendTitle(measurement);

            // set vertical axis for the line serie. if vertical axis is set, add line serie to axis
            // more vertical axis positions create more rows in chart, so mod 2 and set horizontal position too
            serie.YAxis = null;
            // Alert charts always give each series its own axis so the threshold line can be drawn
            // against that axis's scale.
            if (serie.DataSourceConfig.UseSeperateYAxis || cvm.IsAlertChart)
            {
                serie.YAxis = new LinearAxis();
                serie.YAxis.ElementBrush = serieBrush; //color y-axis as line serie below it
                // Stored so the range message and the alert annotations can find this series' axis
                // later.
                m_verticalAxis[serie] = serie.YAxis; // save as we need this values later

                // Separate axes alternate sides: indexes 0, 2, 4 stay left and 1, 3, 5 go right.
                if (separateAxisIndex % 2 == 1)
                {
                    serie.YAxis.HorizontalLocation = AxisHorizontalLocation.Right;
                }
            }

            var firstDate = serie.FirstPointDate;
            var secondDate = serie.LastPointDate;

            // The label shows a 12-hour clock with AM/PM on a second line.
            chartHorizAxis.LabelFormat = "MM/dd\nhh:mm:ss tt";

            if (serie.IsSteped)
            {

                var stepLineSerie = new StepLineSeries()
                {
                    ShowLabels = false,
                    ValueBinding = yBinding,
                    CategoryBinding = xBinding,
                    ItemsSource = serie.Data,
                    TrackBallInfoTemplate = tbInfoTemplate, //this is differet Template than cs trackball
                    Stroke = serieBrush, // the line color
                    LegendSettings = legendsSettings
                };

               
                if (serie.YAxis != null)
                {
                    stepLineSerie.VerticalAxis = serie.YAxis; // attach serie to Y axis

                    // Availability is a two-state value, so the axis is fixed to steps of 1 up to
                    // 1 and labels show the enum names instead of numbers.
                    if (measurement.Id == MeasurementGuid.SqlServerAvailability)
                    {
                        serie.YAxis.MajorStep = 1;
                        serie.YAxis.Maximum = 1;
                        stepLineSerie.VerticalAxis = serie.YAxis;
                        stepLineSerie.VerticalAxis.LabelTemplate = Application.Current.TryFindResource("VerticalAxisTemplate") as DataTemplate;

                        // label the axis values with the availability states
                        (Application.Current.TryFindResource("LabelConverter") as LabelConverter).EnumType = typeof(ServerAvailability);
                    }
                    if(measurement.Id == MeasurementGuid.DbDatabaseStatus)
                    {
                        stepLineSerie.VerticalAxis.LabelTemplate = Application.Current.TryFindResource("VerticalAxisTemplate") as DataTemplate;
                        (Application.Current.TryFindResource("LabelConverter") as LabelConverter).EnumType = typeof(DatabaseStatus);
                    }
                }
                cartChart.Series.Add(stepLineSerie);
            }
            else
            {
                
                var lineSerie = new LineSeries()
                {
                    ShowLabels = false,
                    ValueBinding = yBinding, //set the Y Axis to this binding
                    CategoryBinding = xBinding, //set the X Axis to this binding
                    ItemsSource = serie.Data, // get the data from this serie
                    TrackBallInfoTemplate = tbInfoTemplate, //this is differet Template than cs trackball
                    Stroke = serieBrush, // the line color
                    LegendSettings = legendsSettings
                };
             
                if (serie.YAxis != null)
                {
                    lineSerie.VerticalAxis = serie.YAxis; // attach serie to Y axis
                }
                cartChart.Series.Add(lineSerie);
            }

            // make sure the chart height change is registered at the ChartHeight dependency property
            cvm.m_chartsHeight = this.ActualHeight;
        }

        /// <summary>
        /// Setup chart annotations to show alert thresholds
        /// </summary>
        private void InitializeAlertAnnotations()
        {
            var cartChart = WpfHelpers.FindVisualChild<RadCartesianChart>(this);

            foreach (var item in m_verticalAxis.Keys)
            {
                var lineThickness = 1;
                // When any series uses the equality operator no threshold lines are drawn at all,
                // because a single value cannot be shown as a limit.
                if(m_verticalAxis.Keys.Where(i => i.Config.AlertOperator == '=').Count() > 0)
                {
                    return;
                }
                // a single series with its own axis - annotation in the threshold color
                if (m_verticalAxis.Keys.Count == 1)
                {
                    if (item.Config.AlertThresholdValueHigh.HasValue)
                    {
                        CartesianGridLineAnnotation gridLine = new CartesianGridLineAnnotation();
                        gridLine.Value = item.Config.AlertThresholdValueHigh;
                        gridLine.Stroke = new SolidColorBrush(ApplicationOptions.Instance.LayoutOptions.ChartThresholdColor);

                        gridLine.StrokeThickness = lineThickness;
                        gridLine.DashArray = new DoubleCollection { 10 };
                        // Single() is valid here because this branch runs only when exactly one
                        // axis is stored.
                        gridLine.Axis = m_verticalAxis.Values.Single();

                        cartChart.Annotations.Add(gridLine);
                    }
                }
                // several series with own axes - one annotation per axis, in the axis color
                else if (item.Config.AlertThresholdValueHigh.HasValue)
                {
                    CartesianGridLineAnnotation gridLine = new CartesianGridLineAnnotation();
                    gridLine.Value = item.Config.AlertThresholdValueHigh;
                    gridLine.Stroke = m_verticalAxis[item].ElementBrush;
                    gridLine.StrokeThickness = lineThickness;
                    gridLine.DashArray = new DoubleCollection { 10 };
                    gridLine.Axis = m_verticalAxis[item];

                    cartChart.Annotations.Add(gridLine);
                }

            }

        }

        /// <summary>
        /// RadCartesianChart_MouseWheel event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RadCartesianChart_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            //return mouse wheel scrolling to page
            e.Handled = false;
        }


        /// <summary>
        /// RadCartesianChart_SizeChanged event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RadCartesianChart_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            //save size data for multiple charts on the monitoring screen
            if (this.ActualWidth > 400 && (ViewModelLocator.Main.InitialHeight == 0 && ViewModelLocator.Main.InitialWidth == 0))
            {
                // Twenty pixels are added to the stored height on top of the control's height.
                ViewModelLocator.Main.InitialHeight = (this.ActualHeight + 20);
                ViewModelLocator.Main.InitialWidth = this.Width;
            }
        }

        /// <summary>
        /// TextBlock_MouseEnter event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBlock_MouseEnter(object sender, MouseEventArgs e)
        {
            var textBlock = sender as TextBlock;
            if (textBlock != null)
            {
                textBlock.Cursor = Cursors.Hand;
                textBlock.FontWeight = FontWeights.Bold;
            }
        }

        /// <summary>
        /// TextBlock_MouseLeave event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBlock_MouseLeave(object sender, MouseEventArgs e)
        {
            var textBlock = sender as TextBlock;
            if (textBlock != null)
            {
                textBlock.Cursor = Cursors.Arrow;
                textBlock.FontWeight = FontWeights.Normal;

            }
        }

        /// <summary>
        /// The title (header) of the chart shown
        /// </summary>
        public string ChartTitle
        {
            get { return DataContext is ChartViewModel ? (DataContext as ChartViewModel).Header : null; }
        }

        /// <summary>
        /// Shows or hides the line series with this legend title, as a click on its legend text does
        /// </summary>
        public void ShowOrHideLineSeries(string legendTitle)
        {
            var legendItem = chartLegend.ChildrenOfType<TextBlock>().FirstOrDefault(t => t.Text == legendTitle);
            if (legendItem != null)
            {
                TextBlock_MouseLeftButtonDown(legendItem, null);
            }
        }

        /// <summary>
        /// TextBlock_MouseLeftButtonDown event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var legendItem = sender as TextBlock;
            if (legendItem != null)
            {
                // The legend text brush doubles as the visibility state: black means shown, light
                // gray means hidden.
                if (legendItem.Foreground == Brushes.Black)
                {
                    legendItem.Foreground = Brushes.LightGray;
                    {
                        var cartChart = WpfHelpers.FindVisualChild<RadCartesianChart>(this);
                        if (cartChart != null && cartChart.Series != null)
                        {
                            // Series are matched by legend title, so two series with the same
                            // title toggle only the first one.
                            var series = cartChart.Series
                                .Where((serie) => (serie as LineSeries).LegendSettings.Title == legendItem.Text).First() as LineSeries;
                            if (series != null)
                            {
                                series.Visibility = System.Windows.Visibility.Hidden;
                            }
                        }
                    }
                }
                else if (legendItem.Foreground == Brushes.LightGray)
                {
                    legendItem.Foreground = Brushes.Black;
                    var cartChart = WpfHelpers.FindVisualChild<RadCartesianChart>(this);
                    if (cartChart != null && cartChart.Series != null)
                    {
                        var series = cartChart.Series
                            .Where((serie) => (serie as LineSeries).LegendSettings.Title == legendItem.Text).First() as LineSeries;
                        if (series != null)
                        {
                            series.Visibility = System.Windows.Visibility.Visible;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// UserControl_Loaded event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Registered on each load, as the unload removes the registrations, so a chart loaded
            // again (e.g. after switching tabs) still gets the axis, colour and time range messages.
            InitializeMessenger(DataContext);

            // Filter value 1 is treated as the default, leaving the view model's own filter in
            // place.
            if(ApplicationOptions.Instance.LayoutOptions.ChartFilter != 1)
            {
                var dataModel = this.DataContext as ChartViewModel;
                if(dataModel != null)
                {
                    // set the chart time filter from ApplicationOptions
                    dataModel.SelectedFilter = ApplicationOptions.Instance.LayoutOptions.ChartFilter;
                }
            }

            UserControl_DataContextChanged(this, new DependencyPropertyChangedEventArgs());
        }

        /// <summary>
        /// UserControl_Unloaded event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removes all three message registrations so an unloaded chart is no longer kept alive
            // by the messenger or updated; the next load registers them again.
            Messenger.Default.Unregister(this);
        }
    }
}
