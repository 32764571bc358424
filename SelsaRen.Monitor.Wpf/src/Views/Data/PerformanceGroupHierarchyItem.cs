/*
 * Wraps a MonitorServer and one PerformanceGroup value as a HierarchyItem. The base gets null for
 * its other two arguments, and Header is then set from GuiStringsHelpers.GetStringValue of the
 * enum member's name.
 */
using SelsaRen.Monitor.Crd.Api;
using SelsaRen.Monitor.Wpf.Helpers;
using SelsaRen.Monitor.Wpf.Views.Data.Enums;

namespace SelsaRen.Monitor.Wpf.Views.Data
{
    public class PerformanceGroupHierarchyItem : HierarchyItem
    {
        public PerformanceGroupHierarchyItem(MonitorServer server, PerformanceGroup perfGroup)
            : base(server, null, null)
        {
            PerformanceGroup = perfGroup;
            Header = GuiStringsHelpers.GetStringValue(perfGroup.ToString());
        }

        public PerformanceGroup PerformanceGroup { get; set; }
    }
}
