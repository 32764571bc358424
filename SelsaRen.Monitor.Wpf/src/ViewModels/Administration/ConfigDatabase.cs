#region

using SelsaRen.Monitor.Shared.Scheduler;


#endregion

namespace SelsaRen.Monitor.Wpf.ViewModels.Administration
{
    /// <summary>
    /// Configuration Database
    /// </summary>
    public class ConfigDatabase : ConfigItem
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigDatabase"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        public ConfigDatabase(ConfigItem parent)
            : base(parent)
        {
            // Databases support and show only Database-type entries, so Group and Server entries
            // never appear here.
            TypeSupports = MeasurementType.Database;
            ViewSupports = MeasurementType.Database;
        }

        #endregion
    }
}
