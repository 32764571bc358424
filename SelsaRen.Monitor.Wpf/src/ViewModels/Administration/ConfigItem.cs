#region

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Data;
using SelsaRen.Monitor.Shared.DotNet;
using SelsaRen.Monitor.Shared.Scheduler;
using SelsaRen.Monitor.Wpf.Helpers;
using SelsaRen.Monitor.Wpf.Properties;
using SelsaRen.Monitor.Wpf.ViewModels.Administration.Data;
using System.Threading.Tasks;

#endregion

namespace SelsaRen.Monitor.Wpf.ViewModels.Administration
{
    /// <summary>
    /// Represents a base class for:
    /// <ul>
    ///		<li>configuration group</li>
    ///		<li>configuration machine</li>
    ///		<li>configuration server</li>
    ///		<li>configuration database</li>
    /// </ul>
    /// </summary>
    public class ConfigItem : NotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// propertyName is the changed MonitorConfigUI property, config is the changed entry, and
        /// parent is the item holding that entry, which config_PropertyChanged passes as this.
        /// </summary>
        public delegate void ConfigItemChangedDelegate(string propertyName, MonitorConfigUI config, ConfigItem parent);

        private string m_isMeasuredImage;
        #endregion

        #region Constructors

        /// <summary>
        /// Creates an instance of ConfigItem class
        /// </summary>
        public ConfigItem()
        {

        }

        /// <summary>
        /// Creates an instance of ConfigItem class
        /// </summary>
        /// <param name="parent">Item's parent</param>
        public ConfigItem(ConfigItem parent)
        {
            // A null Parent marks the top of the tree. GetTopParent stops there, and IsOverridden
            // treats such an item as never overridden.
            Parent = parent;

            ChildItems = new ThreadSafeObservableCollection<ConfigItem>();

            CurrentConfiguration = new ThreadSafeObservableCollection<MonitorConfigUI>();
            CurrentConfigurationViewable = new ThreadSafeObservableCollection<MonitorConfigUI>();
            // The default view belongs to the source collection, so the grouping and sorting added
            // here apply to every binding on CurrentConfigurationViewable.
            CurrentConfigurationView = (CollectionView)CollectionViewSource.GetDefaultView(CurrentConfigurationViewable);

            PropertyGroupDescription groupDescription = new PropertyGroupDescription("Type");
            CurrentConfigurationView.GroupDescriptions.Add(groupDescription);

            // Sorting by Type before Caption keeps the Type groups in type order, with entries
            // sorted by caption inside each group.
            CurrentConfigurationView.SortDescriptions.Add(new SortDescription("Type", ListSortDirection.Ascending));
            CurrentConfigurationView.SortDescriptions.Add(new SortDescription("Caption",
               ListSortDirection.Ascending));
        }

        #endregion

        #region Events

        /// <summary>
        ///  A handler method to notify UI code behind of any changes being made to the object.
        /// </summary>
        public event ConfigItemChangedDelegate ConfigItemChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets Item's parent.
        /// </summary>
        /// <value>
        /// Item's parent.
        /// </value>
        public ConfigItem Parent
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets Config Item's Name.
        /// </summary>
        /// <value>
        /// Config Item's Name.
        /// </value>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets Config Item's Id.
        /// </summary>
        /// <value>
        /// Config Item's Id.
        /// </value>
        public Guid Id
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets what MeasurementTypes does this ConfigItem support.
        /// </summary>
        public MeasurementType TypeSupports
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets from what level measurementTypes does this ConfigItem support to appear in Monitor config UI.
        /// </summary>
        public MeasurementType ViewSupports
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the childitems.
        /// </summary>
        /// <value>
        /// The childitems.
        /// </value>
        public ThreadSafeObservableCollection<ConfigItem> ChildItems
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets MonitorConfigUI items
        /// </summary>
        public ThreadSafeObservableCollection<MonitorConfigUI> CurrentConfiguration
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets viewable MonitorConfigUI items
        /// </summary>
        public ThreadSafeObservableCollection<MonitorConfigUI> CurrentConfigurationViewable
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets CollectionView based on the CurrentConfigurationViewable
        /// </summary>
        public CollectionView CurrentConfigurationView
        {
            get;
            set;
        }

        /// <summary>
        /// Gets if item is measured
        /// </summary>
        public string IsMeasuredImage
        {
            get
            {
                // The path is recomputed on every read, so it follows the current entries.
                // Bindings only re-read it when config_PropertyChanged raises the notification.
                if (IsItemMeasured())
                {
                    m_isMeasuredImage = "../Images/ManageServers/Enabled_Measurement.png";
                }
                else
                {
                    m_isMeasuredImage = "../Images/ManageServers/Disabled_Measurement.png";
                }
                return m_isMeasuredImage;
            }
        }

        /// <summary>
        /// Gets info about number of measured metrics
        /// </summary>
        public string NumberOfMetricsMeasured
        {
            get
            {
                // Only viewable entries are counted. For example, 3 measured of 8 viewable gives
                // "(3/8)", and zero measured gives an empty string, which ItemToolTip relies on.
                int measured = CalculateNumberOfMeasuredMetrics();
                if (measured != 0)
                {
                    return string.Format("({0}/{1})", measured, CurrentConfigurationViewable.Count);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets a true if the item is overridden
        /// </summary>
        public bool IsItemOverridden
        {
            get
            {
                return IsOverridden();
            }
        }

        /// <summary>
        /// Gets a string of an item tooltip
        /// </summary>
        public string ItemToolTip
        {
            get
            {
                string tooltip;
                // An empty string means nothing is measured. Otherwise the parentheses are
                // trimmed, so "(3/8)" becomes "3/8" in the tooltip.
                if (NumberOfMetricsMeasured == string.Empty)
                {
                    tooltip = string.Format(GuiStrings.IsNotBeingMeasured, Name);
                }
                else
                {
                    tooltip = string.Format(GuiStrings.IsBeingMeasured, Name, NumberOfMetricsMeasured.Trim('(', ')'));
                }

                if (IsItemOverridden)
                {
                    tooltip += "\n";
                    tooltip += GuiStrings.OverridenConfigItemTooltip;
                }

                return tooltip;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Adds MonitorConfigUI into hierarchy.
        /// </summary>
        /// <param name="config">The config.</param>
        public virtual void Add(MonitorConfigUI config)
        {
        }

        /// <summary>
        /// Flatten the specified hierarchy.
        /// </summary>
        /// <param name="rootNode">The root node.</param>
        /// <returns>Entire list of items in hierarchy</returns>
        public IEnumerable<ConfigItem> Flatten(ConfigItem rootNode)
        {
            // Walks depth first with each node before its children. The walk is lazy and starts
            // from rootNode, not from this instance.
            yield return rootNode;
            foreach (ConfigItem childNode in rootNode.ChildItems)
            {
                foreach (ConfigItem node in Flatten(childNode))
                {
                    yield return node;
                }
            }
        }

        /// <summary>
        /// Determines whether the item is measured.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if item is member; otherwise, <c>false</c>.
        /// </returns>
        private bool IsItemMeasured()
        {
            bool result = false;
            // Iterations run concurrently, but result is only ever set to true, so they can't
            // disagree.
            Parallel.ForEach(CurrentConfigurationViewable, (child) =>
            {
                if (MonitorConfigUI.IsMeasured(child))
                {
                    result = true;
                }
            });

            return result;
        }

        /// <summary>
        /// Calculate the number of measured metrics
        /// </summary>
        /// <returns>A number of measured metrics</returns>
        private int CalculateNumberOfMeasuredMetrics()
        {
            int result = 0;

            Parallel.ForEach(CurrentConfigurationViewable, (child) =>
            {
                if (MonitorConfigUI.IsMeasured(child))
                {
                    // Interlocked is needed because the increments come from concurrent
                    // iterations.
                    Interlocked.Increment(ref result);
                }
            });

            return result;
        }

        /// <summary>
        /// Determines if the item is overridden
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if item is overridden; otherwise, <c>false</c>.
        /// </returns>
        private bool IsOverridden()
        {
            // A top item has no parent to differ from.
            if (Parent == null)
            {
                return false;
            }

            List<MonitorConfigUI> itemConfigMeasurements = this.CurrentConfiguration.ToList();

            // The check is on the exact type. For a server, Group-type entries are left out on its
            // own side and, further down, on the parent side when the parent is a server.
            if (this.GetType() == typeof(ConfigServer))
            {
                itemConfigMeasurements = this.CurrentConfiguration.Where(c => c.Type != MeasurementType.Group).ToList();
            }

            var parentItemConfigMeasurements = this.Parent.CurrentConfiguration.ToList();

            if (Parent.GetType() == typeof(ConfigServer))
            {
                parentItemConfigMeasurements = this.Parent.CurrentConfiguration.Where(c => c.Type != MeasurementType.Group).ToList();
            }
            
            ConcurrentBag<MonitorConfigUI> overriddenConfigMeasurements = new ConcurrentBag<MonitorConfigUI>();
            // Each entry is paired with the parent entry of the same MeasurementId. It counts as
            // overridden when any of the seven settings differ. An entry with no parent
            // counterpart is marked not overridden. Setting IsItemOverridden is a side effect of
            // every evaluation.
            Parallel.ForEach(itemConfigMeasurements, item =>
                {
                    var result = parentItemConfigMeasurements.Where(c => c.MeasurementId == item.MeasurementId &&
                                                                    (c.Enabled != item.Enabled ||
                                                                     c.AlertEnabled != item.AlertEnabled ||
                                                                     c.AlertThresholdValueLow != item.AlertThresholdValueLow ||
                                                                     c.AlertThresholdValueMedium != item.AlertThresholdValueMedium ||
                                                                     c.AlertThresholdValueHigh != item.AlertThresholdValueHigh ||
                                                                     c.AlertThresholdCounter != item.AlertThresholdCounter ||
                                                                     c.Period != item.Period)
                    );
                    if (result != null && result.Count() != 0)
                    {
                        overriddenConfigMeasurements.Add(result.FirstOrDefault());
                        item.IsItemOverridden = true;
                    } else
                    {
                        item.IsItemOverridden = false;
                    }
                });
            // The item is overridden as soon as one entry differs from its parent.
            if (overriddenConfigMeasurements.Count() == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds the configuration.
        /// </summary>
        /// <param name="config">The config.</param>
        public void AddConfiguration(MonitorConfigUI config)
        {
            // Every entry is subscribed, whether it is viewable or not. Changes to hidden entries
            // are therefore still reported.
            config.PropertyChanged += config_PropertyChanged;
            CurrentConfiguration.Add(config);
            
            // This relies on the order of MeasurementType values. An item shows entries of its
            // ViewSupports type and later ones, and hides earlier ones.
            if (ViewSupports <= config.Type)
            {
                CurrentConfigurationViewable.Add(config);
            }
        }

        /// <summary>
        /// Gets the top parent.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        private ConfigItem GetTopParent(ConfigItem item)
        {
            if (item.Parent == null)
            {
                return item;
            }
            else
            {
                return GetTopParent(item.Parent);
            }
        }

        /// <summary>
        /// Handles the PropertyChanged event of the config control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void config_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes are always raised on the top item's event, so only subscribers of the root
            // item hear them, wherever the entry sits.
            ConfigItem top = GetTopParent(this);

            // IsItemOverridden is filtered out because IsOverridden sets it whenever the getter
            // runs. Forwarding it would report a recalculation as a settings change.
            if (top.ConfigItemChanged != null && e.PropertyName != "IsItemOverridden")
            {
                top.ConfigItemChanged(e.PropertyName, sender as MonitorConfigUI, this);
            }

            // The bindings re-read these getters, which recompute measured and overridden state
            // from the current entries.
            Notify(() => IsItemOverridden);
            Notify(() => IsMeasuredImage);
            Notify(() => NumberOfMetricsMeasured);
            Notify(() => ItemToolTip);
        }

        /// <summary>
        /// Modifies all child items recursively.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="config">The config.</param>
        internal void ModifyChilds(string propertyName, MonitorConfigUI config)
        {
            if (ChildItems == null || ChildItems.Count == 0)
            {
                return;
            }

            // Children are processed concurrently. A child's own entry is always updated, but
            // recursion below it happens only when config.Type is at least the child's
            // TypeSupports.
            Parallel.ForEach(this.ChildItems, child =>
                {
                    child.Modify(propertyName, config);
                    if (config.Type >= child.TypeSupports)
                    {
                        //only propagate down if needed
                        child.ModifyChilds(propertyName, config);
                    }
                });
        }

        /// <summary>
        /// Modifies the item's configuration based on the property name.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="config">The config.</param>
        private void Modify(string propertyName, MonitorConfigUI config)
        {
            // Entries are matched by MeasurementId. An item without that measurement is left
            // unchanged, while the caller still recurses into its children.
            MonitorConfigUI measurementConfig = this.CurrentConfiguration.FirstOrDefault(p => p.MeasurementId == config.MeasurementId);

            if (measurementConfig == null)
            {
                return;
            }

            // Only these seven property names are copied, and any other name is ignored. Each
            // assignment can raise PropertyChanged on the child's entry, which
            // config_PropertyChanged then reports to the top item again.
            switch (propertyName)
            {
                case "Enabled":
                    measurementConfig.Enabled = config.Enabled;
                    break;
                case "AlertEnabled":
                    measurementConfig.AlertEnabled = config.AlertEnabled;
                    break;
                case "AlertThresholdValueHigh":
                    measurementConfig.AlertThresholdValueHigh = config.AlertThresholdValueHigh;
                    break;
                case "AlertThresholdValueMedium":
                    measurementConfig.AlertThresholdValueMedium = config.AlertThresholdValueMedium;
                    break;
                case "AlertThresholdValueLow":
                    measurementConfig.AlertThresholdValueLow = config.AlertThresholdValueLow;
                    break;
                case "Period":
                    measurementConfig.Period = config.Period;
                    break;
                case "AlertThresholdCounter":
                    measurementConfig.AlertThresholdCounter = config.AlertThresholdCounter;
                    break;
            }
        }

        #endregion
    }
}
