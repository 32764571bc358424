using System.Windows;
using System.Windows.Media;

namespace SelsaRen.Monitor.Wpf.Helpers
{
    /// <summary>
    /// Visual tree searches.
    /// </summary>
    public static class WpfHelpers
    {
        /// <summary>
        /// First descendant of type T (depth first) in the visual tree of parent; null if none.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            return FindChild<T>(parent, null);
        }

        /// <summary>
        /// First descendant of type T in the visual tree of parent whose Name is childName (any
        /// name when childName is empty), e.g. a template part such as "PART_VerticalScrollBar";
        /// null if none.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            if (parent == null || !(parent is Visual || parent is System.Windows.Media.Media3D.Visual3D))
            {
                return null;
            }

            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T typedChild = child as T;
                if (typedChild != null)
                {
                    FrameworkElement element = child as FrameworkElement;
                    if (string.IsNullOrEmpty(childName) || (element != null && element.Name == childName))
                    {
                        return typedChild;
                    }
                }

                T found = FindChild<T>(child, childName);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        /// <summary>
        /// True if parent is child itself or one of its ancestors (visual tree, or logical tree
        /// for elements outside it such as text runs); false when either is null.
        /// </summary>
        public static bool ChildHasGivenParent(DependencyObject child, DependencyObject parent)
        {
            if (child == null || parent == null)
            {
                return false;
            }

            DependencyObject current = child;
            while (current != null)
            {
                if (current == parent)
                {
                    return true;
                }

                current = current is Visual || current is System.Windows.Media.Media3D.Visual3D
                    ? VisualTreeHelper.GetParent(current)
                    : LogicalTreeHelper.GetParent(current);
            }

            return false;
        }
    }
}
