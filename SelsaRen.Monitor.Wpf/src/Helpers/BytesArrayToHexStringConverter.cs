namespace SelsaRen.Monitor.Wpf.Helpers
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// Converts a plan handle byte array to a hexadecimal string
    /// </summary>
    public class BytesArrayToHexStringConverter : IValueConverter
    {
        /// <summary>
        /// Converts a plan handle byte array to a hexadecimal string prefixed with 0x
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="culture"></param>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            byte[] arr = value as byte[];

            // Null and non-byte-array values show as an empty string.
            if (arr == null)
            {
                return string.Empty;
            }

            // For bytes 0x0A and 0xFF this gives "0A-FF", then "0x0AFF"; an empty array gives
            // "0x".
            string hex = BitConverter.ToString(arr);
            return string.Format("0x{0}",hex.Replace("-", ""));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way converter; binding back throws.
            throw new NotSupportedException();
        }
    }

}
