/*
 * Builds a chart page in code from its UniversalChartViewModel: a toolbar with a chart selector,
 * an optional database selector, and a date-time picker with four navigation buttons, then a
 * server info panel and one MonitorValueDateChart per ChartDataList entry, each with alerts
 * filtered for its measurements. The picker is the shared state: the button handlers move its
 * selection, and its SelectionChanged handler clamps it, hides arrows in the view model and pushes
 * the chosen start to SelectedDayToShow. InitializeLayout needs the DataContext set and the view
 * already in its visual tree, since it searches ancestors and binds to MainWindow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using Telerik.Windows.Controls;
using SelsaRen.Monitor.Crd.Api.PocoObjects;
using SelsaRen.Monitor.Wpf.Controls;
using SelsaRen.Monitor.Wpf.ViewModels;
using SelsaRen.Monitor.Wpf.ViewModels.Charts;
using SelsaRen.Monitor.Wpf.Helpers;
using SelsaRen.Monitor.Wpf.Options;
using Label = Telerik.Windows.Controls.Label;

namespace SelsaRen.Monitor.Wpf.Views
{
    /// <summary>
    /// This class defines the UI element for chart view
    /// </summary>
    public partial class UniversalChartView
    {
        /// <summary>
        /// Created with the view and filled with chart titles by InitializeLayout; the mouse-wheel
        /// and selection handlers read its SelectedItem to decide which chart to focus.
        /// </summary>
        private RadComboBox chartListComboBox = new RadComboBox();

        /// <summary>
        /// Constructor of UniversalChartView class
        /// </summary>
        public UniversalChartView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Executes when chart view is loaded...
        /// Initializes chart view layout
        /// </summary>
        private void chartView_Loaded(object sender, RoutedEventArgs e)
        {
            // A view loaded again (e.g. after switching tabs) keeps the layout built on its first
            // load.
            if (grdChartView.Children.Count == 0)
            {
                InitializeLayout();
            }
        }

        /// <summary>
        /// Initialize charts layout
        /// </summary>
        public void InitializeLayout()
        {
            // Next free row of grdChartView. It is bumped once when the toolbar is attached to the
            // parent grid, which leaves row 0 (the 30-pixel row) empty; with a toolbar and three
            // charts the server panel lands in row 1 and the charts in rows 2, 3 and 4.
            int rowIndex = 0;
            // Without a UniversalChartViewModel as DataContext nothing is added, so grdChartView
            // stays empty and the Loaded handler tries again on the next load.
            UniversalChartViewModel chartViewModel = DataContext as UniversalChartViewModel;
            if (chartViewModel != null)
            {
                // Each element below takes one row by index, so RowsCount decides how many of them
                // get a row of their own.
                for (int i = 0; i < chartViewModel.RowsCount; i++)
                {
                    RowDefinition row = new RowDefinition();

                    // The first row is fixed at 30 pixels, the toolbar's height; later rows size
                    // to their content.
                    if (i == 0)
                    {
                        row.Height = new GridLength(30);
                    }
                    else
                    {
                        row.Height = new GridLength(1, GridUnitType.Auto);
                    }

                    grdChartView.RowDefinitions.Add(row);
                }

                // Left part of the toolbar: the label and chart selector, plus the database label
                // and selector in database-performance mode.
                StackPanel toolPanel = new StackPanel();
                toolPanel.Orientation = Orientation.Horizontal;

                Label selectChartLabel = new Label() { Content = "Selected chart:", Margin = new Thickness() { Left = 5 } };
                toolPanel.Children.Add(selectChartLabel);

                // Toolbar strip of fixed height 30, matching the first row; it is placed in the
                // parent grid, not in grdChartView.
                Grid toolGrid = new Grid();
                toolGrid.Background = Brushes.White;
                toolGrid.HorizontalAlignment = HorizontalAlignment.Stretch;
                toolGrid.VerticalAlignment = VerticalAlignment.Top;
                toolGrid.Height = 30;

                toolGrid.Effect = new DropShadowEffect()
                {
                    Color = new Color() { R = 211, G = 211, B = 211 },
                    Direction = 320,
                    ShadowDepth = 0,
                    Opacity = 1
                };

                // The toolbar shows only while MainWindow's DataContext reports
                // IsDatabaseListVisible as true; the ancestor lookup resolves only once the view
                // sits inside a MainWindow.
                Binding visibilityBinding = new Binding();
                visibilityBinding.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(MainWindow), 1);
                visibilityBinding.Path = new PropertyPath("DataContext.IsDatabaseListVisible");
                visibilityBinding.NotifyOnSourceUpdated = true;
                visibilityBinding.Converter = new BooleanToVisibilityConverter();

                toolGrid.SetBinding(Grid.VisibilityProperty, visibilityBinding);

                chartListComboBox.HorizontalAlignment = HorizontalAlignment.Left;
                chartListComboBox.VerticalAlignment = VerticalAlignment.Center;
                chartListComboBox.Width = 150;
                chartListComboBox.Height = 25;
                chartListComboBox.Margin = new Thickness() { Left = 5 };
                // The routed SelectionChanged of the chart selector goes to
                // ChartComboBox_OnSelectionChanged, which focuses the chart with the chosen title.
                chartListComboBox.AddHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler(ChartComboBox_OnSelectionChanged));

                RadDateTimePicker calendar = new RadDateTimePicker();
                calendar.DisplayFormat = DateTimePickerFormat.Long;
                // The picker starts at the start of the newest window: with
                // ChartValuesLoadedInMinutes at 60 and the clock at 14:30, the date is today and
                // the time 13:30. Date and time are held separately and recombined by every
                // handler.
                int minutes = ApplicationOptions.Instance.LayoutOptions.ChartValuesLoadedInMinutes;
                var temp = DateTime.Now.AddMinutes(-minutes);
                calendar.SelectedDate = temp.Date;
                calendar.SelectedTime = temp.TimeOfDay;

                // The earliest selectable date is CalendarMinimumValue cut to whole seconds, the
                // same value goToStart and calendar_SelectionChanged compare against.
                calendar.DisplayDateStart = new DateTime(
                    chartViewModel.CalendarMinimumValue.Year, 
                    chartViewModel.CalendarMinimumValue.Month, 
                    chartViewModel.CalendarMinimumValue.Day,
                    chartViewModel.CalendarMinimumValue.Hour,
                    chartViewModel.CalendarMinimumValue.Minute, 
                    chartViewModel.CalendarMinimumValue.Second);
                
                calendar.Margin = new Thickness { Right = 10 };
                // Every change of the picker, from the user or from the button handlers, runs
                // through calendar_SelectionChanged, the only place that passes the time to the
                // view model.
                calendar.SelectionChanged +=new SelectionChangedEventHandler(calendar_SelectionChanged);

                StackPanel arrowsStakPanel = new StackPanel();
                arrowsStakPanel.HorizontalAlignment = HorizontalAlignment.Right;
                arrowsStakPanel.Orientation = Orientation.Horizontal;

                // The arrow visibility bindings read the child view model held by
                // ViewModelLocator.Main, while the button handlers write LeftArrowsVisibility and
                // RightArrowsVisibility through DataContext, so the buttons follow those writes
                // only when the two are the same object.
                Binding arrowsLeftVisibilityBinding = new Binding
                {
                    Source = ViewModelLocator.Main.ChildViewModel as UniversalChartViewModel,
                    Path = new PropertyPath("LeftArrowsVisibility"),
                    Mode = BindingMode.TwoWay,
                    NotifyOnSourceUpdated = true
                };

                // Each binding object is used twice: the left one drives the back and
                // jump-to-start buttons, the right one the next and jump-to-end buttons, so each
                // pair shows and hides together.
                Binding arrowsRightVisibilityBinding = new Binding
                {
                    Source = ViewModelLocator.Main.ChildViewModel as UniversalChartViewModel,
                    Path = new PropertyPath("RightArrowsVisibility"),
                    Mode = BindingMode.TwoWay,
                    NotifyOnSourceUpdated = true
                };

                RadButton leftArrow = new RadButton();
                leftArrow.Margin = new Thickness() { Right = 5 };
                leftArrow.ToolTip = "Previous interval";
                // The style comes from this view's own Resources; a missing key yields null and
                // leaves the default RadButton style.
                leftArrow.Style = Resources["ChartButtonItemTemplate"] as Style;
                leftArrow.SetBinding(Grid.VisibilityProperty, arrowsLeftVisibilityBinding);

                Image leftArrowImage = new Image();
                leftArrowImage.Width = 16;
                leftArrowImage.Height = 16;
                leftArrowImage.Source = new BitmapImage(new Uri(@"..\Images\Back.png", UriKind.Relative));
                leftArrow.Content = leftArrowImage;

                // Buttons act on PreviewMouseLeftButtonUp, not Click; each handler finds the
                // picker through the StackPanel that holds both.
                leftArrow.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(leftArrow_PreviewMouseLeftButtonUp);

                RadButton rightArrow = new RadButton();
                rightArrow.Margin = new Thickness() { Right = 5 };
                rightArrow.ToolTip = "Next interval";
                rightArrow.Style = Resources["ChartButtonItemTemplate"] as Style;
                // This local Hidden value is replaced by the binding set below.
                rightArrow.Visibility = Visibility.Hidden;

                Image nextArrowImage = new Image();
                nextArrowImage.Width = 16;
                nextArrowImage.Height = 16;
                nextArrowImage.Source = new BitmapImage(new Uri(@"..\Images\Next.png", UriKind.Relative));
                rightArrow.Content = nextArrowImage;

                rightArrow.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(rightArrow_PreviewMouseLeftButtonUp);
                rightArrow.SetBinding(Grid.VisibilityProperty, arrowsRightVisibilityBinding);

                RadButton startArrow = new RadButton();
                startArrow.Margin = new Thickness() { Right = 5 };
                startArrow.ToolTip = "Jump to start";
                startArrow.Style = Resources["ChartButtonItemTemplate"] as Style;

                Image startArrowImage = new Image();
                startArrowImage.Width = 16;
                startArrowImage.Height = 16;
                startArrowImage.Source = new BitmapImage(new Uri(@"..\Images\First.png", UriKind.Relative));
                startArrow.Content = startArrowImage;

                startArrow.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(goToStart_PreviewMouseLeftButtonUp);
                startArrow.SetBinding(Grid.VisibilityProperty, arrowsLeftVisibilityBinding);

                RadButton endArrow = new RadButton();
                endArrow.Margin = new Thickness() { Right = 10 };
                endArrow.ToolTip = "Jump to end";
                endArrow.Style = Resources["ChartButtonItemTemplate"] as Style;
                endArrow.Visibility = Visibility.Hidden;

                Image endArrowImage = new Image();
                endArrowImage.Width = 16;
                endArrowImage.Height = 16;
                endArrowImage.Source = new BitmapImage(new Uri(@"..\Images\Last.png", UriKind.Relative));
                endArrow.Content = endArrowImage;

                endArrow.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(goToEnd_PreviewMouseLeftButtonUp);
                endArrow.SetBinding(Grid.VisibilityProperty, arrowsRightVisibilityBinding);

                // Picker first, then start, back, next and end. The button handlers rely on the
                // picker sharing this StackPanel with the buttons.
                arrowsStakPanel.Children.Add(calendar);
                arrowsStakPanel.Children.Add(startArrow);
                arrowsStakPanel.Children.Add(leftArrow);
                arrowsStakPanel.Children.Add(rightArrow);
                arrowsStakPanel.Children.Add(endArrow);

                toolGrid.Children.Add(arrowsStakPanel);

                // Plain title strings; ChartComboBox_OnSelectionChanged matches them against each
                // chart's ChartViewModel.Header, so titles and headers must agree for focusing to
                // work.
                foreach (var chartModel in chartViewModel.ChartDataList)
                {
                    chartListComboBox.Items.Add(chartModel.ChartTitle);
                }

                toolPanel.Children.Add(chartListComboBox);

                //Adding mouse wheel event handler to scroll viewer
                ScrollViewer scroll = this.ParentOfType<ScrollViewer>();
                // ParentOfType walks up the visual tree, so the wheel handler is attached only if
                // the view is already inside a ScrollViewer when the layout is built.
                if (scroll != null)
                {
                    scroll.PreviewMouseWheel += new MouseWheelEventHandler(scroll_MouseWheel);
                }

                // The two branches are mutually exclusive; both attach the toolbar at row 0 of the
                // nearest ancestor Grid and advance rowIndex, and neither attaches it when no such
                // Grid exists.
                if (!chartViewModel.IsDatabasePerformance)
                {
                    Grid grid = grdChartView.ParentOfType<Grid>();

                    if (grid != null)
                    {
                        toolGrid.Children.Add(toolPanel);
                        grid.Children.Add(toolGrid);
                        Grid.SetRow(toolGrid, 0);

                        rowIndex++;
                    }
                }
                    
                // Database-performance mode adds the database label and selector to toolPanel
                // before the toolbar is attached.
                if (chartViewModel.IsDatabasePerformance)
                {
                    RadComboBox databaseComboBox = new RadComboBox();
                    databaseComboBox.HorizontalAlignment = HorizontalAlignment.Left;
                    databaseComboBox.VerticalAlignment = VerticalAlignment.Center;
                    databaseComboBox.Width = 150;
                    databaseComboBox.Height = 25;
                    databaseComboBox.Margin = new Thickness() { Left = 5 };

                    // Items come from DataContext.ChildViewModel.DatabaseList of the enclosing
                    // MainWindow, passed through CollectionViewConverter with the parameter
                    // "DatabaseName".
                    Binding databaseListBinding = new Binding();
                    databaseListBinding.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(MainWindow), 1);
                    databaseListBinding.Path = new PropertyPath("DataContext.ChildViewModel.DatabaseList");
                    databaseListBinding.Mode = BindingMode.TwoWay;
                    databaseListBinding.NotifyOnSourceUpdated = true;

                    databaseListBinding.Converter = new CollectionViewConverter();
                    databaseListBinding.ConverterParameter = "DatabaseName";

                    databaseComboBox.SetBinding(Selector.ItemsSourceProperty, databaseListBinding);
                    databaseComboBox.AddHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler(DatabaseComboBox_OnSelectionChanged));

                    // TryFindResource returns null when the resource is missing, which leaves the
                    // combo box's default item template.
                    DataTemplate comboBoxItemTemplate = Application.Current.TryFindResource("DataComboBoxItemTemplate") as DataTemplate;
                    databaseComboBox.ItemTemplate = comboBoxItemTemplate;

                    // SelectedItem is bound two-way to SelectedDatabase, whose Id the alert
                    // filters below and in DatabaseComboBox_OnSelectionChanged compare with.
                    Binding databaseSelectedItemBinding = new Binding();

                    databaseSelectedItemBinding.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(MainWindow), 1);
                    databaseSelectedItemBinding.Path = new PropertyPath("DataContext.ChildViewModel.SelectedDatabase");
                    databaseSelectedItemBinding.Mode = BindingMode.TwoWay;
                    databaseSelectedItemBinding.NotifyOnSourceUpdated = true;

                    databaseComboBox.SetBinding(Selector.SelectedItemProperty, databaseSelectedItemBinding);

                    Label selectedDatabaseLabel = new Label() { Content = "Selected database:", Margin = new Thickness() { Left = 10 } };
                    toolPanel.Children.Add(selectedDatabaseLabel);

                    toolPanel.Children.Add(databaseComboBox);

                    Grid grid = grdChartView.ParentOfType<Grid>();

                    if (grid != null)
                    {
                        toolGrid.Children.Add(toolPanel);
                        grid.Children.Add(toolGrid);
                        Grid.SetRow(toolGrid, 0);

                        rowIndex++;
                    }
                }

                // The server info panel always takes the first content row, before the charts.
                axServerInfoPanel serverInfoPanel = new axServerInfoPanel();
                grdChartView.Children.Add(serverInfoPanel);                
                Grid.SetRow(serverInfoPanel, rowIndex);
                rowIndex++;

                // One chart per ChartDataList entry, in list order, each in the next row.
                foreach (var data in chartViewModel.ChartDataList)
                {
                    MonitorValueDateChart chart = new MonitorValueDateChart();

                    // The path is resolved against the DataContext the chart inherits from the
                    // view; with DictionaryKey 3 it reads ChildViewModelsDictionary[3]. The key is
                    // placed into the path text as is.
                    Binding binding = new Binding("ChildViewModelsDictionary[" + data.DictionaryKey + "]");
                    binding.NotifyOnSourceUpdated = true;

                    chart.Margin = new Thickness { Bottom = 5, Left = 5, Right = 5, Top = 5 };
                    chart.SetBinding(DataContextProperty, binding);

                    // Alerts of this view's server only; the query is deferred, so each Where
                    // below filters the whole alert list again.
                    var alerts = ViewModelLocator.Main.Alerts.Where(o => o.ServerId == chartViewModel.Server.Id);
                    List<MonitorAlertView> alertsForMeasurement = new List<MonitorAlertView>();
                    // Outside database-performance mode every alert on a listed measurement is
                    // kept; a GUID listed twice adds its alerts twice.
                    if (!chartViewModel.IsDatabasePerformance)
                    {
                        foreach (var measurement in data.MeasurementGuids)
                        {
                            if (alerts.Where(o => o.MeasurementId == measurement).Count() != 0)
                            {
                                foreach (var alert in alerts.Where(o => o.MeasurementId == measurement))
                                {
                                    alertsForMeasurement.Add(alert);
                                }
                            }
                        }
                    }
                    // In database-performance mode alerts must also belong to SelectedDatabase,
                    // which has to be set whenever a listed measurement has alerts on this server,
                    // because its Id is read then.
                    if (chartViewModel.IsDatabasePerformance)
                    {
                        foreach (var measurement in data.MeasurementGuids)
                        {
                            if (alerts.Where(o => o.MeasurementId == measurement).Count() != 0)
                            {
                                foreach (var alert in alerts.Where(o => o.MeasurementId == measurement && o.DatabaseId == chartViewModel.SelectedDatabase.Id))
                                {
                                    alertsForMeasurement.Add(alert);
                                }
                            }
                        }
                    }

                    // The list is fixed at build time; DatabaseComboBox_OnSelectionChanged assigns
                    // a new one when the database changes.
                    chart.cntrlAlertPanel.AlertsForMeasurements = alertsForMeasurement;

                    // Each chart's height and width are bound two-way to ChartHeight and
                    // ChartWidth of this view's DataContext, found through the nearest
                    // UniversalChartView ancestor.
                    Binding chartHeightBinding = new Binding();
                    chartHeightBinding.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(UniversalChartView), 1);
                    chartHeightBinding.Path = new PropertyPath("DataContext.ChartHeight");
                    chartHeightBinding.Mode = BindingMode.TwoWay;
                    chartHeightBinding.NotifyOnSourceUpdated = true;

                    chart.SetBinding(FrameworkElement.HeightProperty, chartHeightBinding);

                    Binding chartWidthBinding = new Binding();
                    chartWidthBinding.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(UniversalChartView), 1);
                    chartWidthBinding.Path = new PropertyPath("DataContext.ChartWidth");
                    chartWidthBinding.Mode = BindingMode.TwoWay;
                    chartWidthBinding.NotifyOnSourceUpdated = true;

                    chart.SetBinding(FrameworkElement.WidthProperty, chartWidthBinding);

                    grdChartView.Children.Add(chart);
                    Grid.SetRow(chart, rowIndex);
                    rowIndex++;
                }
            }
        }

        /// <summary>
        /// Executes when right arrow on chart view is clicked
        /// Moves chart view to the next interval
        /// </summary>
        private void rightArrow_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The sender is one of the toolbar buttons; its StackPanel ancestor is
            // arrowsStakPanel, whose first RadDateTimePicker is the view's picker.
            RadButton rightArrow = sender as RadButton;
            if (rightArrow != null)
            {
                var parentControl = rightArrow.ParentOfType<StackPanel>();
                if (parentControl != null)
                {
                    RadDateTimePicker calendar = parentControl.ChildrenOfType<RadDateTimePicker>().First();
                    if (calendar != null)
                    {
                        var chartMinutesLoaded = ApplicationOptions.Instance.LayoutOptions.ChartValuesLoadedInMinutes;
                        // Rebuilds the selected moment from the separate date and time parts; both
                        // must have a value.
                        DateTime currentDateTime = new DateTime(calendar.SelectedDate.Value.Year, calendar.SelectedDate.Value.Month,
                        calendar.SelectedDate.Value.Day, calendar.SelectedTime.Value.Hours, calendar.SelectedTime.Value.Minutes, calendar.SelectedTime.Value.Seconds,
                        calendar.SelectedTime.Value.Milliseconds);

                        // Moves one window forward: with a 60-minute window, 23:30 becomes 00:30
                        // of the next day, which is why both date and time are written back.
                        DateTime newDateTime = currentDateTime.AddMinutes(chartMinutesLoaded);
                       
                        // Writing the picker raises calendar_SelectionChanged, which pulls a
                        // moment at or past now back to the newest window, hides the forward
                        // arrows at the end and updates SelectedDayToShow.
                        calendar.SelectedDate = newDateTime.Date;
                        calendar.SelectedTime = newDateTime.TimeOfDay;

                        // After moving forward there is earlier data again, so the back arrows are
                        // shown; only calendar_SelectionChanged and goToStart hide them.
                        UniversalChartViewModel chartViewModel = DataContext as UniversalChartViewModel;
                        if (chartViewModel != null)
                            chartViewModel.LeftArrowsVisibility = Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// Executes when left arrow on chart view is clicked
        /// Moves chart view to the previous interval
        /// </summary>
        private void leftArrow_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            RadButton leftArrow = sender as RadButton;
            if (leftArrow != null)
            {
                var parentControl = leftArrow.ParentOfType<StackPanel>();
                if (parentControl != null)
                {
                    RadDateTimePicker calendar = parentControl.ChildrenOfType<RadDateTimePicker>().First();
                    if (calendar != null)
                    {
                        var chartMinutesLoaded = ApplicationOptions.Instance.LayoutOptions.ChartValuesLoadedInMinutes;
                        DateTime currentDateTime = new DateTime(calendar.SelectedDate.Value.Year, calendar.SelectedDate.Value.Month,
                        calendar.SelectedDate.Value.Day, calendar.SelectedTime.Value.Hours, calendar.SelectedTime.Value.Minutes, calendar.SelectedTime.Value.Seconds,
                        calendar.SelectedTime.Value.Milliseconds);

                        // Moves one window back: 13:30 with a 60-minute window becomes 12:30. No
                        // lower bound is applied here; calendar_SelectionChanged hides the back
                        // arrows once the minimum is reached.
                        DateTime newDateTime = currentDateTime.AddMinutes(-chartMinutesLoaded);

                        calendar.SelectedDate = newDateTime.Date;
                        calendar.SelectedTime = newDateTime.TimeOfDay;

                        UniversalChartViewModel chartViewModel = DataContext as UniversalChartViewModel;

                        // After moving back there is newer data again, so the forward arrows are
                        // shown.
                        if (chartViewModel != null)
                            chartViewModel.RightArrowsVisibility = Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// Executes when start arrow on chart view is clicked
        /// Moves chart view to its start
        /// </summary>
        private void goToStart_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            RadButton goToStartArrow = sender as RadButton;
            if (goToStartArrow != null)
            {
                var parentControl = goToStartArrow.ParentOfType<StackPanel>();
                if (parentControl != null)
                {
                    RadDateTimePicker calendar = parentControl.ChildrenOfType<RadDateTimePicker>().First();
                    if (calendar != null)
                    {
                        var chartMinutesLoaded = ApplicationOptions.Instance.LayoutOptions.ChartValuesLoadedInMinutes;

                        UniversalChartViewModel chartViewModel = DataContext as UniversalChartViewModel;

                        if (chartViewModel != null)
                        {
                            // Jumps to CalendarMinimumValue cut to whole seconds, the same value
                            // used for DisplayDateStart and for the back-arrow test.
                            calendar.SelectedDate = new DateTime(chartViewModel.CalendarMinimumValue.Year, chartViewModel.CalendarMinimumValue.Month,
                                chartViewModel.CalendarMinimumValue.Day);

                            calendar.SelectedTime = new TimeSpan(chartViewModel.CalendarMinimumValue.Hour, 
                                chartViewModel.CalendarMinimumValue.Minute, chartViewModel.CalendarMinimumValue.Second);

                            // Visibility is also set directly here; calendar_SelectionChanged
                            // hides the back arrows as well, because the new value equals the
                            // minimum.
                            chartViewModel.LeftArrowsVisibility = Visibility.Hidden;
                            chartViewModel.RightArrowsVisibility = Visibility.Visible;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Executes when end arrow on chart view is clicked
        /// Moves chart view to its end
        /// </summary>
        private void goToEnd_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            RadButton goToEndArrow = sender as RadButton;
            if (goToEndArrow != null)
            {
                var parentControl = goToEndArrow.ParentOfType<StackPanel>();
                if (parentControl != null)
                {
                    RadDateTimePicker calendar = parentControl.ChildrenOfType<RadDateTimePicker>().First();
                    if (calendar != null)
                    {
                        var chartMinutesLoaded = ApplicationOptions.Instance.LayoutOptions.ChartValuesLoadedInMinutes;
                        // Jumps to the newest window, computed from the current clock exactly as
                        // at startup.
                        var tmpDate = DateTime.Now.AddMinutes(-chartMinutesLoaded);

                        calendar.SelectedDate = tmpDate.Date;
                        calendar.SelectedTime = tmpDate.TimeOfDay;

                        UniversalChartViewModel chartViewModel = DataContext as UniversalChartViewModel;

                        if (chartViewModel != null)
                        {
                            // At the end there is earlier data but nothing newer, hence back
                            // visible and forward hidden.
                            chartViewModel.LeftArrowsVisibility = Visibility.Visible;
                            chartViewModel.RightArrowsVisibility = Visibility.Hidden;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Executes when calendar selection has been changed
        /// </summary>
        void calendar_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Does nothing until the DataContext is a UniversalChartViewModel; otherwise each call
            // ends by writing the picker's value, cut to whole seconds and given the local offset
            // by DateTimeOffset, to SelectedDayToShow.
            UniversalChartViewModel chartViewModel = DataContext as UniversalChartViewModel;

            if (chartViewModel != null)
            {
                var calendar = sender as RadDateTimePicker;
                if (calendar != null)
                {

                    // Check if calendar date is missing or not in the past and set default value if true
                    if (calendar.SelectedValue == null || calendar.SelectedValue >= DateTime.Now)
                    {
                        // A missing selection, or one at or after now, is reset to now minus the
                        // window, the same start used at startup and by goToEnd.
                        var minutes = ApplicationOptions.Instance.LayoutOptions.ChartValuesLoadedInMinutes;
                        var temp = DateTime.Now.AddMinutes(-minutes);

                        calendar.SelectedDate = temp.Date;
                        calendar.SelectedTime = temp.TimeOfDay;
                    }

                    // Set visibility of arrows correctly: none to the left at the start of the data,
                    // none to the right in the latest window
                    var latestStart = DateTime.Now.AddMinutes(-ApplicationOptions.Instance.LayoutOptions.ChartValuesLoadedInMinutes);
                    // Both tests use the picker's combined value, and only hiding happens here;
                    // the button handlers show arrows again. At or before the minimum (to whole
                    // seconds) the back arrows hide and the forward test is skipped.
                    if (calendar.SelectedValue <= new DateTime(chartViewModel.CalendarMinimumValue.Year, chartViewModel.CalendarMinimumValue.Month,
                         chartViewModel.CalendarMinimumValue.Day, chartViewModel.CalendarMinimumValue.Hour,
                         chartViewModel.CalendarMinimumValue.Minute, chartViewModel.CalendarMinimumValue.Second))
                    {
                        chartViewModel.LeftArrowsVisibility = Visibility.Hidden;
                    }
                    else if (calendar.SelectedDate > latestStart.Date || (calendar.SelectedDate == latestStart.Date &&
                       calendar.SelectedTime >= new TimeSpan(latestStart.Hour, latestStart.Minute, 0)))
                    {
                        // The forward test works to the minute: with now at 14:30:45 and a
                        // 60-minute window, latestStart is 13:30:45, so any selection from
                        // 13:30:00 on that day, or any later date, hides the forward arrows.
                        chartViewModel.RightArrowsVisibility = Visibility.Hidden;
                    }

                    // Set selected time span in viewmodel
                    chartViewModel.SelectedDayToShow = new DateTimeOffset(
                        new DateTime(
                            calendar.SelectedDate.Value.Year, 
                            calendar.SelectedDate.Value.Month, 
                            calendar.SelectedDate.Value.Day, 
                            calendar.SelectedTime.Value.Hours, 
                            calendar.SelectedTime.Value.Minutes,
                            calendar.SelectedTime.Value.Seconds));                    
                }
            }
        }

        /// <summary>
        /// Executes when scrolling chart view
        /// </summary>
        private void scroll_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Wheel scrolling in the parent ScrollViewer clears the chart selector, so choosing
            // the same title again raises SelectionChanged and focuses that chart again.
            if (chartListComboBox != null && chartListComboBox.SelectedItem != null && chartListComboBox.SelectedItem.ToString() != string.Empty)
            {
                chartListComboBox.SelectedItem = null;
            }
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Clears every binding set on this control itself whenever its DataContext changes;
            // bindings on child elements are not touched by this call.
            BindingOperations.ClearAllBindings(this);
        }

        private void DatabaseComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var chartViewModel = DataContext as UniversalChartViewModel;
            if (chartViewModel != null)
            {
                // Only database-performance mode filters alerts by database, so other modes ignore
                // database changes.
                if (chartViewModel.IsDatabasePerformance)
                {
                    // Recomputes each chart's alert list for the new SelectedDatabase, with the
                    // same server and database filters as InitializeLayout.
                    var alerts = ViewModelLocator.Main.Alerts.Where(o => o.ServerId == chartViewModel.Server.Id);

                    foreach (var data in chartViewModel.ChartDataList)
                    {
                        // A fresh list per chart, filled across all of its measurements.
                        var alertsForChosenMeasurements = new List<MonitorAlertView>();

                        foreach (var measurement in data.MeasurementGuids)
                        {
                            // Measurements with no alert on this server are skipped, so a chart
                            // none of whose measurements has such an alert is not reassigned and
                            // keeps its previous list.
                            if (alerts.Where(o => o.MeasurementId == measurement).Count() != 0)
                            {
                                foreach (var alert in alerts.Where(o => o.MeasurementId == measurement && o.DatabaseId == chartViewModel.SelectedDatabase.Id))
                                {
                                    alertsForChosenMeasurements.Add(alert);
                                }

                                // The chart is matched by its view model's Header equal to
                                // ChartTitle; each qualifying measurement assigns the same list
                                // object again after adding its alerts.
                                var chartForMeasurement = this.ChildrenOfType<MonitorValueDateChart>().Where(chart => chart.DataContext != null
                                    && (chart.DataContext as ChartViewModel).Header == data.ChartTitle).FirstOrDefault();

                                if (chartForMeasurement != null)
                                {
                                    chartForMeasurement.cntrlAlertPanel.AlertsForMeasurements = alertsForChosenMeasurements;
                                }
                            }
                        }
                    }
                }
            }
        }

        private void ChartComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender != null)
            {
                // Clearing the selection from the mouse-wheel handler also lands here, with a null
                // SelectedItem, and does nothing.
                if (chartListComboBox.SelectedItem != null)
                {
                    var selectedChartTitle = chartListComboBox.SelectedItem.ToString();
                    // First chart whose ChartViewModel.Header equals the selected title; a title
                    // with no matching chart leaves focus unchanged.
                    MonitorValueDateChart chart = this.ChildrenOfType<MonitorValueDateChart>().Where(chartForMeasurement => chartForMeasurement.DataContext != null
                        && (chartForMeasurement.DataContext as ChartViewModel).Header == selectedChartTitle).FirstOrDefault();

                    if (chart != null)
                    {
                        // Charts are made focusable only here, so Focus can move keyboard focus to
                        // the chosen one.
                        chart.Focusable = true;
                        chart.Focus();
                    }
                }
            }
        }
    }
}
