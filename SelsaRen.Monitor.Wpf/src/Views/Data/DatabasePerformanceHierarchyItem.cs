/*
 * Wraps a MonitorDatabase and one DatabasePerformance value as a HierarchyItem whose base gets
 * null for its other two arguments. The constructor then sets Header from
 * GuiStringsHelpers.GetStringValue of the enum member's name and keeps the value in a settable
 * property.
 */
using SelsaRen.Monitor.Crd.Api;
using SelsaRen.Monitor.Wpf.Helpers;
using SelsaRen.Monitor.Wpf.Views.Data.Enums;

namespace SelsaRen.Monitor.Wpf.Views.Data
{
    public class DatabasePerformanceHierarchyItem : HierarchyItem
    {
        public DatabasePerformance DatabasePerformance
        {
            get;
            set;
        }

        public DatabasePerformanceHierarchyItem(MonitorDatabase database,
                                       DatabasePerformance dbPerf)
            : base(database, null, null)
        {
            Header = GuiStringsHelpers.GetStringValue(dbPerf.ToString());
            DatabasePerformance = dbPerf;
        }
    }
}
