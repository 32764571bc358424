/*
 * Picks each tree view container's style from the item's runtime type, so reports and categories
 * look different within one tree.
 */
using System.Windows;
using System.Windows.Controls;
using SelsaRen.Monitor.Crd.Api;

namespace SelsaRen.Monitor.Wpf.Helpers
{
    public class ReportsTreeViewContainerStyleSelector : StyleSelector
    {
        /// <summary>
        /// Both styles are null until assigned; an unassigned one makes SelectStyle return null.
        /// </summary>
        public Style ReportStyle { get; set; }
        public Style CategoryStyle { get; set; }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            // Reports get ReportStyle; every other item, null included, gets CategoryStyle.
            if (item is MonitorReport)
            {
                return ReportStyle;
            }

            return CategoryStyle;
        }
    }
}
