using System.ComponentModel.DataAnnotations;
using SelsaRen.Monitor.Crd.Api.PocoObjects;
using SelsaRen.Monitor.Wpf.Views.Data;

namespace SelsaRen.Monitor.Wpf.Helpers
{
    /// <summary>
    /// Validation attribute for the hierarchy group
    /// </summary>
    class HierarchyGroupValidationAttribute : ValidationAttribute
    {
        #region Methods

        /// <summary>
        /// Validation method for the hierarchy property
        /// </summary>
        /// <param name="value">VAlue to validate</param>
        /// <returns>Returns true if the method succeed and false otherwise</returns>
        public override bool IsValid(object value)
        {
            // The bound value is expected to be the hierarchy collection itself; the error text is
            // set before the walk whatever the result.
            ThreadSafeObservableCollection<HierarchyItem> collection = ((ThreadSafeObservableCollection<HierarchyItem>)value);
            ErrorMessage = "Each group must contain a server, or another group that contains a server.";
            return !Validate(collection);
        }

        /// <summary>
        /// Recursive method that will check if all the groups in the hierarchy have a server
        /// </summary>
        /// <param name="collection">HierarchyGroup to verify</param>
        private bool Validate(ThreadSafeObservableCollection<HierarchyItem> collection)
        {
            bool hasError = false;

            // An empty list fails, both at the top level and for any nested group with no
            // children.
            if (collection.Count == 0)
            {
                hasError = true;
            }
            else
            {
                foreach (var hierarchyItem in collection)
                {
                    // Only groups are descended into; servers need no check. The first failing
                    // subgroup ends the walk, and true here means an error.
                    if (hierarchyItem.Model is MonitorGroup && Validate(hierarchyItem.ChildItems) == true)
                        return true;
                }
            }

            return hasError;
        }
        #endregion
    }
}
