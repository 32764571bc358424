/*
 * Keeps the data series of one chart filled and scaled. The constructor makes one DataSerie per
 * device of each data source config, or one without a device, registers for date and range
 * messages, then loads a first time window. LoadData fetches values for all configs on a
 * background task and passes them to AddMeasuredValue, which merges them into each series on the
 * UI thread, trimming old points while the live window is shown. Each series then gets a stored
 * data range, from which RecalculateYAxisMaxMin derives padded vertical axis ranges and broadcasts
 * a refresh message.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using SelsaRen.Common.Logging;
using SelsaRen.Monitor.Crd.Api;
using SelsaRen.Monitor.Shared.Classes;
using SelsaRen.Monitor.Shared.DotNet;
using SelsaRen.Monitor.Wpf.Communication;
using SelsaRen.Monitor.Wpf.Options;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;

namespace SelsaRen.Monitor.Wpf.ViewModels.Charts
{
    public class ChartViewModel : MonitorViewModelBase
    {
        /// <summary>
        /// Filled once in the constructor; afterwards it is only read, from the loading task as
        /// well as from the UI thread.
        /// </summary>
        public ConcurrentBag<DataSerie> Series { get; set; } = new ConcurrentBag<DataSerie>();
        private readonly object m_dataLockObj = new object();

        /// <summary>
        /// Starts true: a chart opens on the live window, where ProcessNewMeasuredValue trims
        /// points that have fallen out of it.
        /// </summary>
        private bool m_isCurrentDataShown = true;

        public bool IsCurrentDataShown
        {
            get { return m_isCurrentDataShown; }
            set
            {
                m_isCurrentDataShown = value;

                // Only a UniversalChartViewModel child view gets its right arrows switched: hidden
                // while the live window is shown, visible for an earlier window. With any other
                // child, only the flag and its notice change.
                var childViewModel = ViewModelLocator.Main.ChildViewModel as UniversalChartViewModel;
                if (childViewModel != null)
                {
                    if (m_isCurrentDataShown)
                    {
                        childViewModel.RightArrowsVisibility =  Visibility.Hidden;
                    }
                    else
                    {
                        childViewModel.RightArrowsVisibility = Visibility.Visible;
                    }
                }

                this.RaisePropertyChanged(() => IsCurrentDataShown);
            }
        }


        private int m_selectedFilter;

        /// <summary>
        /// Holds the hour count last received with a range message, including 1 for the live
        /// window.
        /// </summary>
        public int SelectedFilter
        {
            get { return m_selectedFilter; }
            set
            {
                m_selectedFilter = value;
                this.RaisePropertyChanged(() => SelectedFilter);
            }
        }

        private bool m_isAlertChart;
        public bool IsAlertChart
        {
            get { return m_isAlertChart; }
            set
            {
                m_isAlertChart = value;
                this.RaisePropertyChanged(() => IsAlertChart);
            }
        }

        

        /// <summary>
        /// Per series, the raw data range as X = minimum and Y = maximum, possibly widened to the
        /// alert thresholds. RecalculateYAxisMaxMin turns it into VerticalAxisMaxMin, the padded
        /// range the axes use.
        /// </summary>
        private ConcurrentDictionary<DataSerie, Point> m_seriesDataMaxMinValues = new ConcurrentDictionary<DataSerie, Point>();
        public ConcurrentDictionary<DataSerie, Point> VerticalAxisMaxMin = new ConcurrentDictionary<DataSerie, Point>();

        private DateTime m_selectedPointDate;
        public DateTime SelectedPointDate
        {
            get { return m_selectedPointDate; }
            set
            {
                m_selectedPointDate = value;
                this.RaisePropertyChanged(() => SelectedPointDate);
            }
        }

        private double m_selectedPointValue;
        public double SelectedPointValue
        {
            get { return m_selectedPointValue; }
            set
            {
                m_selectedPointValue = value;
                this.RaisePropertyChanged(() => SelectedPointValue);
            }
        }

        private string m_header = string.Empty;
        public string Header
        {
            get
            {
                return m_header;
            }
            set
            {
                m_header = value;
                this.RaisePropertyChanged(() => Header);
            }
        }

        /// <summary>
        /// Plot height that the axis ranges are computed against; while it is null,
        /// RecalculateYAxisMaxMin does nothing.
        /// </summary>
        public double? m_chartsHeight = null;

        public ChartViewModel(string headerParam, ChartDataSourceConfig[] dscParam = null, DateFilter filter=null)
        {
            Header = headerParam;
            foreach (var dsc in dscParam)
            {
                if (dsc.Devices != null && dsc.Devices.Count > 0)
                {
                    foreach (var device in dsc.Devices)
                    {
                        Series.Add(new DataSerie(dsc,device));
                    }
                }
                else
                {
                    Series.Add(new DataSerie(dsc,null));
                }
            }

            InitializeMessenger();

            // A given filter marks an alert chart, and its window is used as is. Otherwise the
            // window runs from ChartValuesLoadedInMinutes before now to one hour ahead, e.g. 60
            // minutes at 12:00 gives 11:00 to 13:00.
            if (filter != null)
            {
                IsAlertChart = true;
            }
            else
            {
                var now = DateTimeOffset.Now;
                var minus = now.AddMinutes(-ApplicationOptions.Instance.LayoutOptions.ChartValuesLoadedInMinutes);
                filter = new DateFilter(minus, now.AddHours(1));
                IsCurrentDataShown = true;
            }

            LoadData(filter);
        }

        void LoadData(DateFilter filter)
        {
            // Returns at once; IsBusy stays true until the background task finishes, also when it
            // fails, and the hub call's Result blocks only that task.
            IsBusy = true;
            Task.Run(() =>
            {
                try
                {
                    // Each config is requested once, with duplicates dropped by default equality.
                    var source = Series.Select(x => x.Config).Distinct().ToList();
                    List<MonitorMeasuredValue> rawdata = null;

                    // A failed or unreadable reply is logged and treated as no values, so the
                    // placeholders below still move every series onto the new window.
                    try
                    {
                        rawdata =
                            ClientCommunicationManager.Manager.MeasuredValueHub.Invoke<byte[]>(
                                "GetMultipleMeasuredValuesByFilter", source, filter).Result.DeserializeCompress<IEnumerable<MonitorMeasuredValue>>().ToList();
                    }
                    catch (Exception exinner)
                    {
                        Logger.Exception(exinner);
                    }

                    if (rawdata == null)
                    {
                        rawdata = new List<MonitorMeasuredValue>();
                    }

                    foreach (var serie in Series)
                    {
                        var hasDevice = serie.DeviceId != null;
                        // A series with a device matches only values of that device; one without a
                        // device matches every value of its measurement. A series matching nothing
                        // gets two placeholder values, one second before the window's start and
                        // one second after its end. Without them, ProcessNewMeasuredValue would
                        // skip that series and, with clearData true, leave its points from the
                        // previous window in place.
                        if (
                            !rawdata.Any(
                                x =>
                                    x.MeasurementId == serie.Config.MeasurementId &&
                                    (hasDevice && serie.DeviceId == x.DeviceId || !hasDevice)))
                        {
                            rawdata.Add(serie.CreateDummyData(filter.StartDate.Value.AddSeconds(-1)));
                            rawdata.Add(serie.CreateDummyData(filter.EndDate.Value.AddSeconds(1)));
                        }
                    }

                    // clearData true replaces each series' points instead of appending to them.
                    AddMeasuredValue(rawdata.ToList(),true);
                }
                catch (Exception ex)
                {
                    Logger.Exception(ex);
                }
                finally
                {
                    IsBusy = false;
                }
            });
        }

        private void InitializeMessenger()
        {
            MessengerInstance.Register<NotificationMessage>(this, MSG_CHANGE_CHART_DATE,
                msg =>
                {
                    DateTimeOffset date;
                    if (DateTimeOffset.TryParse(msg.Notification, out date))
                    {
                        IsCurrentDataShown = false;
                        var changeInMinutes = ApplicationOptions.Instance.LayoutOptions.ChartValuesLoadedInMinutes;

                        // The chosen window counts as live when it starts less than three minutes
                        // short of a full window before now. Example with 60 minutes: a start 50
                        // minutes ago is live, and one 58 minutes ago is not.
                        if ((DateTimeOffset.Now - date).TotalMinutes < changeInMinutes - 3)
                        {
                            IsCurrentDataShown = true;
                        }
                        LoadData(new DateFilter(date,date.AddMinutes(changeInMinutes)));
                        // The chart panels' horizontal axis shows the new window, as "max#min".
                        Messenger.Default.Send(new NotificationMessage(date.AddMinutes(changeInMinutes) + "#" + date), MSG_CHANGE_HORIZ_AXIS);
                    }
                });

            // The chart range buttons (24 hours, 7 days, 30 days) send their range in hours; 1 means
            // none is checked and goes back to the live window the chart starts with. A range is a
            // fixed window, so pushed values are neither added nor trimmed while it is shown.
            MessengerInstance.Register<NotificationMessage>(this, MSG_CHART_DATA_FILTERED,
                msg =>
                {
                    int hours;
                    if (!IsAlertChart && int.TryParse(msg.Notification, out hours))
                    {
                        SelectedFilter = hours;
                        var now = DateTimeOffset.Now;
                        // Example: 24 gives a window from 1440 minutes before now to one hour
                        // ahead, while 1 uses ChartValuesLoadedInMinutes instead. Alert charts
                        // ignore these messages.
                        var minutes = hours == 1 ? ApplicationOptions.Instance.LayoutOptions.ChartValuesLoadedInMinutes : hours * 60;
                        IsCurrentDataShown = hours == 1;
                        LoadData(new DateFilter(now.AddMinutes(-minutes), now.AddHours(1)));
                        Messenger.Default.Send(new NotificationMessage(now.AddHours(1) + "#" + now.AddMinutes(-minutes)), MSG_CHANGE_HORIZ_AXIS);
                    }
                });
        }

        public const string MSG_REFRESH_VERT_AXIS_MAX_MIN = "RecalculateVertAxisMaxMinY";
        public const string MSG_CHART_DATA_FILTERED = "FilterChartData";
        public const string MSG_CHANGE_CHART_COLORS = "ChangeChartColors";
        public const string MSG_CHANGE_CHART_DATE = "ChangeChartDate";
        public const string MSG_CHANGE_HORIZ_AXIS = "ChangeChartHorizontalAxis";
        public void AddMeasuredValue(IEnumerable<MonitorMeasuredValue> mmvList, bool clearData, DataSerie serie = null)
        {
            // Axis ranges are recomputed only when the merge reports a changed stored range. A
            // given serie limits that to one series; otherwise every series is redone.
            var addedData = ProcessNewMeasuredValue(mmvList, clearData);
            if (addedData)
            {
                if (serie == null)
                {
                    foreach (var ser in Series)
                    {
                        RecalculateYAxisMaxMin(ser);
                    }
                }
                else
                {
                    RecalculateYAxisMaxMin(serie);
                }
            }
        }

        private Size m_chartZoom;
        /// <summary>
        /// ChartZoom and ChartZoomX set each other, and the equality check in ChartZoomX ends the
        /// loop. Setting ChartZoom to (2, 3) from 1 makes ChartZoomX 2, which sets ChartZoom to (2,
        /// 1); that width 2 now matches, so the loop returns. When the width already matches, the
        /// height is kept.
        /// </summary>
        public Size ChartZoom
        {
            get
            {
                return m_chartZoom;
            }
            set
            {
                m_chartZoom = value;
                this.RaisePropertyChanged(() => ChartZoom);
                ChartZoomX = ChartZoom.Width;
            }
        }

        private double m_chartZoomX;
        public double ChartZoomX
        {
            get
            {
                return m_chartZoomX;
            }
            set
            {
                // Widths below 1, zero included, are raised to 1, e.g. 0.5 becomes 1.
                if(value <1 || value == 0)
                {
                    value = 1;
                }
                if(value == m_chartZoomX)
                {
                    return;
                }
                m_chartZoomX = value;
                this.RaisePropertyChanged(() => ChartZoomX);
                ChartZoom = new Size(ChartZoomX,1);
            }
        }
        
        private RelayCommand m_cmdResetZoom;
        public RelayCommand CmdResetZoom
        {
            get
            {
                return m_cmdResetZoom ??
                       (m_cmdResetZoom = new RelayCommand(
                           () =>
                           {
                               ChartZoom = new Size(1, 1);
                           }));
            }
        }

        private bool ProcessNewMeasuredValue(IEnumerable<MonitorMeasuredValue> mmvList, bool clearsource)
        {
            // Returns what SetSeriesDataMaxMinValues reported for the last series that received
            // values, as each result replaces the one before. It returns false for a null or empty
            // list or when no series matched.
            var newDataAdded = false;

            if(mmvList == null || (mmvList != null && mmvList.Count() == 0))
            {
                return false;
            }

            foreach (var serie in Series)  
            {
                try
                {
                    var hasDevice = serie.DeviceId != null;
                    var datatoAdd = mmvList.Where(x => x.MeasurementId == serie.Config.MeasurementId && (hasDevice && serie.DeviceId == x.DeviceId || !hasDevice)).ToList();
                    if (datatoAdd.Count() == 0)
                    {
                        continue;
                    }
                    List<MonitorMeasuredValue> dataToRemove = null;

                    // While the live window is shown, points at least ChartValuesLoadedInMinutes
                    // older than the series' current last point are dropped, and they are found
                    // before the new values are added. For example, with 60 minutes and a last
                    // point at 12:00, every point up to 11:00 goes.
                    if (IsCurrentDataShown)
                    {
                        var seriesData = serie.Data;
                        dataToRemove =
                            seriesData.Where(
                                mmv =>
                                    serie.Data.Last().MeasuredAt.Subtract(mmv.MeasuredAt) >= new TimeSpan(0,
                                       ApplicationOptions.Instance.LayoutOptions.ChartValuesLoadedInMinutes, 0)).ToList();
                    }

                    // The update runs on the UI thread, and the calling thread waits on the event
                    // until it is done, so the range below is computed from the updated data.
                    // Called on the UI thread itself, the update runs at once and the event is
                    // already set when waited on. New values are sorted by time among themselves
                    // and appended after the kept points, and one ForceNotifyCollectionChange
                    // follows the whole batch.
                    var evt = new ManualResetEvent(false);
                    DispatcherHelper.CheckBeginInvokeOnUI(
                        () =>
                        {
                            lock (serie)
                            {
                                if (clearsource)
                                {
                                    serie.Data.ClearCollection(false);
                                }
                                serie.Data.RemoveRange(dataToRemove, false);
                                serie.Data.AddRange(datatoAdd.OrderBy(x=>x.MeasuredAt).ToList(), false);
                                serie.Data.ForceNotifyCollectionChange();
                            }

                            evt.Set();
                        }
                    );

                    evt.WaitOne();

                    newDataAdded = SetSeriesDataMaxMinValues(serie);
                }
                catch (Exception ex)
                {
                    // An error in one series is logged, and the loop moves on to the next series.
                    Logger.Exception(ex);
                }
            }
            return newDataAdded;
        }

        /// <param name="recalculate">True drops the stored range first, so it follows the data now
        /// shown (used for the series whose baselines were just shown or hidden)</param>
        public bool SetSeriesDataMaxMinValues(DataSerie serie, bool recalculate = false)
        {
            bool newDataAdded = false;
            Point dropped;
            if (recalculate)
            {
                m_seriesDataMaxMinValues.TryRemove(serie, out dropped);
            }
            var seriedata = serie.Data;
            // An empty series, or one with only null values, reports false and stores nothing new.
            if (seriedata == null || (seriedata != null && (seriedata.Count()==0 || seriedata.All(i => i.Value == null))))
            {
                return false;
            }

            var config = serie.Config;
            // Points without a value are skipped; at least one point has a value here.
            var min = seriedata.Min(mmv => mmv.Value).Value;
            var max = seriedata.Max(mmv => mmv.Value).Value;

            // A series without a stored range takes its data range, widened to the alert
            // thresholds of its config when every series shares one DataSourceConfig. Example:
            // data from 20 to 50 with a low threshold of 60 and a high one of 90 is stored as 20
            // to 90.
            if (!m_seriesDataMaxMinValues.ContainsKey(serie))
            {
                var dataSourceConfigListDistinct = Series.Select(x => x.DataSourceConfig).Distinct().ToList();
                if (dataSourceConfigListDistinct.Count() == 1)
                {
                    //alert thresholds 
                    var alertthresholdslist = new List<double>();
                    //low
                    if (config.AlertThresholdValueLow != null)
                    {
                        alertthresholdslist.Add(config.AlertThresholdValueLow.Value);
                    }
                    //medium
                    if (config.AlertThresholdValueMedium != null)
                    {
                        alertthresholdslist.Add(config.AlertThresholdValueMedium.Value);
                    }
                    //high
                    if (config.AlertThresholdValueHigh != null)
                    {
                        alertthresholdslist.Add(config.AlertThresholdValueHigh.Value);
                    }

                    if (alertthresholdslist.Count > 0)
                    {
                        min = (alertthresholdslist.Min() < min) ? (alertthresholdslist.Min()) : min;
                        max = (alertthresholdslist.Max() > max) ? (alertthresholdslist.Max()) : max;
                    }
                }
                
                m_seriesDataMaxMinValues[serie] = new Point { X = min, Y = max };
                newDataAdded = true;
            }
            else
            {
                // With a stored range, the minimum only moves down, while the maximum becomes the
                // data's current maximum, and the result is always true. Example: a stored range
                // of 20 to 90 and data from 10 to 55 gives 10 to 55.
                if (min < m_seriesDataMaxMinValues[serie].X)
                {
                    m_seriesDataMaxMinValues[serie] = new Point { X = min, Y = m_seriesDataMaxMinValues[serie].Y };
                    newDataAdded = true;
                }
                    
                m_seriesDataMaxMinValues[serie] = new Point { X = m_seriesDataMaxMinValues[serie].X, Y = max };
                newDataAdded = true;
            }
            return newDataAdded;
        }

        /// <summary>
        /// Series left out while baselines are shown (only the first series shows them)
        /// </summary>
        public List<DataSerie> HiddenSeries { get; set; } = new List<DataSerie>();

        public bool IsBaselineShown { get; set; }

        /// <summary>
        /// Loads the series' baseline values (plain and spline) for the time its data spans
        /// </summary>
        public void ShowBaselineValues(DataSerie serie)
        {
            // A failure in either call is logged. When the second call fails, the plain baseline
            // is already replaced, and the spline one keeps its earlier value.
            try
            {
                var filter = new DateFilter(serie.FirstPointDate, serie.LastPointDate);
                serie.BaselineSerieData = SelsaRen.Monitor.Communication.ClientCommunication.Instance.Invoke.GetBaselineValuesByFilter(serie.Config, filter, null, false).ToList();
                serie.SplineBaselineSerieData = SelsaRen.Monitor.Communication.ClientCommunication.Instance.Invoke.GetBaselineValuesByFilter(serie.Config, filter, null, true).ToList();
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
        }

        public void RecalculateYAxisMaxMin(DataSerie serie)
        {
            // Does nothing until both a stored range and the chart height exist.
            if (m_seriesDataMaxMinValues.ContainsKey(serie) && m_chartsHeight.HasValue)
            {
                var minmax = m_seriesDataMaxMinValues[serie];
                // Pads the lower bound by 1% of the data span, never below zero for a series
                // without negative values.
                var p = 0.01; //1 % of the distance between them
                // Room kept above the data: 60 per series, or 30 per series with more than two,
                // e.g. 2 series give 120 and 3 give 90.
                var seriesOffset = Series.Count*60;
                if (Series.Count > 2)
                {
                    seriesOffset = Series.Count*30;
                }

                // A flat series is drawn from 90% to 200% of its value (from 200% to 90% when it
                // is negative); a flat zero keeps its previous range.
                if (minmax.X == minmax.Y)
                {
                    var y = minmax.Y;
                    if (y == 0)
                    {
                        // Returning here also skips the shared-axis merge and the refresh message
                        // below.
                        return;
                    }

                    VerticalAxisMaxMin[serie] = new Point
                    {
                        X = Math.Min((0.9)*y, 2*y),
                        Y = Math.Max((0.9)*y, 2*y)
                    };

                }
                else
                {
                    var dist = (minmax.Y - minmax.X);

                    // Example of the 1% pad: data from 10 to 110 starts at 9, while data from 0.5
                    // to 100.5 would start at -0.5 and is clamped to 0.
                    double min = (minmax.X - dist*p) < 0 && minmax.X >= 0 ? 0 : minmax.X - dist*p;
                     // The top is raised so the data fills the height minus seriesOffset. Example:
                     // height 600, offset 120, lower bound 0 and maximum 48 give 600 * 48 / 480 =
                     // 60, so the axis runs from 0 to 60.
                     double y = (m_chartsHeight.Value * (minmax.Y -min) / (m_chartsHeight.Value - seriesOffset)) + min;
                    
                    VerticalAxisMaxMin[serie] = new Point
                    {
                        X = min,
                        Y = y
                    };
                }

                // Series that don't use a separate axis all get one range, spanning the lowest
                // minimum and highest maximum of every entry in VerticalAxisMaxMin, separate-axis
                // series included. For example, entries of 0 to 60 and 5 to 200 give 0 to 200.
                var linedata = Series.Where(x => !x.DataSourceConfig.UseSeperateYAxis);
                if (linedata.Count() > 0)
                {
                    var min = VerticalAxisMaxMin.Values.Min(o => o.X);
                    var max = VerticalAxisMaxMin.Values.Max(o => o.Y);

                    foreach (var ser in linedata)
                    {
                        VerticalAxisMaxMin[ser] = new Point
                        {
                            X = min,
                            Y = max
                        };
                    }
                }
                // The empty notification only signals that VerticalAxisMaxMin has changed.
                Messenger.Default.Send(new NotificationMessage(""), MSG_REFRESH_VERT_AXIS_MAX_MIN);
            }
        }

        public override void Cleanup()
        {
            // Drops both message registrations, so a cleaned-up chart no longer reloads on date or
            // range messages.
            MessengerInstance.Unregister(this);
            base.Cleanup();
        }
    }
}
