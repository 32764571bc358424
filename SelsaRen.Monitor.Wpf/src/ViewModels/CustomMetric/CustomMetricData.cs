/*
 * Holds the editable fields of a custom metric for a form, with data annotation attributes
 * declaring the rules each field must meet. Every setter stores its value, sets Modified and
 * raises change notices for the property and any property derived from it, so bindings and
 * validation refresh after each edit. The threshold properties carry
 * ConditionalThresholdValidation, which reads TriggersAlerts, Enabled, AlertEnabled, AlertOperator
 * and the three thresholds from this object by reflection, so those property names must keep their
 * current spelling. CalculateMeasurementsSettings turns the whole-number and cumulative flags into
 * a single measurement setting.
 */
using System;
using System.ComponentModel.DataAnnotations;
using SelsaRen.Monitor.Wpf.Helpers;
using SelsaRen.Monitor.Shared.DotNet;

namespace SelsaRen.Monitor.Wpf.ViewModels.CustomMetric
{
    #region CustomMetricData
    public class CustomMetricData : NotifyPropertyChanged
    {
        private string m_metricName = string.Empty;
        private string m_selectedPerformanceType = string.Empty;
        private string m_metricUnit = string.Empty;
        private bool m_useWholeNumbers = false;
        private bool m_isCumulative = false;
        private bool m_triggersAlerts = false;
        private double? m_alertThresholdValueLow = null;
        private double? m_alertThresholdValueMedium = null;
        private double? m_alertThresholdValueHigh = null;
        private long m_metricPeriod = 0;
        private long m_alertPeriod = 0;
        private bool m_alertOperatorAbove = true;
        private string m_queryText;
        private bool m_modified = false;

        public Guid Id { get; set; }
        /// <summary>
        /// The uniqueness rule compares the name with the custom tab names in ApplicationOptions
        /// and with the edited tab's original name.
        /// </summary>
        [Required(ErrorMessage = "Metric name is required")]
        [UniqueTabNameValidation(ErrorMessage = "Metric with the same name already exists")]
        public string MetricName
        {
            get { return m_metricName; }
            set { 
                m_metricName = value;
                // Modified is set on every assignment, even when the value is unchanged.
                Modified = true;
                Notify(() => MetricName);
            }
        }
        [Required(ErrorMessage = "Performance type is required")]
        public string SelectedPerformanceType
        {
            get { return m_selectedPerformanceType; }
            set { 
                m_selectedPerformanceType = value;
                Modified = true;
                Notify(() => SelectedPerformanceType);
                // SelectedPerformanceTypeEnum is computed from this string, so it needs its own
                // change notice.
                Notify(() => SelectedPerformanceTypeEnum);
            }
        }

        public Shared.Scheduler.MeasurementType SelectedPerformanceTypeEnum
        {
            get 
            {
                // Only the exact text "Database performance" maps to Database; anything else,
                // including the empty default, maps to Server.
                return SelectedPerformanceType == "Database performance" ? Shared.Scheduler.MeasurementType.Database : Shared.Scheduler.MeasurementType.Server; 
            }
        }
        public string MetricUnit
        {
            get { return m_metricUnit; }
            set {
                m_metricUnit = value;
                Modified = true;
                Notify(() => MetricUnit);
            }
        }
        public bool UseWholeNumbers
        {
            get { return m_useWholeNumbers; }
            set { 
                m_useWholeNumbers = value;
                Modified = true;
                Notify(() => UseWholeNumbers);
            }
        }
        public bool IsCumulative
        {
            get { return m_isCumulative; }
            set {
                m_isCumulative = value;
                Modified = true;
                Notify(() => IsCumulative);
            }
        }
        public bool TriggersAlerts
        {
            get { return m_triggersAlerts; }
            set { 
                m_triggersAlerts = value;
                Modified = true;
                Notify(() => TriggersAlerts);
                // AlertEnabled just returns TriggersAlerts, so it is notified here as well; the
                // threshold attribute reads both.
                Notify(() => AlertEnabled);
            }
        }
        /// <summary>
        /// Passes whenever TriggersAlerts is false. Otherwise it checks all three thresholds
        /// together, with Enabled always true and AlertEnabled equal to TriggersAlerts.
        /// </summary>
        [ConditionalThresholdValidation(ErrorMessageResourceName = "InvalidAlertThresholdValue", ErrorMessageResourceType = typeof(Properties.GuiStrings))]
        public double? AlertThresholdValueLow
        {
            get {
                return m_alertThresholdValueLow;
            }
            set {
                m_alertThresholdValueLow = value;
                Modified = true; 
                Notify(() => AlertThresholdValueLow);
            }
        }
        [ConditionalThresholdValidation(ErrorMessageResourceName = "InvalidAlertThresholdValue", ErrorMessageResourceType = typeof(Properties.GuiStrings))]
        public double? AlertThresholdValueMedium
        {
            get
            {
                return m_alertThresholdValueMedium;
            }
            set
            {
                m_alertThresholdValueMedium = value;
                Modified = true;
                Notify(() => AlertThresholdValueMedium);
            }
        }
        [ConditionalThresholdValidation(ErrorMessageResourceName = "InvalidAlertThresholdValue", ErrorMessageResourceType = typeof(Properties.GuiStrings))]
        public double? AlertThresholdValueHigh
        {
            get
            {
                return m_alertThresholdValueHigh;
            }
            set
            {
                m_alertThresholdValueHigh = value;
                Modified = true; 
                Notify(() => AlertThresholdValueHigh);
            }
        }
        /// <summary>
        /// The lower bound of 1 makes the default of 0 invalid until a period is entered.
        /// </summary>
        [Range(1, long.MaxValue, ErrorMessage = "Metric period must be higher than 0")]
        [Required]
        public long MetricPeriod
        {
            get { return m_metricPeriod; }
            set { 
                m_metricPeriod = value;
                Modified = true;
                Notify(() => MetricPeriod);
            }
        }
        [ConditionalRangeValidation(ErrorMessage = "Alert period must be higher than 0")]
        public long AlertPeriod
        {
            get { return m_alertPeriod; }
            set {
                m_alertPeriod = value;
                Modified = true;
                Notify(() => AlertPeriod);
            }
        }
        [Required]
        public bool AlertOperatorAbove
        {
            get { return m_alertOperatorAbove; }
            set {
                m_alertOperatorAbove = value;
                Modified = true;
                Notify(() => AlertOperatorAbove);
                // AlertOperator is derived from this flag, so it is notified too.
                Notify(() => AlertOperator);
            }
        }
        public char AlertOperator
        {
            get {
                // These are the two characters the threshold attribute tests. True requires
                // thresholds to rise from Low to High, and false requires them to fall.
                return AlertOperatorAbove ? '>' : '<';
            }
        }
        /// <summary>
        /// Constant true, so the threshold attribute's enabled check depends only on AlertEnabled.
        /// </summary>
        public bool Enabled { get { return true; } }
        public bool AlertEnabled 
        { 
            get 
            {
                return TriggersAlerts; 
            } 
        }
        [Required(ErrorMessage = "Query text is required")]
        public string QueryText
        {
            get { return m_queryText; }
            set
            {
                m_queryText = value;
                Modified = true;
                Notify(() => QueryText);
            }
        }
        public bool Modified
        {
            get
            {
                return m_modified;
            }
            set
            {
                m_modified = value;
                Notify(() => Modified);
                // Every setter goes through Modified, so raising IsValid here makes any edit
                // refresh bindings on validity.
                Notify(() => IsValid);
            }
        }

        public bool IsValid
        {
            get
            {
                // HasErrors is inherited; IsValid adds no rules of its own.
                if(HasErrors)
                {
                    return false;
                }

                return true;
            }
        }

        public Shared.CRD.Types.MeasurementSettings CalculateMeasurementsSettings()
        {
            // Each flag pair maps to one setting: both flags give IntegralCumulative, whole
            // numbers alone give Integral, cumulative alone gives Cumulative, and neither gives
            // None.
            if (UseWholeNumbers == true && IsCumulative == true)
                return Shared.CRD.Types.MeasurementSettings.IntegralCumulative;
            if (UseWholeNumbers == true && IsCumulative == false)
                return Shared.CRD.Types.MeasurementSettings.Integral;
            if (UseWholeNumbers == false && IsCumulative == true)
                return Shared.CRD.Types.MeasurementSettings.Cumulative;
            
            return Shared.CRD.Types.MeasurementSettings.None;
        }
    }
    #endregion
}
