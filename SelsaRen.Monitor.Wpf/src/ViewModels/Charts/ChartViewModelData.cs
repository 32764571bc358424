using System;

namespace SelsaRen.Monitor.Wpf.ViewModels.Charts
{
    /// <summary>
    /// Describes one chart to build: its lookup key, title, and the measurements it shows.
    /// </summary>
    public class ChartViewModelData
    {
        /// <summary>
        /// For reading custom tabs back from the options file
        /// </summary>
        public ChartViewModelData()
        {
        }

        public ChartViewModelData(string dictkey, string title, Guid[] source, bool hasMultipleInstances = false, bool isGauge = false)
        {
            DictionaryKey = dictkey;
            ChartTitle = title;
            MeasurementGuids = source;
            HasMultipleInstances = hasMultipleInstances;
            IsGauge = isGauge;
        }

        public string DictionaryKey { get; set; }
        public string ChartTitle { get; set; }
        public Guid[] MeasurementGuids { get; set; }

        /// <summary>
        /// Marks charts whose measurements have several instances.
        /// </summary>
        public bool HasMultipleInstances { get; set; }

        /// <summary>
        /// Marks charts with at least one gauge measurement.
        /// </summary>
        public bool IsGauge { get; set; }
    }
}
