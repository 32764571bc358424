/*
 * Picks a column brush for a bar chart by matching the position of the data point's bar series in
 * its chart to the same position in the chart palette's global entries, so each series gets the
 * palette color that matches its order.
 */
namespace SelsaRen.Monitor.Wpf.Helpers
{
    using System;
    using System.Windows.Data;
    using System.Globalization;
    using Telerik.Charting;
    using Telerik.Windows.Controls.ChartView;
    using Telerik.Windows.Controls;

    public class ChartPaletteConverter : IValueConverter
    {
        /// <summary>
        /// Converts a color from a startup chart's palette to the appropriate chart column color
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="culture"></param>
        public object Convert(object value, Type targetType, 
            object parameter, CultureInfo culture)
        {
            CategoricalDataPoint dataPoint = value as CategoricalDataPoint;
            BarSeries barSeries = dataPoint.Presenter as BarSeries;
            if (barSeries != null)
            {
                RadCartesianChart chart = barSeries.Chart as RadCartesianChart;
                // For example, the second series in Series has index 1 and takes the Fill of
                // GlobalEntries[1].
                int colorIndex = chart.Series.IndexOf(barSeries);
                return chart.Palette.GlobalEntries[colorIndex].Fill;
            }
            // A point drawn by any presenter other than a BarSeries gets no brush.
            return null;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
