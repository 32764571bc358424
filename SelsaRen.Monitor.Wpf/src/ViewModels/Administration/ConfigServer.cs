/*
 * Server node in the configuration tree. It keeps server- and group-level configs itself and sorts
 * database-level configs into ConfigDatabase children, keyed by DatabaseId.
 */
#region

using System.Linq;
using SelsaRen.Monitor.Shared.Scheduler;
using SelsaRen.Monitor.Wpf.ViewModels.Administration.Data;

#endregion

namespace SelsaRen.Monitor.Wpf.ViewModels.Administration
{
    /// <summary>
    /// Configuration Server.
    /// </summary>
    public class ConfigServer : ConfigItem
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigServer"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        public ConfigServer(ConfigItem parent)
            : base(parent)
        {
            TypeSupports = MeasurementType.Group;
            // AddConfiguration shows only configs whose Type is at or above Server, so group-level
            // configs inherited here are stored but hidden from the view.
            ViewSupports = MeasurementType.Server;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds  MonitorConfigUI into hierarchy.
        /// </summary>
        /// <param name="config">The config.</param>
        public override void Add(MonitorConfigUI config)
        {
            // A config with no database id belongs to the server itself.
            if (config.DatabaseId == null)
            {
                AddConfiguration(config);
                return;
            }

            var database = ChildItems.FirstOrDefault(p => p.Id == config.DatabaseId.Value);
            if (database == null)
            {
                database = new ConfigDatabase(this) { Name = config.DatabaseName, Id = config.DatabaseId.Value };
                ChildItems.AddNoNotify(database);
            }

            // AddConfiguration is called directly because database nodes add no children, and the
            // config's change events are wired to that database node.
            database.AddConfiguration(config);
        }

        #endregion
    }
}
