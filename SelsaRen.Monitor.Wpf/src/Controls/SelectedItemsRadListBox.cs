/*
 * Lets a Telerik list box's selection be bound as an IList in both directions. When the user
 * changes the selection, it is pushed into the SelectedItemsList dependency property, and a list
 * set on that property is applied as the selection. The property callback and the selection
 * handler share one SelectionChanged subscription, which the callback suspends while it applies a
 * list.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace SelsaRen.Monitor.Wpf.Controls
{
    /// <summary>
    /// Represents a Telerik listbox whose selected items can be binded
    /// </summary>
    public class SelectedItemsRadListBox : RadListBox
    {
        public SelectedItemsRadListBox()
        {
            SelectionChanged += OnSelectionChanged;
        }

        public IList SelectedItemsList
        {
            get { return (IList)GetValue(SelectedItemsListProperty); }
            set { SetValue(SelectedItemsListProperty, value); }
        }

        /// <summary>
        /// Get selected items as IList
        /// </summary>
        public static readonly DependencyProperty SelectedItemsListProperty =
            DependencyProperty.Register("SelectedItemsList", typeof(IList), typeof(SelectedItemsRadListBox), new PropertyMetadata(null, PropertyChangedCallback));

        private static void PropertyChangedCallback(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
        {
            var obj = depObj as SelectedItemsRadListBox;

            // Compares references only, so assigning the same list instance again does not
            // reselect.
            if (obj != null && args.NewValue != args.OldValue)
            {
                var items = args.NewValue as IList;

                // Detached so that selecting items here does not run OnSelectionChanged and write
                // SelectedItems back into the property while the new value is being applied.
                obj.SelectionChanged -= obj.OnSelectionChanged;

                // select the new items, or clear the selection if the new value is not a list
                if (items != null)
                {
                    obj.SelectionHelper.SelectItems(items);
                }
                else
                {
                    obj.SelectionHelper.ClearSelection();
                }

                obj.SelectionChanged += obj.OnSelectionChanged;
            }
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs selectionChangedEventArgs)
        {
            // Binding targets receive whatever collection SelectedItems returns, not the list they
            // originally supplied.
            SelectedItemsList = SelectedItems;
        }
    }
}
