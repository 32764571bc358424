/*
 * Converts between DateTime and DateTimeOffset by turning the incoming value into text and parsing
 * it again. Any failure, including a null value, makes the method return null instead of throwing.
 */
using System;
using System.Windows.Data;

namespace SelsaRen.Monitor.Wpf.Helpers
{
  public class DateTimeToDateTimeOffsetConverter : IValueConverter
  {
    #region IValueConverter Members

    public object Convert(object value, Type targetType, 
      object parameter, System.Globalization.CultureInfo culture)
    {
      try
      {
        DateTimeOffset date = 
          DateTimeOffset.Parse(value.ToString());

        // Only the clock time is kept and the offset is dropped, so 10:00 at +02:00 comes back as
        // 10:00.
        return date.DateTime;
      }
      catch
      {
        return null;
      }
    }

    public object ConvertBack(object value, Type targetType, 
      object parameter, 
      System.Globalization.CultureInfo culture)
    {
      try
      {
        DateTime date = DateTime.Parse(value.ToString());

        // The offset is taken from the date's Kind: local or unspecified times get the local
        // zone's offset.
        return new DateTimeOffset(date);
      }
      catch
      {
        return null;
      }
    }

    #endregion
  }
}
