using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SelsaRen.Monitor.Wpf.Helpers
{
    public static class UserControlHelper
    {
        /// <summary>
        /// For a PreviewMouseWheel handler: when the sender cannot scroll further in the wheel's
        /// direction itself (or has no scroll viewer), the event is handled and a MouseWheel event
        /// is raised on its parent instead, so an enclosing control scrolls.
        /// </summary>
        public static void FireWheelEventOnParentControl(object sender, MouseWheelEventArgs e)
        {
            DependencyObject element = sender as DependencyObject;
            if (element == null || e.Handled)
            {
                return;
            }

            ScrollViewer ownScrollViewer = sender as ScrollViewer ?? WpfHelpers.FindVisualChild<ScrollViewer>(element);
            if (ownScrollViewer != null && ownScrollViewer.ScrollableHeight > 0)
            {
                bool canScroll = e.Delta > 0
                    ? ownScrollViewer.VerticalOffset > 0
                    : ownScrollViewer.VerticalOffset < ownScrollViewer.ScrollableHeight;
                if (canScroll)
                {
                    return;
                }
            }

            UIElement parent = (element is Visual ? VisualTreeHelper.GetParent(element) : null) as UIElement
                ?? LogicalTreeHelper.GetParent(element) as UIElement;
            if (parent == null)
            {
                return;
            }

            e.Handled = true;
            MouseWheelEventArgs parentArgs = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
            {
                RoutedEvent = UIElement.MouseWheelEvent,
                Source = sender
            };
            parent.RaiseEvent(parentArgs);
        }
    }
}
