#region

using System.Linq;
using SelsaRen.Monitor.Shared.Scheduler;
using SelsaRen.Monitor.Wpf.ViewModels.Administration.Data;

#endregion

namespace SelsaRen.Monitor.Wpf.ViewModels.Administration
{
    /// <summary>
    /// Configuration Machine.
    /// </summary>
    public class ConfigMachine : ConfigItem
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigMachine"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        public ConfigMachine(ConfigItem parent)
            : base(parent)
        {
            TypeSupports = MeasurementType.Group;
            ViewSupports = MeasurementType.Group;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Add a config into heirarchy
        /// </summary>
        /// <param name="config">The config.</param>
        public override void Add(MonitorConfigUI config)
        {
            // A config without ServerId belongs to the machine itself.
            if (config.ServerId == null)
            {
                AddConfiguration(config);
                return;
            }

            // Servers are found by Id. The first config for a server creates its node, named with
            // the server's full name.
            var server = ChildItems.FirstOrDefault(p => p.Id == config.ServerId);
            if (server == null)
            {
                server = new ConfigServer(this) { Name = config.ServerFullName, Id = config.ServerId.Value };
                ChildItems.AddNoNotify(server);
            }

            server.Add(config);
        }

        #endregion
    }
}
