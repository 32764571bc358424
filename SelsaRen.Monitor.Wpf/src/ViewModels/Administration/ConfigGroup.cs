/*
 * Root of the configuration tree, built with no parent, so overridden checks and the top-parent
 * lookup stop here. Each config is routed by MachineId, either into this group's own lists or into
 * a ConfigMachine child that passes it further down.
 */
#region

using System.Linq;
using SelsaRen.Monitor.Shared.Scheduler;
using SelsaRen.Monitor.Wpf.ViewModels.Administration.Data;

#endregion

namespace SelsaRen.Monitor.Wpf.ViewModels.Administration
{
    /// <summary>
    /// Configuration Group.
    /// </summary>
    public class ConfigGroup : ConfigItem
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigGroup"/> class.
        /// </summary>
        public ConfigGroup()
            : base(null)
        {
            TypeSupports = MeasurementType.Group;
            ViewSupports = MeasurementType.Group;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds MonitorConfigUI into hierarchy.
        /// </summary>
        /// <param name="config">The config.</param>
        public override void Add(MonitorConfigUI config)
        {
            // A config with no machine id is a group-level setting and stays on this node.
            if (config.MachineId == null)
            {
                AddConfiguration(config);
                return;
            }

            // A child is reused when its Id matches, so repeated machine ids share one child node.
            var machine = ChildItems.FirstOrDefault(p => p.Id == config.MachineId);
            if (machine == null)
            {
                // The new machine takes this group as Parent, which links it back to the root.
                machine = new ConfigMachine(this) { Name = config.MachineName, Id = config.MachineId.Value };
                ChildItems.AddNoNotify(machine);
            }

            machine.Add(config);
        }

        #endregion
    }
}
