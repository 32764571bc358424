/*
 * Multi-value converter that turns a collection of MonitorConfigUI plus a metric type into a
 * three-state value for the items whose Type text equals values[1]. It returns true when each
 * matching item is enabled and null when only some are. It returns false when none are, or when
 * values[0] is not such a collection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using SelsaRen.Monitor.Wpf.ViewModels.Administration.Data;

namespace SelsaRen.Monitor.Wpf.Helpers
{
    internal class MetricCollectionToBooleanConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter,
            CultureInfo culture)
        {
            var collection = values[0] as IEnumerable<MonitorConfigUI>;
            string metricType = values[1].ToString();
            if (collection != null && metricType != null)
            {
                // The match is an exact, case-sensitive string comparison of Type.ToString() with
                // the second binding value.
                var onlyShowingMetrics = collection.Where(c => c.Type.ToString().Equals(metricType));
                var enabledMetricsCount = onlyShowingMetrics.Where(c => c.Enabled).Count();

                // When no item matches, both counts are 0 and the result is true; with 3 of 5
                // matching items enabled, the result is null.
                if (enabledMetricsCount == onlyShowingMetrics.Count())
                    return true;
                else if (enabledMetricsCount > 0)
                    return null;
            }

            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
