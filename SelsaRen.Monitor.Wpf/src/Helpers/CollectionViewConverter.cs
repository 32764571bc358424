using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Data;

namespace SelsaRen.Monitor.Wpf.Helpers
{
    /// <summary>
    /// Wraps a list in a new collection view sorted ascending by the property named in the
    /// converter parameter (e.g. "DatabaseName"); without a parameter the order is kept. A value
    /// that is no list passes through.
    /// </summary>
    public class CollectionViewConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || value is ICollectionView || !(value is System.Collections.IEnumerable) || value is string)
            {
                return value;
            }

            ICollectionView view = new CollectionViewSource { Source = value }.View;
            string propertyName = parameter as string;
            if (!string.IsNullOrEmpty(propertyName))
            {
                view.SortDescriptions.Add(new SortDescription(propertyName, ListSortDirection.Ascending));
            }

            return view;
        }

        /// <summary>
        /// Gives back the list the view was made from.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ICollectionView view = value as ICollectionView;
            return view != null ? view.SourceCollection : value;
        }
    }
}
