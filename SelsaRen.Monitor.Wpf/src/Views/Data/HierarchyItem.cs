using SelsaRen.Monitor.Wpf.Helpers;
using SelsaRen.Monitor.Shared.DotNet;

namespace SelsaRen.Monitor.Wpf.Views.Data
{
    /// <summary>
    /// The definition of a node in the hierarchy
    /// </summary>
    public class HierarchyItem : NotifyPropertyChanged
    {
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="modelObj">The object to bind to</param>
        /// <param name="headerParam">The header of the tree node</param>
        /// <param name="children">The node's children</param>
        public HierarchyItem(object modelObj, string headerParam = null, 
                        ThreadSafeObservableCollection<HierarchyItem> children = null)
        {
            // Model may be null, as for the "All servers" root node.
            Model = modelObj;
            Header = headerParam;
            // When omitted, ChildItems starts as an empty collection, so callers can walk any
            // node's children. These auto-properties raise no change notification, so only values
            // set before binding reach the tree.
            ChildItems = children ?? new ThreadSafeObservableCollection<HierarchyItem>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// For the node definition
        /// </summary>
        public string Header { get; set; }

        /// <summary>
        /// For the node definition
        /// </summary>
        public object Model { get; set; }

        /// <summary>
        /// The node's children
        /// </summary>
        public ThreadSafeObservableCollection<HierarchyItem> ChildItems { get; set; }

        #endregion
    }
}
