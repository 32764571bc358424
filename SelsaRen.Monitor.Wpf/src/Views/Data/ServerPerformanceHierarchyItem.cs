/*
 * Wraps a MonitorServer and one SqlServerPerformance value as a HierarchyItem whose base gets null
 * for its other two arguments. The constructor then sets Header to
 * GuiStringsHelpers.GetStringValue of the enum member's name and stores the value in a plain
 * settable property.
 */
using SelsaRen.Monitor.Crd.Api;
using SelsaRen.Monitor.Wpf.Helpers;
using SelsaRen.Monitor.Wpf.Views.Data.Enums;

namespace SelsaRen.Monitor.Wpf.Views.Data
{
    public class ServerPerformanceHierarchyItem : HierarchyItem
    {
        #region Properties

        public SqlServerPerformance SqlServerPerformance
        {
            get;
            set;
        }

        #endregion

        public ServerPerformanceHierarchyItem(MonitorServer server, 
                                       SqlServerPerformance sqlPerf)
            : base(server, null, null)
        {
            Header = GuiStringsHelpers.GetStringValue(sqlPerf.ToString());
            SqlServerPerformance = sqlPerf;
        }
    }
}
