/*
 * Shows an element only when the bound value's text names the Warning database status, ignoring
 * case; any other value, including null, collapses it.
 */
using SelsaRen.Monitor.Shared.CRD.Types;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SelsaRen.Monitor.Wpf.Helpers
{
    internal class StatusToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                              CultureInfo culture)
        {
            // Lower-casing both sides lets "WARNING" or "warning" match the enum name.
            if (value != null && value.ToString().ToLower() == DatabaseStatus.Warning.ToString().ToLower())
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType,
                                  object parameter, CultureInfo culture)
        {
            // Returning null means the converter only supports one-way bindings.
            return null;
        }
    }
}
