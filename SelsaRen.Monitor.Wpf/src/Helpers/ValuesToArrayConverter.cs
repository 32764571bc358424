using System;
using System.Globalization;
using System.Windows.Data;

namespace SelsaRen.Monitor.Wpf.Helpers
{
    /// <summary>
    /// Gives the values of a MultiBinding as one object[] (a copy), e.g. the parameter of a command
    /// that takes several values (MetricsViewModel.CmdSelectMetricType: type name and checked state).
    /// </summary>
    public class ValuesToArrayConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values == null ? null : values.Clone();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
