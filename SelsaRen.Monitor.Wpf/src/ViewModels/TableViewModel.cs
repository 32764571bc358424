using System;
using System.Collections.Generic;
using System.Linq;

using SelsaRen.Monitor.Crd.Api;
using SelsaRen.Monitor.Shared.DotNet;
using SelsaRen.Monitor.Shared.Scheduler;
using SelsaRen.Monitor.Wpf.Helpers;

// ReSharper disable ExplicitCallerInfoArgument
namespace SelsaRen.Monitor.Wpf.ViewModels
{
    /// <summary>
    /// Class which holds data for measurement type.
    /// </summary>
    public class TableData : NotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets the unique identifier of measurement.
        /// </summary>
        /// <value>
        /// The unique identifier of measurement.
        /// </value>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the name of measurement.
        /// </summary>
        /// <value>
        /// The name of measurement.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the type of the monitoring performance.
        /// </summary>
        /// <value>
        /// The type of the monitoring performance.
        /// </value>
        public string PerformanceType { get; set; }

        /// <summary>
        /// Gets or sets the metric group. Measurement can belong to more then one group.
        /// </summary>
        /// <value>
        /// The metric group.
        /// </value>
        public string MetricGroup { get; set; }

        /// <summary>
        /// Gets or sets the last measured value.
        /// </summary>
        /// <value>
        /// The last measured value.
        /// </value>
        public double? LastValue
        {
            get
            {
                return m_lastValue;
            }
            set
            {
                m_lastValue = value;
                Notify(() => LastValue);
            }
        }

        private double? m_lastValue;

        /// <summary>
        /// Gets or sets the unit of measurement for property LastValue. Unit can have values as bytes, milliseconds etc.
        /// </summary>
        /// <value>
        /// The unit of measurement.
        /// </value>
        public string Unit { get; set; }

        /// <summary>
        /// Gets or sets the time of measurement.
        /// </summary>
        /// <value>
        /// The measured at.
        /// </value>
        public DateTime MeasuredAt
        {
            get
            {
                return m_measuredAt;
            }
            set
            {
                m_measuredAt = value;
                Notify(() => MeasuredAt);
            }
        }
        private DateTime m_measuredAt;
        /// <summary>
        /// Gets or sets the description of measurement.
        /// </summary>
        /// <value>
        /// The description of measurement.
        /// </value>
        public string Description { get; set; }
    }

    /// <summary>
    /// ViewModel for table.
    /// </summary>
    /// <seealso cref="SelsaRen.Monitor.Wpf.ViewModels.MonitorViewModelBase" />
    public class TableViewModel:MonitorViewModelBase
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="TableViewModel"/> class.
        /// </summary>
        /// <param name="type">The type of measurement table.</param>
        public TableViewModel(MeasurementType type)
        {
            // ModelType must be set before filling, since FillMeasuredValues selects measurements
            // by this type.
            ModelType = type;
            // Depends on MeasuredValues already existing; InitializeData replaces it with an empty
            // collection, which drops these rows if it runs afterwards.
            FillMeasuredValues();
        }
        #endregion

        #region Implementations

        #region Public methods 
        
        /// <summary>
        /// Fill data
        /// </summary>
        public override void InitializeData()
        {
            base.InitializeData();

            MeasuredValues = new ThreadSafeObservableCollection<TableData>();
       }

        #endregion

        #region Public properties
        /// <summary>
        /// Gets the number of rows.
        /// </summary>
        /// <value>
        /// The number of rows.
        /// </value>
        public int RowCount =>
            MeasuredValues.Count;
        /// <summary>
        /// Add measurement value to table
        /// </summary>
        /// <param name="mmv">Measured value.</param>
        public void AddMeasuredValue(MonitorMeasuredValue mmv)
        {
            // Updates every row whose Id matches; values for unknown measurements are silently
            // ignored, and no new row is added.
            MeasuredValues.Where(x => x.Id == mmv.MeasurementId).ToList().ForEach(x =>
            {
                // Shown in local time, converted from the DateTimeOffset offset.
                x.MeasuredAt = mmv.MeasuredAt.LocalDateTime;
                x.LastValue = mmv.Value;
            });

           
        }

        /// <summary>
        /// Fills the measured values with data.
        /// </summary>
        public void FillMeasuredValues()
        {
            List<MonitorMeasurement> measurements = MainViewModel.GetMeasurementByType(ModelType);

            foreach (var measurement in measurements)
            {

                // LastValue and MeasuredAt stay empty until the first AddMeasuredValue call for
                // that Id.
                MeasuredValues.Add(new TableData()
                {
                    Id = measurement.Id,
                    Description = measurement.Description,
                    PerformanceType = PerformanceTypeToString(measurement.Type),
                    MetricGroup = MetricGroupToString(measurement.Group),
                    Name = measurement.Caption,
                    Unit = measurement.UnitOfMeasurement
                });
            }
        }

        /// <summary>
        /// Metrics group to string.
        /// </summary>
        /// <param name="m">Metric group.</param>
        /// <returns>Friendly name of metrics group.</returns>
        public string MetricGroupToString(MeasurementGroup m)
        {
            switch (m)
            {
                case MeasurementGroup.BufferAndPaging:
                    return @"Buffer and paging";
                case MeasurementGroup.CPUAndNetworking:
                    return @"CPU and networking";
                case MeasurementGroup.Disk:
                    return @"Physical disk";
                case MeasurementGroup.DatabaseGeneral:
                    return @"Database general";
                case MeasurementGroup.Memory:
                    return @"System memory";
                case MeasurementGroup.Paging:
                    return @"Paging";
                case MeasurementGroup.SQLServerMemory:
                    return @"SQL Server memory";
                case MeasurementGroup.SQLServerStatistics:
                    return @"SQL Server statistics";
                // Any group not listed here is shown as "Unknown" rather than throwing an error.
                default:
                    return @"Unknown";
            }
        }

        /// <summary>
        /// Performance type to string.
        /// </summary>
        /// <param name="m">The m.</param>
        /// <returns>User friendly name.</returns>
        public string PerformanceTypeToString(MeasurementType m)
        {
            switch (m)
            {
                case MeasurementType.SystemPerformance:
                    return "System performance";
                case MeasurementType.SQLServerPerformance:
                    return "SQL Server performance";
                case MeasurementType.DatabasePerformance:
                    return "Database performance";
                default:
                    return "Unknown";
            }
        }
        
        /// <summary>
        /// Gets or sets the grid items.
        /// </summary>
        /// <value>
        /// The grid items.
        /// </value>
        public ThreadSafeObservableCollection<TableData> MeasuredValues
        {
            get
            {
                return m_measuredValues;
            }
            set
            {
                m_measuredValues = value;
                RaisePropertyChanged(() => MeasuredValues);
            }
        }
        private ThreadSafeObservableCollection<TableData> m_measuredValues;

        /// <summary>
        /// Gets the type of the model.
        /// </summary>
        /// <value>
        /// The type of the model.
        /// </value>
        public MeasurementType ModelType
        {
            get { return m_performanceType; }
            set
            {
                m_performanceType = value; 
            }
        }
        private MeasurementType m_performanceType;
         #endregion
        #endregion
    }
}
