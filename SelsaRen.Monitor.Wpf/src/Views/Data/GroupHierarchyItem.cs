/*
 * Wraps a MonitorGroup as a hierarchy node, handing the group, its GroupName and any child items
 * to HierarchyItem while keeping a typed Group reference.
 */
using SelsaRen.Monitor.Crd.Api.PocoObjects;
using SelsaRen.Monitor.Wpf.Helpers;

namespace SelsaRen.Monitor.Wpf.Views.Data
{
    public class GroupHierarchyItem : HierarchyItem
    {
        #region Info
        public MonitorGroup Group
        {
            get;
            set;
        }
        #endregion

        #region Constructor
        /// <summary>
        /// A null group throws before the body runs, because group.GroupName is read for the base
        /// call.
        /// </summary>
        public GroupHierarchyItem(MonitorGroup group, ThreadSafeObservableCollection<HierarchyItem> childItems = null)
            : base(group, group.GroupName, childItems)
        {
            Group = group;
        }
        #endregion
    }
}
