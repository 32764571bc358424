using System;
using System.Globalization;
using System.Windows.Data;

namespace SelsaRen.Monitor.Wpf.Helpers
{
    /// <summary>
    /// Checks one flag (the parameter, e.g. DaysOfWeek.Monday) of a flags value. Back it gives the
    /// flag itself, checked or not: for a flags property whose setter toggles the flag it is given
    /// (MaintenancePeriodData.WeekDays).
    /// </summary>
    public class EnumFlagToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var flags = value as Enum;
            var flag = parameter as Enum;
            return flags != null && flag != null && flags.HasFlag(flag);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return parameter ?? Binding.DoNothing;
        }
    }
}
