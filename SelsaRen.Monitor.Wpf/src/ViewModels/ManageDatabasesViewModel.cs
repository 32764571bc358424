using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using SelsaRen.Monitor.Crd.Api;
using SelsaRen.Monitor.Shared;
using SelsaRen.Monitor.Wpf.Dialogs;
using SelsaRen.Monitor.Wpf.Properties;
using SelsaRen.Monitor.Wpf.ViewModels.Administration;
using SelsaRen.Monitor.Wpf.ViewModels.ManageDatabases.Data;
using SelsaRen.Common.Logging;
using GalaSoft.MvvmLight.Command;
using Microsoft.AspNet.SignalR.Client;

namespace SelsaRen.Monitor.Wpf.ViewModels
{
    /// <summary>
    /// Provides the list of databases inside the server that was selected in the "Databases in the server" panel
    /// </summary>
    public class ManageDatabasesViewModel : MonitorViewModelBase
    {
        #region Fields

        /// <summary>
        /// The hub proxy used for accessing MeasurementConfigHub
        /// </summary>
        private IHubProxy m_configProxy;

        /// <summary>
        /// The hub proxy used for accessing DatabaseHub
        /// </summary>
        private IHubProxy m_databaseProxy;

        /// <summary>
        /// Signal connection reference
        /// </summary>
        private HubConnection m_hubConnection;

        /// <summary>
        /// The configuration item of the selected server
        /// </summary>
        private ConfigItem m_serverConfig;

        /// <summary>
        /// The list of all databases inside server
        /// </summary>
        private IEnumerable<MonitorDatabase> m_allDatabases;

        /// <summary>
        /// The list of databases for the specific database being measured
        /// </summary>
        private IEnumerable<DatabaseData> m_databaseList;

        /// <summary>
        /// Command for saving database configuration to database
        /// </summary>
        private RelayCommand m_cmdSaveDatabaseConfigChanges;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor for ManageDatabasesViewModel class
        /// </summary>
        /// <param name="configItem">The configuration item of selected server.
        /// </param>
        public ManageDatabasesViewModel(ConfigItem configItem)
        {
            if (configItem != null)
            {
                // A database item is resolved to its parent server. Any other type, or null,
                // leaves m_serverConfig null, and then no databases are ever loaded.
                if (configItem is ConfigServer)
                    m_serverConfig = configItem;
                else if (configItem is ConfigDatabase)
                    m_serverConfig = configItem.Parent;
            }

            // The hubs must be created and the connection started before the list is loaded.
            // InitializeDatabaseList invokes both proxies straight away, and Start().Wait() blocks
            // until the connection is up.
            InitializeSignalrHubs();

            // This is async void, so the constructor returns before loading ends. DatabaseList
            // stays null until the hub calls complete, and any failure is only logged.
            InitializeDatabaseList();
        }

        #endregion

        #region Properties

        /// <summary>
        /// A list of databases to choose from (including their configs) for selected server
        /// </summary>
        public IEnumerable<DatabaseData> DatabaseList
        {
            get { return m_databaseList; }
            set
            {
                m_databaseList = value;
                RaisePropertyChanged(() => DatabaseList);
            }
        }

        /// <summary>
        /// A list of included databases
        /// </summary>
        public IEnumerable<string> DatabaseListIncluded
        {
            get
            {
                // This returns null, not an empty sequence, when there is nothing loaded. The
                // query is deferred, so each read reflects the current IsMeasured flags.
                return m_databaseList != null && m_databaseList.Count() > 0
                    ? m_databaseList.Where(d => d.IsMeasured).OrderBy(d => d.DatabaseName).Select(d => d.DatabaseName)
                    : null;
            }
        }
        
        /// <summary>
        /// A list of excluded databases
        /// </summary>
        public IEnumerable<string> DatabaseListExcluded
        {
            get
            {
                return m_databaseList != null && m_databaseList.Count() > 0
                    ? m_databaseList.Where(d => !d.IsMeasured).OrderBy(d => d.DatabaseName).Select(d => d.DatabaseName)
                    : null;
            }
        }

        /// <summary>
        /// Value for 'Select all' checkbox determining should all checkboxes be selected or not
        /// </summary>
        public bool? SelectAll
        {
            get
            {
                // This is a three-state result: false when nothing is loaded, the list is empty or
                // none are measured; true when all are measured; null when mixed. An empty list
                // never reports true.
                if (m_databaseList == null || m_databaseList.All(d => !d.IsMeasured))
                    return false;
                if (m_databaseList.All(d => d.IsMeasured))
                    return true;
                return null;
            }
            set
            {
                foreach (var db in m_databaseList)
                    db.IsMeasured = value ?? false;
                RaisePropertyChanged(() => SelectAll);
                RaisePropertyChanged(() => DatabaseListIncluded);
                RaisePropertyChanged(() => DatabaseListExcluded);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Initializes the database list for the currently selected server
        /// </summary>
        public async void InitializeDatabaseList()
        {
            var databasesInSql = new List<DatabaseData>();

            IEnumerable<Guid> databasesbeingMeasured = null;

            try
            {
                if (m_serverConfig != null)
                {
                    MonitorServer server = new MonitorServer { Id = m_serverConfig.Id };

                    // Update databases on the server for this instance on monitored machine
                    await m_databaseProxy.Invoke<HubActionResult>("UpdateDatabases", m_serverConfig.Id);

                    // Retrieve databases for configuration i.e. server level
                    m_allDatabases = await m_databaseProxy.Invoke<IEnumerable<MonitorDatabase>>("GetAllDatabasesForServer", server);

                    // Retrieve databases that are being measured from config table for specific server
                    databasesbeingMeasured = await m_configProxy.Invoke<IEnumerable<Guid>>("GetAllDatabasesFromMeasurementConfigsForServer", m_serverConfig.Id);

                    // foreach enumeration through configured databases
                    foreach (var database in m_allDatabases)
                    {
                        var databaseInSql = new DatabaseData
                        {
                            DatabaseId = database.Id,
                            DatabaseName = database.DatabaseName,
                            IsMeasured = false
                        };

                        // check if databaseId exists in list of databases that are being measured and if so, set IsMeasured property to true
                        if (databasesbeingMeasured != null)
                        {
                            var byDatabaseId = databasesbeingMeasured.Where(id => id == database.Id);
                            // A match counts once even if the measured id list holds duplicates.
                            if (byDatabaseId != null && byDatabaseId.Count() > 0)
                            {
                                databaseInSql.IsMeasured = true;
                            }
                        }

                        // This clears Modified after the initial IsMeasured is set, so loaded rows
                        // start with no pending change. Only later edits are sent when saving.
                        databaseInSql.Modified = false;

                        // Each row's change must refresh the three derived properties, which
                        // nothing else raises.
                        databaseInSql.DatabaseDataChanged += databaseData_DatabaseDataChanged;
                        databasesInSql.Add(databaseInSql);
                    }

                    // This is an ordered deferred query over the same DatabaseData objects, so
                    // edits through it reach the handlers subscribed above.
                    DatabaseList = databasesInSql.OrderBy(d => d.DatabaseName);

                    // The DatabaseList setter raises only its own name. The dependent properties
                    // must be raised here.
                    RaisePropertyChanged(() => SelectAll);
                    RaisePropertyChanged(() => DatabaseListIncluded);
                    RaisePropertyChanged(() => DatabaseListExcluded);
                }
            }
            catch (Exception e)
            {
                // On failure the list keeps its previous value, which is null on first load.
                Logger.Error("Error when trying to initialize database list: {0}", e.Message);
            }
        }

        /// <summary>
        /// Event handler for DatabaseDataChanged
        /// </summary>
        private void databaseData_DatabaseDataChanged()
        {
            RaisePropertyChanged(() => SelectAll);
            RaisePropertyChanged(() => DatabaseListIncluded);
            RaisePropertyChanged(() => DatabaseListExcluded);
        }

        /// <summary>
        /// Command for saving configured database changes and updating ConfigDatabaseContext
        /// </summary>
        public RelayCommand CmdSaveDatabaseConfigChanges
        {
            get
            {
                // The command is created once and then reused.
                return m_cmdSaveDatabaseConfigChanges ??
                       (m_cmdSaveDatabaseConfigChanges = new RelayCommand(UpdateDatabaseConfigList));
            }
        }

        /// <summary>
        /// Updates the config with options selected for the database being configured
        /// </summary>
        public async void UpdateDatabaseConfigList()
        {
            try
            {
                // These queries are deferred and evaluated when Invoke serializes them. That
                // happens before the Modified flags are cleared below, so the clearing must stay
                // after the call.
                var addedDatabaseIds = m_databaseList.Where(d => d.Modified && d.IsMeasured).Select(d => d.DatabaseId);
                // The hub receives the MonitorDatabase objects loaded for the server, not the
                // DatabaseData rows, matched by id.
                var addedDatabases = m_allDatabases.Where(d => addedDatabaseIds.Contains(d.Id));

                var removedDatabaseIds = m_databaseList.Where(d => d.Modified && !d.IsMeasured).Select(d => d.DatabaseId);
                var removedDatabases = m_allDatabases.Where(d => removedDatabaseIds.Contains(d.Id));

                HubActionResult result = await m_configProxy.Invoke<HubActionResult>
                    ("UpdateDatabaseConfigs", new object[] { m_serverConfig.Id, addedDatabases, removedDatabases });

                // Only an Exception result is reported. The refresh below still runs after it, but
                // the Modified flags are kept, so a later save sends the failed changes again.
                if (result.ResultCode == HubActionResultCode.Exception)
                    CustomMessageBox.Show(result.Result.ToString(), PredefinedDialogLayout.Error, App.MainWindow);

                var manageServersModel = ViewModelLocator.Main.ChildViewModel as ManageServersViewModel;
                manageServersModel.RefreshConfiguration();

                // Reset the Modified property
                if (result.ResultCode != HubActionResultCode.Exception)
                    m_databaseList
                        .Where(d => d.Modified == true)
                        .Select(d => { d.Modified = false; return d; })
                        .ToList();

                // The ToList above is what runs the Select that clears Modified, so after a
                // successful save a repeated save sends only later edits.
                RaisePropertyChanged(() => DatabaseList);
            }
            catch (Exception e)
            {
                Logger.Error("Error occurred while updating database configs: {0}", e.Message);
                System.Windows.MessageBox.Show(e.Message, GuiStrings.Error, System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Initializes signalr part of the viewmodel
        /// </summary>
        private void InitializeSignalrHubs()
        {
            try
            {
                m_hubConnection = GetNewHubConnection();

                if (m_hubConnection == null)
                {
                    throw new Exception(GuiStrings.HubconnectionObjectIsMissing);
                }

                // Create the proxy for MeasurementConfigHub and store it in property
                m_configProxy = m_hubConnection.CreateHubProxy("MeasurementConfigHub");

                // Create the proxy for DatabaseHub and store it in property
                m_databaseProxy = m_hubConnection.CreateHubProxy("DatabaseHub");

                // This is process-wide and only affects connections opened after it is set. The
                // .NET Framework default of two connections per host can stall SignalR's
                // long-running transport alongside hub invokes.
                ServicePointManager.DefaultConnectionLimit = 30;
                // This blocks the calling thread until connected. A failure arrives wrapped in an
                // AggregateException and is caught below.
                m_hubConnection.Start().Wait();
            }
            catch (Exception e)
            {
                // This clears the busy state so the view is not left waiting after a failed
                // connection.
                IsBusy = false;
                Logger.Error("Problem when trying to initialize communication hubs inside the ManageDatabasesViewModel: {0}",
                    e.Message);
            }

        }

        public override void Cleanup()
        {
            if (m_hubConnection != null)
            {
                // This is skipped when GetNewHubConnection gave nothing.
                m_hubConnection.Stop();
            }

            base.Cleanup();
        }

        #endregion
    }
}
