using SelsaRen.Monitor.Crd.Api;
using SelsaRen.Monitor.Crd.Api.PocoObjects;
using SelsaRen.Monitor.Shared.Classes;
using SelsaRen.Monitor.Shared.Scheduler;
using SelsaRen.Monitor.Wpf.Helpers;
using Telerik.Windows.Controls.ChartView;
using System;
using System.Drawing;
using System.Linq;

namespace SelsaRen.Monitor.Wpf.ViewModels.Charts
{
    /// <summary>
    /// Data series of logical points
    /// </summary>
    public class DataSerie
    {
        /// <summary>
        /// Monitor Measurement parmaters
        /// </summary>
        public MonitorMeasurementConfig Config { get; set; }
        /// <summary>
        /// Device associeted with Monitor Measurement parmaters
        /// </summary>
        public MonitorDevices Device { get; set; }

        public ChartDataSourceConfig DataSourceConfig { get; set; }

        /// <summary>
        /// Data collections
        /// </summary>
        public ThreadSafeObservableCollection<MonitorMeasuredValue> Data { get; set; }

        /// <summary>
        /// Represents min y values and max y value for the serie
        /// </summary>
        public Point YAxisMaxMin { get; set; }

        public LinearAxis YAxis { get; set; }

        /// <summary>
        /// Baseline values of the series (plain and spline), loaded while baselines are shown
        /// </summary>
        public System.Collections.Generic.List<MeasurementBaselineValue> BaselineSerieData { get; set; } = new System.Collections.Generic.List<MeasurementBaselineValue>();
        public System.Collections.Generic.List<MeasurementBaselineValue> SplineBaselineSerieData { get; set; } = new System.Collections.Generic.List<MeasurementBaselineValue>();

        /// <summary>
        /// The source (server, database or device) the series' metric is configured for
        /// </summary>
        public Guid SourceId
        {
            get { return Config.SourceId; }
        }

        public Guid? DeviceId
        {
            get
            {
                // Null when the series has no device, which makes GetLegendTitle use the
                // measurement caption.
                return Device == null ? null 
                    : new Guid?(Device.Id);
            }
        }

        public string GetLegendTitle(MonitorMeasurement mm)
        {
            if( DeviceId != null )
            {
                // Hard drive series get a "Disk " prefix; other devices show the bare name.
                return Device.DeviceType == MonitorDeviceType.Harddrive ? "Disk " + Device.DeviceName : Device.DeviceName;
            }
            else
            {
                // The unit shows as "-" when empty. A trailing " -" marks a disabled measurement,
                // for example "CPU [%]  -".
                return mm.Caption + " [" + ((string.IsNullOrEmpty(mm.UnitOfMeasurement)) ? "-" : mm.UnitOfMeasurement) + "] "+ (Config.Enabled ? "" : " -");
            }
        }

        /// <summary>
        /// Returns first data point measured_at date
        /// </summary>
        public DateTimeOffset FirstPointDate
        {
            get
            {
                // With no points the current time is used.
                return Data.Count() >= 1 ? Data[0].MeasuredAt : DateTimeOffset.Now;
            }
        }

        /// <summary>
        /// Returns last data point measured_at date
        /// </summary>
        public DateTimeOffset LastPointDate
        {
            get
            {
                // Needs more than one point. With exactly one point this returns the current time,
                // not that point's time.
                return Data.Count() > 1 ? Data.Last().MeasuredAt : DateTimeOffset.Now;
            }
        }

        /// <summary>
        /// True for the user connections, server availability and database status measurements.
        /// </summary>
        public bool IsSteped
        {
            get
            {
                return Config.MeasurementId == MeasurementGuid.SqlUserConnections
                    || Config.MeasurementId == MeasurementGuid.SqlServerAvailability
                    || Config.MeasurementId == MeasurementGuid.DbDatabaseStatus;
            }
        }

        public DataSerie(ChartDataSourceConfig desc, MonitorDevices device)
        {
            // Config, Device and DataSourceConfig are taken from the arguments. Data always starts
            // empty.
            Config = desc.DataSource;
            Device = device;
            DataSourceConfig = desc;
            Data = new ThreadSafeObservableCollection<MonitorMeasuredValue>();
        }

        /// <summary>
        /// Creates data with null value
        /// </summary>
        /// <param name="date">Data date</param>
        /// <returns>measure data</returns>
        public MonitorMeasuredValue CreateDummyData(DateTimeOffset date)
        {
            return new MonitorMeasuredValue()
            {
                Id = Guid.NewGuid(),
                ServerId = Config.ServerId.Value,
                DatabaseId = Config.DatabaseId,
                MeasurementId = Config.MeasurementId,
                DeviceId = DeviceId,
                MeasuredAt = date,
                Value = null
            };
        }
    }
}
