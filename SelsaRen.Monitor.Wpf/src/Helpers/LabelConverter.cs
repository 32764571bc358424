/*
 * Binding converter that parses the bound value's string form into the enum named by EnumType and
 * returns the member name, but only for ServerAvailability or DatabaseStatus. Any other EnumType
 * passes the value through unchanged, and conversion back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using SelsaRen.Monitor.Shared.CRD.Types;

namespace SelsaRen.Monitor.Wpf.Helpers
{
    public class LabelConverter : IValueConverter
    {
        public Type EnumType { get; set; }

        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            object retVal = value;
            if (EnumType == typeof(ServerAvailability))
            {
                // Enum.Parse accepts a member name or a numeric string, so a bound number becomes
                // the matching member name; a null value or an unmatched name throws.
                retVal = ((ServerAvailability)Enum.Parse(typeof(ServerAvailability), value.ToString())).ToString();
            }
            else if (EnumType == typeof(DatabaseStatus))
            {
                retVal = ((DatabaseStatus)Enum.Parse(typeof(DatabaseStatus), value.ToString())).ToString();
            }
            return retVal;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
