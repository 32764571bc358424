using System;

namespace SelsaRen.Monitor.Wpf.ViewModels.Charts
{
    /// <summary>
    /// Describes one chart to build: its lookup key, title, and the measurements it shows.
    /// </summary>
    public class ChartViewModelData
    {
        public ChartViewModelData(string dictkey, string title, Guid[] source, bool hasMultipleInstances = false)
        {
            DictionaryKey = dictkey;
            ChartTitle = title;
            MeasurementGuids = source;
            HasMultipleInstances = hasMultipleInstances;
        }

        public string DictionaryKey { get; set; }
        public string ChartTitle { get; set; }
        public Guid[] MeasurementGuids { get; set; }

        /// <summary>
        /// Marks charts whose measurements have several instances.
        /// </summary>
        public bool HasMultipleInstances { get; set; }
    }
}
