/*
 * Wraps a MonitorServer and one SystemPerformance value as a HierarchyItem, passing null for the
 * base's other two arguments. Header then comes from GuiStringsHelpers.GetStringValue of the enum
 * member's name, and the value stays readable through SystemPerformance.
 */
using SelsaRen.Monitor.Crd.Api;
using SelsaRen.Monitor.Wpf.Helpers;
using SelsaRen.Monitor.Wpf.Views.Data.Enums;

namespace SelsaRen.Monitor.Wpf.Views.Data
{
    public class SystemPerformanceHierarchyItem : HierarchyItem
    {
        #region Constructors

        public SystemPerformance SystemPerformance
        {
            get;
            set;
        }

        public SystemPerformanceHierarchyItem(MonitorServer server, 
                                       SystemPerformance systemPerf)
            : base(server, null, null)
        {
            Header = GuiStringsHelpers.GetStringValue(systemPerf.ToString());
            SystemPerformance = systemPerf;
        }

        #endregion
    }
}
