/*
 * Metric definition that configuration rows (MonitorMeasurementConfig) and samples
 * (MonitorMeasuredValue) point to through MeasurementId. Besides descriptive text, it carries
 * default alert settings: an operator, a counter and three nullable thresholds, one per severity.
 * It also holds Settings, from which the two read-only flags are derived, so those flags change
 * only when Settings changes.
 */
using System;
using SelsaRen.Monitor.Shared.CRD.Types;
using SelsaRen.Monitor.Shared.Scheduler;

namespace SelsaRen.Monitor.Crd.Api
{
    /// <summary>
    /// Definition of a metric, built in or custom.
    /// </summary>
    public class MonitorMeasurement
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Caption { get; set; }

        public string Description { get; set; }

        public string UnitOfMeasurement { get; set; }

        /// <summary>
        /// Query text of a custom metric.
        /// </summary>
        public string Tag { get; set; }

        public MeasurementType Type { get; set; }

        public MeasurementGroup Group { get; set; }

        public MeasurementReturnType ReturnType { get; set; }

        public MeasurementSettings Settings { get; set; }

        public long DefaultPeriod { get; set; }

        public bool HasMultipleInstances { get; set; }

        public bool IsCustom { get; set; }

        public bool IsSimple { get; set; }

        public bool TriggersAlert { get; set; }

        public bool AlertEnabled { get; set; }

        /// <summary>
        /// Stored as one char, and no set of allowed characters is enforced here.
        /// </summary>
        public char AlertOperator { get; set; }

        public int AlertThresholdCounter { get; set; }

        public double? AlertThresholdValueLow { get; set; }

        public double? AlertThresholdValueMedium { get; set; }

        public double? AlertThresholdValueHigh { get; set; }

        public bool AlertUsingBaselines { get; set; }

        /// <summary>
        /// True when Settings is Cumulative or IntegralCumulative.
        /// </summary>
        public bool IsCumulative
        {
            // Cumulative is 2 and IntegralCumulative is 3. For example, Settings =
            // IntegralCumulative makes this and IsWholeNumber true, while Cumulative makes only
            // this one true.
            get { return Settings == MeasurementSettings.Cumulative || Settings == MeasurementSettings.IntegralCumulative; }
        }

        /// <summary>
        /// True when Settings is Integral or IntegralCumulative.
        /// </summary>
        public bool IsWholeNumber
        {
            // Integral is 1; None, Cumulative and DetailsPerRuntime give false.
            get { return Settings == MeasurementSettings.Integral || Settings == MeasurementSettings.IntegralCumulative; }
        }
    }
}
