using System;
using System.Windows.Data;

namespace SelsaRen.Monitor.Wpf.Controls
{
	/// <summary>
	/// Defines a class used to convert a scalar value to a boolean value
	/// </summary>
	public class LessThanXToTrueConverter : IValueConverter
	{
		/// <summary>
		/// Gets or sets the value with which the incoming value is compared
		/// </summary>
		public double X { get; set; }

		/// <summary>
		/// Converts a value to boolean value
		/// </summary>
		/// <returns>Returns a boolean value that represents the result of a comparison between some value and X
		/// If incoming value is less than X, true is returned
		/// </returns>
		/// <param name="targetType">A type to which a source value will be converted</param>
		/// <param name="value">Incoming scalar value</param>
		/// <param name="parameter">A parameter that will be passed to the converter</param>
		/// <param name="culture">The culture of the binding operation</param>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The unboxing cast accepts only a boxed double, so an int, decimal or null source
			// throws here instead of converting. A value equal to X returns false, because only
			// values strictly below X count.
			return (double)value < X;
		}

		/// <summary>
		/// Reverses a converted value
		/// Not supported
		/// </summary>
		/// <param name="targetType">A value to be converted into a source type</param>
		/// <param name="value">Converted value</param>
		/// <param name="parameter">A parameter that will be passed to converter</param>
		/// <param name="culture">The culture of binding operation</param>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Two-way bindings cannot use this converter, because pushing a value back to the
			// source always throws.
			throw new NotSupportedException();
		}
	}
}
