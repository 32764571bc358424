using System;
using System.Globalization;
using System.Windows.Data;

namespace SelsaRen.Monitor.Wpf.Helpers
{
    /// <summary>
    /// Passes a value through both ways, except that a null from the target is not written back. For
    /// a tree's SelectedItem: the tree drops its selection when its items are replaced, and the view
    /// model then keeps its own selection (and restores it on the new items).
    /// </summary>
    public class IgnoreNullConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value ?? Binding.DoNothing;
        }
    }
}
