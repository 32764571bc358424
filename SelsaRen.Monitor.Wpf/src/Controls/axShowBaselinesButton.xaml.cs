/*
 * A button control that toggles a chart's baseline and trendline display and keeps that choice in
 * ApplicationOptions across sessions. A click on the control, when Enabled is true, calls
 * ShowOrHideMetricBaseline(false), which flips the stored flag; a call with true applies the
 * stored flag without flipping it. That method finds the enclosing MonitorValueDateChart and
 * queues the rest of its work on the dispatcher. The queued work picks one of three LayoutOptions
 * dictionaries by chart kind, saves the options, and then updates the chart view model, hidden
 * series, legend colours, line series and Y axis. Last, it calls UpdateImageAndText on
 * showBaselinesButton.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using SelsaRen.Monitor.Crd.Api;
using SelsaRen.Monitor.Shared.Scheduler;
using SelsaRen.Monitor.Wpf.Options;
using SelsaRen.Monitor.Wpf.ViewModels;
using SelsaRen.Monitor.Wpf.ViewModels.Charts;
using SelsaRen.Monitor.Wpf.Views.Data;
using Telerik.Windows.Controls;

namespace SelsaRen.Monitor.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for axShowBaselinesButton.xaml
    /// </summary>
    public partial class axShowBaselinesButton : UserControl
    {
        /// <summary>
        /// Definition of Enabled desendency property.
        /// </summary>
        public static readonly DependencyProperty EnabledProperty = DependencyProperty.Register(
            "Enabled", typeof(bool), typeof(axShowBaselinesButton),
            new PropertyMetadata(false));

        /// <summary>
        /// Constructor.
        /// </summary>
        public axShowBaselinesButton()
        {
            // InitializeComponent creates the named XAML elements, so it must run before
            // buttonImage is touched on the next line.
            InitializeComponent();
            // The starting image is the same one UpdateImageAndText(false) sets, so the control
            // begins in the "show baselines" state.
            buttonImage.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("..\\Images\\Chart-Trendline.png", UriKind.Relative));
        }

        /// <summary>
        /// Enabled property, it determines wether this control is enabled or not,.
        /// </summary>
        public bool Enabled
        {
            // Defaults to false through the metadata, so clicks and hover highlighting do nothing
            // until a caller sets it to true.
            get { return (bool)GetValue(EnabledProperty); }
            set { SetValue(EnabledProperty, value); }
        }

        /// <summary>
        /// When mouse enter on control highlight the title.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonTitle_MouseEnter(object sender, MouseEventArgs e)
        {
            var senderTitle = sender as TextBlock;

            // Bold text and the hand cursor appear only when the control is enabled. A disabled
            // control keeps the arrow cursor so it does not look clickable.
            if (Enabled)
            {
                senderTitle.FontWeight = FontWeights.Bold;
                senderTitle.Cursor = Cursors.Hand;
            }
            else
            {
                senderTitle.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// When mouse leaves title return to normal.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonTitle_MouseLeave(object sender, MouseEventArgs e)
        {
            var senderTitle = sender as TextBlock;

            // Both branches end with the arrow cursor, and the font weight is reset only in the
            // enabled case, because only that case set it to bold.
            if (Enabled)
            {
                senderTitle.FontWeight = FontWeights.Normal;
                senderTitle.Cursor = Cursors.Arrow;
            }
            else
            {
                senderTitle.Cursor = Cursors.Arrow;
            }
        }

        public void UpdateImageAndText(bool isBaselineShown)
        {
            // false gives the "show" text with the normal trendline image, and true gives the
            // "hide" text with the disabled image. The text names the action the next click will
            // take.
            if (isBaselineShown == false)
            {
                buttonTitle.Text = Wpf.Properties.GuiStrings.ShowBaselines;
                buttonImage.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("..\\Images\\Chart-Trendline.png", UriKind.Relative));
            }
            else
            {
                buttonTitle.Text = Wpf.Properties.GuiStrings.HideBaselines;
                buttonImage.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("..\\Images\\Chart-Trendline-Disabled.png", UriKind.Relative));
            }
        }

        /// <summary>
        /// On key mouse up calls the Show/Hide method.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void showBaselinesButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The click is ignored while Enabled is false, so the stored flag can only be toggled
            // on an enabled control.
            if (Enabled)
            {
                ShowOrHideMetricBaseline(false);
            }
        }

        /// <summary>
        /// Show or hide the selected metric baseline and trendline - it grays the legend texts and updates the chart view model.
        /// </summary>
        public void ShowOrHideMetricBaseline(bool isInitialization)
        {
            // The chart is found synchronously, from the visual tree above showBaselinesButton.
            // Everything else runs later on the dispatcher, after this method has returned.
            MonitorValueDateChart chart = showBaselinesButton.ParentOfType<MonitorValueDateChart>();

            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new SendOrPostCallback((param) =>
            {
                var viewModel = chart.DataContext as ViewModels.Charts.ChartViewModel;

                // A chart whose DataContext is not a ChartViewModel is left as it is: nothing is
                // saved and the button is not updated.
                if (viewModel == null)
                {
                    return;
                }

                bool modelSwowBaseline;
                // This stays false when no branch below finds its key in the options. In that case
                // the baselines are hidden and nothing is written back.
                bool showBaseline = false;

                if (viewModel.IsAlertChart && !(chart.Parent is RadPane)) //alert chart
                {
                    // An alert chart's key is its header without spaces plus an id. For example,
                    // header "Cpu Usage" with server Id 7 gives "CpuUsage7". If any series is a
                    // Performance measurement, the id is the selected server's Id, and it is added
                    // only when a server is selected. Otherwise the id is the first series'
                    // SourceId.
                    string key = viewModel.Header.Replace(" ", "");

                    if (viewModel.Series.Where(i => MainViewModel.GetMeasurementTypeById(i.DataSourceConfig.DataSource.MeasurementId) == MeasurementType.Performance).Count() > 0)
                    {
                        if (ViewModelLocator.Main.SelectedHierarchyItem is ServerHierarchyItem)
                        {
                            key += (((ViewModelLocator.Main.SelectedHierarchyItem as ServerHierarchyItem).Model as MonitorServer).Id).ToString();
                        }
                    }
                    else
                    {
                        key += viewModel.Series.First().SourceId.ToString();
                    }

                    if (ApplicationOptions.Instance.LayoutOptions.AlertChartBaselines.ContainsKey(key))
                    {
                        modelSwowBaseline = ApplicationOptions.Instance.LayoutOptions.AlertChartBaselines[key];

                        // Initialization reapplies the stored value, and a click inverts it. For
                        // example, a stored true gives true on load, and a click gives false,
                        // which is then stored.
                        if (isInitialization)
                        {
                            showBaseline = modelSwowBaseline;
                        }
                        else
                        {
                            showBaseline = !modelSwowBaseline;
                        }

                        //if baseline is shown clear it, else show it
                        ApplicationOptions.Instance.LayoutOptions.AlertChartBaselines[key] = showBaseline;
                        // The options are saved right after each change, so the choice persists
                        // for this chart key.
                        ApplicationOptions.Instance.Save();
                    }
                }
                else if (chart.Parent is RadPane) //monitor chart
                {
                    RadPane parent = chart.Parent as RadPane;
                    // Monitor charts hosted in a docking pane are keyed by the pane's
                    // serialization tag, so each docked pane keeps its own setting.
                    string key = RadDocking.GetSerializationTag(parent);

                    if (ApplicationOptions.Instance.LayoutOptions.MonitorChartBaselines.ContainsKey(key))
                    {
                        modelSwowBaseline = ApplicationOptions.Instance.LayoutOptions.MonitorChartBaselines[key];

                        if (isInitialization)
                        {
                            showBaseline = modelSwowBaseline;
                        }
                        else
                        {
                            showBaseline = !modelSwowBaseline;
                        }

                        //if baseline is shown clear it, else show it
                        ApplicationOptions.Instance.LayoutOptions.MonitorChartBaselines[key] = showBaseline;
                        ApplicationOptions.Instance.Save();
                    }
                }
                else if (chart.ChartTitle == Properties.GuiStrings.SqlServerPerformance || chart.ChartTitle == Properties.GuiStrings.WaitStats)
                {
                    ServerHierarchyItem server = ViewModelLocator.Main.SelectedHierarchyItem as ServerHierarchyItem;
                    string key = string.Empty;

                    if (server != null)
                    {
                        MonitorServer monitorServer = server.Model as MonitorServer;

                        // Overview charts are keyed by their title without spaces plus the
                        // selected server's Id, so each server has its own setting for these two
                        // charts.
                        key = chart.ChartTitle.Replace(" ", "") + monitorServer.Id.ToString();
                    }

                    if (ApplicationOptions.Instance.LayoutOptions.OverviewChartBaselines.ContainsKey(key))
                    {
                        modelSwowBaseline = ApplicationOptions.Instance.LayoutOptions.OverviewChartBaselines[key];

                        if (isInitialization)
                        {
                            showBaseline = modelSwowBaseline;
                        }
                        else
                        {
                            showBaseline = !modelSwowBaseline;
                        }

                        //if baseline is shown clear it, else show it
                        ApplicationOptions.Instance.LayoutOptions.OverviewChartBaselines[key] = showBaseline;
                        ApplicationOptions.Instance.Save();
                    }
                }
                viewModel.IsBaselineShown = showBaseline;

                //show only first serie
                if (viewModel.Series.Except(viewModel.HiddenSeries).Count() != 1)
                {
                    viewModel.HiddenSeries = new System.Collections.Generic.List<DataSerie>();

                    if (showBaseline)
                    {
                        viewModel.HiddenSeries.AddRange(viewModel.Series.Except(new System.Collections.Generic.List<DataSerie>() { viewModel.Series.First() }));
                    }
                }

                // Except is deferred, so each enumeration below is evaluated against the
                // HiddenSeries list as it stands at that moment.
                var visibleSources = viewModel.Series.Except(viewModel.HiddenSeries);

                // + metric values text
                var legendTitles = chart.chartLegend.ChildrenOfType<TextBlock>();

                // Every legend TextBlock is greyed first. ShowOrHideLineSeries is then called per
                // series legend title below.
                foreach (var title in legendTitles)
                {
                    title.Foreground = System.Windows.Media.Brushes.LightGray;
                }

                foreach (DataSerie source in viewModel.Series)
                {
                    // When showing, baseline values are loaded for every series, but
                    // ShowOrHideLineSeries is called only for the first visible series. When
                    // hiding, both baseline collections are cleared and the call is made for each
                    // series that has a data source.
                    if (showBaseline)
                    {
                        viewModel.ShowBaselineValues(source);

                        if (source == visibleSources.First())
                        {
                            MonitorMeasurement measurement = MainViewModel.GetMeasurementById(source.DataSourceConfig.DataSource.MeasurementId);

                            chart.ShowOrHideLineSeries(source.GetLegendTitle(measurement));
                        }
                    }
                    else
                    {
                        source.BaselineSerieData.Clear();
                        source.SplineBaselineSerieData.Clear();

                        if (source.DataSourceConfig.DataSource != null)
                        {
                            MonitorMeasurement measurement = MainViewModel.GetMeasurementById(source.DataSourceConfig.DataSource.MeasurementId);

                            chart.ShowOrHideLineSeries(source.GetLegendTitle(measurement));
                        }
                    }
                }

                foreach (DataSerie dataSerie in visibleSources) //- metric values + metric baselines
                {
                    bool isMaxMinChanged = false;

                    // Only the first visible series passes true to SetSeriesDataMaxMinValues. The
                    // Y axis is recalculated only for series where that call reports a change.
                    if (dataSerie == visibleSources.First())
                    {
                        isMaxMinChanged = viewModel.SetSeriesDataMaxMinValues(dataSerie, true);
                    }
                    else
                    {
                        isMaxMinChanged = viewModel.SetSeriesDataMaxMinValues(dataSerie, false);
                    }

                    if (isMaxMinChanged)
                    {
                        viewModel.RecalculateYAxisMaxMin(dataSerie);
                    }
                }

                showBaselinesButton.UpdateImageAndText(showBaseline);
            }
            ), null);
        }
    }
}
