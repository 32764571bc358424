namespace SelsaRen.Monitor.Wpf.Helpers
{
    using System;
    using System.Windows.Data;
    using System.Globalization;

    public class DateTimeConverter : IValueConverter
    {
        /// <summary>
        /// Formats input value as a general date and time string of the current culture
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="culture"></param>
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // The value is turned into text, re-parsed with the current culture and printed with
            // its "G" pattern; the binding's culture argument is not used.
            return System.Convert.ToDateTime(value.ToString(), CultureInfo.CurrentCulture.DateTimeFormat)
                .ToString("G");
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
