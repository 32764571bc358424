/*
 * Builds the tree's root node, with no model, a fixed "All servers" header and the given server
 * nodes as children.
 */
using SelsaRen.Monitor.Wpf.Helpers;

namespace SelsaRen.Monitor.Wpf.Views.Data
{
    /// <summary>
    /// The AllServers node
    /// </summary>
    public class AllServersHierarchyItem : HierarchyItem
    {
        /// <summary>
        /// Passing null leaves the base constructor to create an empty child collection.
        /// </summary>
        public AllServersHierarchyItem(ThreadSafeObservableCollection<HierarchyItem> monitoredServers)
            : base(null, "All servers", monitoredServers)
        {

        }
    }
}
