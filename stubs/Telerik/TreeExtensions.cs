// Stands in for Telerik UI for WPF; a plain replacement of its ParentOfType / ChildrenOfType extension
// methods: walks up and down the element tree.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Telerik.Windows.Controls
{
    public static class TreeExtensions
    {
        /// <summary>
        /// Nearest ancestor of type T. The walk follows the visual parent and, where there is none
        /// (an element not yet laid out, a window's content, content elements), the logical parent.
        /// </summary>
        public static T ParentOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            DependencyObject current = element == null ? null : GetParent(element);
            while (current != null)
            {
                T match = current as T;
                if (match != null)
                {
                    return match;
                }
                current = GetParent(current);
            }
            return null;
        }

        /// <summary>
        /// All descendants of type T in the visual tree, depth first, in child order.
        /// </summary>
        public static IEnumerable<T> ChildrenOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            var found = new List<T>();
            if (element != null)
            {
                Collect(element, found);
            }
            return found;
        }

        private static void Collect<T>(DependencyObject parent, List<T> found) where T : DependencyObject
        {
            if (!(parent is Visual) && !(parent is Visual3D))
            {
                return;
            }
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T match = child as T;
                if (match != null)
                {
                    found.Add(match);
                }
                Collect(child, found);
            }
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            DependencyObject parent = null;
            if (element is Visual || element is Visual3D)
            {
                parent = VisualTreeHelper.GetParent(element);
            }
            return parent ?? LogicalTreeHelper.GetParent(element);
        }
    }
}
