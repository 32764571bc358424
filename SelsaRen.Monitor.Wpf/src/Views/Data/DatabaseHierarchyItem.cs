/*
 * Wraps a MonitorDatabase as a HierarchyItem, passing the database, its DatabaseName and null to
 * the base.
 */
using SelsaRen.Monitor.Crd.Api;

namespace SelsaRen.Monitor.Wpf.Views.Data
{
    public class DatabaseHierarchyItem : HierarchyItem
    {
        public DatabaseHierarchyItem(MonitorDatabase database)
            : base(database, database.DatabaseName, null)
        {
        }
    }
}
