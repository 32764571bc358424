/*
 * Links an enum-valued property to a boolean control such as a radio button, where the converter
 * parameter names one enum member. Convert reports whether that member is the current value, and
 * ConvertBack turns a true state back into it.
 */
namespace SelsaRen.Monitor.Wpf.Helpers
{
    using System;
    using System.Windows.Data;
    using System.Globalization;
    
    public class EnumMatchToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return false;
            }

            string checkValue = value.ToString();
            string targetValue = parameter.ToString();

            // Names are compared ignoring case, so the value Mode.Auto with the parameter "auto"
            // gives true.
            return checkValue.Equals(targetValue, 
                StringComparison.InvariantCultureIgnoreCase);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return null;
            }

            bool useValue = (bool)value;
            string targetValue = parameter.ToString();
            if (useValue)
            {
                return Enum.Parse(targetType, targetValue);
            }

            // A false state, such as an unchecked control, yields null rather than an enum member.
            return null;
        }
    }
}
