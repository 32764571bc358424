using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SelsaRen.Common.Logging;
using SelsaRen.Monitor.Crd.Api;
using SelsaRen.Monitor.Crd.Api.PocoObjects;
using SelsaRen.Monitor.Shared.CRD.Types;
using SelsaRen.Monitor.Shared.Crd.Types.Entities;
using SelsaRen.Monitor.Shared.DotNet;
using SelsaRen.Monitor.Shared.Scheduler;
using SelsaRen.Monitor.Wpf.Helpers;
using SelsaRen.Monitor.Wpf.Properties;
using SelsaRen.Monitor.Wpf.ViewModels.Base;
using SelsaRen.Monitor.Wpf.ViewModels.Charts;
using SelsaRen.Monitor.Wpf.ViewModels.ServerOverview.Data;
using Microsoft.AspNet.SignalR.Client;

namespace SelsaRen.Monitor.Wpf.ViewModels
{
    /// <summary>
    /// Class that has the GUI bindings and triggers for the Server overview GUI
    /// </summary>
    internal class ServerOverviewViewModel : MonitorViewModelBase
    {
        #region private variables

        /// <summary>
        /// Server that is monitored
        /// </summary>
        private MonitorServer m_server;

        /// <summary>
        /// Observable collection for the databases
        /// </summary>
        private ObservableCollection<MonitorDatabase> m_databaseList;

        /// <summary>
        /// List for data that charts need
        /// </summary>
        private List<ChartViewModelData> m_chartDataList;

        /// <summary>
        /// Server status
        /// </summary>
        private string m_serverStatus = GuiStrings.NA;

        /// <summary>
        /// Server status image
        /// </summary>
        private string m_serverStatusImage = "";

        /// <summary>
        /// Value that shows server version
        /// </summary>
        private string m_serverVersion = GuiStrings.NA;

        /// <summary>
        /// Value that shows server OS version
        /// </summary>
        private string m_osVersion = GuiStrings.NA;

        /// <summary>
        /// Number of processors
        /// </summary>
        private string m_numberOfProcessors = GuiStrings.NA;

        /// <summary>
        /// Value that shows system memory
        /// </summary>
        private string m_systemMemory;

        /// <summary>
        /// Running since
        /// </summary>
        private string m_runningSince = GuiStrings.NA;

        /// <summary>
        /// Value that determines is server clustered or not
        /// </summary>
        private string m_isClustered = GuiStrings.NA;

        /// <summary>
        /// Maximum server memory value
        /// </summary>
        private string m_maxServerMemory;

        /// <summary>
        /// Minimum server memory value
        /// </summary>
        private string m_minServerMemory;

        /// <summary>
        /// Network package size
        /// </summary>
        private string m_networkPacketSize;

        /// <summary>
        /// Remote login timeout
        /// </summary>
        private string m_remoteLoginTimeout = GuiStrings.NA;

        /// <summary>
        /// High alerts count string
        /// </summary>
        private string m_highAlertsCountString;

        /// <summary>
        /// Medium alerts count string
        /// </summary>
        private string m_mediumAlertsCountString;

        /// <summary>
        /// Low alerts count string
        /// </summary>
        private string m_lowAlertsCountString;

        /// <summary>
        /// List of database table datas
        /// </summary>
        private ThreadSafeObservableCollection<DatabaseTableData> m_databaseTableDataList = new ThreadSafeObservableCollection<DatabaseTableData>();

        /// <summary>
        /// Signalr hub connection
        /// </summary>
        private HubConnection m_hubConnection;

        /// <summary>
        /// AlertHub proxy
        /// </summary>
        private IHubProxy m_alertHubProxy;

        /// <summary>
        /// ServerHub proxy
        /// </summary>
        private IHubProxy m_serverHubProxy;

        /// <summary>
        /// MeasuredValue proxy
        /// </summary>
        private IHubProxy m_measuredValueHubProxy;

        #endregion

        #region constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="server">Monitored server</param>
        /// <param name="databases">List of server databases</param>
        /// <param name="chartData">List of data for charts</param>
        public ServerOverviewViewModel(MonitorServer server, ObservableCollection<MonitorDatabase> databases,
            List<ChartViewModelData> chartData)
        {
            // Set values
            Server = server;
            // ChartDataList must be set before InitializeChildViewModels runs, and DatabaseList
            // before InitializeDatabaseTableData, because both read these lists.
            ChartDataList = chartData;
            DatabaseList = databases;

            // Start inicialization
            InitializeSignalrHubs();
            // InitializeSignalrHubs has to run first: it creates the proxies and blocks until the
            // connection has started, and the methods below call those proxies. If hub setup
            // fails, the proxies stay null, and each later method catches and logs the resulting
            // exception.
            InitializeDatabaseTableData();
            // Several of these methods are async void. They return at their first await, so their
            // hub calls overlap, and the constructor finishes before their values arrive. Each one
            // catches its own exceptions, because an exception escaping an async void method
            // cannot be caught here.
            InitializeChildViewModels();
            InitializeServerStatus();
            InitializeServerInformation();
            InitializeServerConfigurations();
            InitializeAlerts();
        }

        #endregion

        #region properties

        /// <summary>
        /// Gets or sets server mointored
        /// </summary>
        public MonitorServer Server
        {
            get
            {
                return m_server;
            }
            set
            {
                m_server = value;
            }
        }

        /// <summary>
        /// Gets or sets database observable collection
        /// </summary>
        public ObservableCollection<MonitorDatabase> DatabaseList
        {
            get 
            {
                return m_databaseList;
            }
            set
            {
                m_databaseList = value;
                RaisePropertyChanged(() => DatabaseList);
            }
        }

        /// <summary>
        /// Gets or sets list of data that charts need
        /// </summary>
        public List<ChartViewModelData> ChartDataList
        {
            get
            {
                return m_chartDataList;
            }
            set
            {
                m_chartDataList = value;
            }
        }

        #region Server Overview properties

        /// <summary>
        /// Gets or sets server status
        /// </summary>
        public string ServerStatus
        {
            get
            {
                return m_serverStatus;
            }
            set
            {
                m_serverStatus = value;
                RaisePropertyChanged(() => ServerStatus);
            }
        }

        /// <summary>
        /// Gets or sets server status image
        /// </summary>
        public string ServerStatusImage
        {
            get
            {
                return m_serverStatusImage;
            }
            set
            {
                m_serverStatusImage = value;
                RaisePropertyChanged(() => ServerStatusImage);
            }
        }

        /// <summary>
        /// Gets full server name for left pane header
        /// </summary>
        public string LeftPaneHeaderTitle
        {
            get
            {
                // The three header titles require Server to be non-null.
                return Server.ServerFullName + " information";
            }
        }

        /// <summary>
        /// Gets full server name for right pane header
        /// </summary>
        public string RightPaneHeaderTitle
        {
            get
            {
                return Server.ServerFullName + " configurations";
            }
        }

        /// <summary>
        /// Gets full server name for buttom pane header
        /// </summary>
        public string BottomPaneHeaderTitle
        {
            get
            {
                return Server.ServerFullName + " databases";
            }
        }

        /// <summary>
        /// Gets or sets server version
        /// </summary>
        public string ServerVersion
        {
            get
            {
                return m_serverVersion;
            }
            set
            {
                //Delete redundant characters
                m_serverVersion = value?.TrimEnd(new[] { '\r', '\n' }).TrimStart(new[] { '\r', '\n' });
                RaisePropertyChanged(() => ServerVersion);
            }
        }

        /// <summary>
        /// Gets or sets server OS version
        /// </summary>
        public string OSVersion
        {
            get
            {
                return m_osVersion;
            }
            set
            {
                //Delete redundant characters
                m_osVersion = value?.TrimEnd(new[] { '\r', '\n' });
                RaisePropertyChanged(() => OSVersion);
            }
        }

        /// <summary>
        /// Gets or sets number of processors
        /// </summary>
        public string NumberOfProcessors
        {
            get
            {
                return m_numberOfProcessors;
            }
            set 
            {
                m_numberOfProcessors = value;
                RaisePropertyChanged(() => NumberOfProcessors);
            }
        }

        /// <summary>
        /// Gets or sets system memory
        /// </summary>
        public string SystemMemory
        {
            get
            {
                if (m_systemMemory == null)
                {
                    return GuiStrings.NA;
                }

                var mem = Convert.ToDouble(m_systemMemory);
                if (mem < 1000)
                {
                    return m_systemMemory + " MB";
                }

                // Values of 1000 MB and above are shown in GB, dividing by 1024. For example,
                // 16384 becomes "16 GB" and 1010 becomes "0.99 GB". Below 1000, the raw text is
                // shown with " MB".
                return Math.Round(mem/1024, 2) + " GB";
            }
            set 
            {
                m_systemMemory = value;
                RaisePropertyChanged(() => SystemMemory);
                // MaxServerMemory is raised as well because its getter caps against system memory.
                // It must be redrawn when system memory arrives, even if it arrived earlier.
                RaisePropertyChanged(() => MaxServerMemory);
            }
        }

        /// <summary>
        /// Gets or sets date and time of last SQL Server start
        /// </summary>
        public string RunningSince
        {
            get
            {
                return m_runningSince;
            }
            set
            {
                m_runningSince = value;
                RaisePropertyChanged(() => RunningSince);
            }
        }

        /// <summary>
        /// Gets or sets is server clustered or not
        /// </summary>
        public string IsClustered
        {
            get
            {
                return m_isClustered;
            }
            set 
            {
                m_isClustered = value;
                RaisePropertyChanged(() => IsClustered);
            }
        }

        #endregion

        #region Server Configuration properties

        /// <summary>
        /// Gets or sets max server memory
        /// </summary>
        public string MaxServerMemory
        {
            get
            {
                // The value stays NA until both the maximum and the system memory are known. The
                // two hub calls may complete in either order.
                if (m_systemMemory == null || m_maxServerMemory == null)
                {
                    return GuiStrings.NA;
                }

                double maxServerMemory = Convert.ToDouble(m_maxServerMemory);
                double systemMemory = Convert.ToDouble(m_systemMemory);
                // The configured maximum is capped at the physical memory. For example, a maximum
                // of 32768 MB with 16384 MB of system memory displays "16 GB".
                if (maxServerMemory > systemMemory)
                {
                    maxServerMemory = systemMemory;
                }

                double temp_MSM = maxServerMemory/1024;
                // Below 1024 MB the value is shown in MB: 512 gives "512 MB" and 2048 gives "2
                // GB".
                if (temp_MSM < 1)
                {
                    double maxServerMemoryMB = Math.Round(maxServerMemory, 2);
                    return maxServerMemoryMB + " MB";
                }

                return Math.Round(temp_MSM, 2) + " GB";
            }
            set 
            {
                m_maxServerMemory = value;
                RaisePropertyChanged(() => MaxServerMemory);
            }
        }

        /// <summary>
        /// Gets or sets min server memory
        /// </summary>
        public string MinServerMemory
        {
            get
            {
                if (m_minServerMemory == null)
                {
                    return GuiStrings.NA;
                }

                return m_minServerMemory + " MB";
            }
            set
            {
                m_minServerMemory = value;
                RaisePropertyChanged(() => MinServerMemory);
            }
        }

        /// <summary>
        /// Gets or sets network package size
        /// </summary>
        public string NetworkPacketSize
        {
            get
            {
                if (m_networkPacketSize == null)
                {
                    return GuiStrings.NA;
                }

                // The factor is about 1/1024, so a size in bytes becomes KB. For example, 4096
                // becomes "4 KB".
                return Math.Round(Convert.ToDouble(m_networkPacketSize) * 0.000976563, 2) + " KB";
            }
            set 
            {
                m_networkPacketSize = value;
                RaisePropertyChanged(() => NetworkPacketSize);
            }
        }

        /// <summary>
        /// Gets or sets remote login timeout
        /// </summary>
        public string RemoteLoginTimeout
        {
            get
            {
                return m_remoteLoginTimeout;
            }
            set
            {
                m_remoteLoginTimeout = value;
                RaisePropertyChanged(() => RemoteLoginTimeout);
            }
        }

        #endregion

        #region server Alerts properties

        /// <summary>
        /// Gets or sets high alerts count string
        /// </summary>
        public string HighAlertsCountString
        {
            get
            {
                return m_highAlertsCountString;
            }
            set
            {
                m_highAlertsCountString = value;
                RaisePropertyChanged(() => HighAlertsCountString);
            }
        }

        /// <summary>
        /// Gets or sets medium alerts count string
        /// </summary>
        public string MediumAlertsCountString
        {
            get
            {
                return m_mediumAlertsCountString;
            }
            set
            {
                m_mediumAlertsCountString = value;
                RaisePropertyChanged(() => MediumAlertsCountString);
            }
        }

        /// <summary>
        /// Gets or sets low alerts count string
        /// </summary>
        public string LowAlertsCountString
        {
            get
            {
                return m_lowAlertsCountString;
            }
            set
            {
                m_lowAlertsCountString = value;
                RaisePropertyChanged(() => LowAlertsCountString);
            }
        }

        #endregion

        #region Database table properties

        /// <summary>
        /// Gets or sets list of database table data
        /// </summary>
        public ThreadSafeObservableCollection<DatabaseTableData> DatabaseTableDataList
        {
            get 
            {
                return m_databaseTableDataList;
            }
            set 
            {
                m_databaseTableDataList = value;
                RaisePropertyChanged(() => DatabaseTableDataList);
            }
        }

        #endregion

        #endregion

        #region methods

        #region Server information initializing

        /// <summary>
        /// Initializes server information properties
        /// </summary>
        private async void InitializeServerInformation()
        {
            try
            {
                // Each call awaits the previous one, so the properties fill in this order. The
                // first failure skips the remaining calls.
                ServerVersion = await m_serverHubProxy.Invoke<string>("GetServerDetails", Server.Id, MeasurementGuid.SqlServerVersion);
                IsClustered = await m_serverHubProxy.Invoke<string>("GetServerDetails", Server.Id, MeasurementGuid.SqlIsClustered);
                RunningSince = await m_serverHubProxy.Invoke<string>("GetServerDetails", Server.Id, MeasurementGuid.SqlServerStartTime);
                OSVersion = await m_serverHubProxy.Invoke<string>("GetServerDetails", Server.Id, MeasurementGuid.OsVersion);
                NumberOfProcessors = await m_serverHubProxy.Invoke<string>("GetServerDetails", Server.Id, MeasurementGuid.NumberOfProcessors);
                SystemMemory = await m_serverHubProxy.Invoke<string>("GetServerDetails", Server.Id, MeasurementGuid.SystemMemory);
            }
            catch (Exception ex)
            {
                Logger.Error("Error retrieving server details: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Initializes server status properties
        /// </summary>
        private async void InitializeServerStatus(List<MonitorMeasuredValue> measuredValues = null)
        {
            try
            {
                // Get server status
                var status = await ViewModelLocator.Main.UpdateServerStatus(measuredValues, Server);
                // A null status leaves the previously shown status and image unchanged.
                if (status != null)
                {
                    ServerStatus = status.ToUpper();
                    UpdateServerStatusImage();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error retrieving server availability details: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Updates server status image
        /// </summary>
        private void UpdateServerStatusImage()
        {
            if (m_serverStatus == null)
            {
                return;
            }

            // Only Available and Unavailable change the image; any other status keeps the last image.
            if (m_serverStatus.Equals(ServerAvailability.Available.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                ServerStatusImage = @"../Images/Servers/Arrow_Up_Green.png";
            }
            else if (m_serverStatus.Equals(ServerAvailability.Unavailable.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                ServerStatusImage = @"../Images/Servers/Arrow_Down_Red.png";
            }
        }

        #endregion

        #region Server configuration initializing

        /// <summary>
        /// Initializes server configuration properties
        /// </summary>
        public async void InitializeServerConfigurations()
        {
            try
            {
                // MaxServerMemory displays NA until SystemMemory has also arrived, because the two
                // are fetched separately.
                MaxServerMemory = await m_serverHubProxy.Invoke<string>("GetServerDetails", Server.Id, MeasurementGuid.SqlMaximumServerMemory);
                MinServerMemory = await m_serverHubProxy.Invoke<string>("GetServerDetails", Server.Id, MeasurementGuid.SqlMinimumServerMemory);
                NetworkPacketSize = await m_serverHubProxy.Invoke<string>("GetServerDetails", Server.Id, MeasurementGuid.SqlNetworkPackageSize);
                RemoteLoginTimeout = await m_serverHubProxy.Invoke<string>("GetServerDetails", Server.Id, MeasurementGuid.SqlRemoteLoginTimeout);
            }
            catch (Exception ex)
            {
                Logger.Error("Error retrieving server configuration details: {0}", ex.Message);
            }
        }

        #endregion

        #region Child view models methods

        /// <summary>
        /// Method that sets values to all child view model dictionary
        /// </summary>
        private void InitializeChildViewModels()
        {
            try
            {
                // Inicialize childViewModels (charts) 
                // Only go through chart attributes
                foreach (var chartViewModelData in ChartDataList)
                {
                    //Create data sources array length of number of chart measurement guids 
                    var dataSources = new ChartDataSourceConfig[chartViewModelData.MeasurementGuids.Count()];

                    //Get global value for each chart measurement since measurements on server overview are server scoped
                    for (var i = 0; i < chartViewModelData.MeasurementGuids.Count(); i++)
                    {
                        // Guid.Empty as the database makes each chart source server-wide rather
                        // than tied to one database.
                        dataSources[i] = new ChartDataSourceConfig(Server.Id, Guid.Empty, chartViewModelData.MeasurementGuids[i],
                            null, true, true, false, null);
                    }

                    // Fill every childViewModel
                    AddChildViewModelToDictionary(chartViewModelData.DictionaryKey, ChildViewModelType.ChartViewModel,
                        new object[] { chartViewModelData.ChartTitle, dataSources });
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
        }

        #endregion

        #region Server alerts initializing

        /// <summary>
        /// Initializes server alert count properties
        /// </summary>
        public void InitializeAlerts()
        {
            // Determine server alert count
            var serverAlerts = ViewModelLocator.Main.Alerts.Where(o => o.ServerId == Server.Id);

            // For all server alerts count high, medium and low 
            var highAlerts = 0;
            var mediumAlerts = 0;
            var lowAlerts = 0;
            foreach (MonitorAlertView alert in serverAlerts)
            {
                highAlerts += alert.HighAlerts;
                mediumAlerts += alert.MediumAlerts;
                lowAlerts += alert.LowAlerts;
            }

            // Save alert information
            HighAlertsCountString = highAlerts.ToString();
            MediumAlertsCountString = mediumAlerts.ToString();
            LowAlertsCountString = lowAlerts.ToString();
        }

        #endregion

        #region Database table methods

        /// <summary>
        /// Initializes list of database table data for each server database
        /// </summary>
        public async void InitializeDatabaseTableData()
        {
            try
            {
                // For every database create new table data and check if it is online
                if (m_databaseList != null)
                {
                    // The rows are added one at a time after their awaits, so the table fills
                    // gradually. A failure on one database stops the rows for the databases that
                    // follow it.
                    foreach (var database in DatabaseList)
                    {
                        // Set database ID and name
                        var databaseTableData = new DatabaseTableData();
                        databaseTableData.DatabaseId = database.Id;
                        databaseTableData.DatabaseName = database.DatabaseName;

                        // Get database status
                        var status = await m_measuredValueHubProxy.Invoke<MeasuredValue>
                            ("GetMeasuredValueForServerDatabaseAndMeasurement",
                            m_server.Id , databaseTableData.DatabaseId, MeasurementGuid.DbDatabaseStatus);
                        // If no DatabaseStatus member matches the value, SingleOrDefault returns
                        // the default enum value, and that member's name is displayed.
                        databaseTableData.DatabaseStatus = status == null ? GuiStrings.NA : 
                            Enum.GetValues(typeof(DatabaseStatus)).Cast<DatabaseStatus>()
                            .SingleOrDefault(i => (int) i == (int) status.Value)
                            .ToString().ToUpper();

                        // Get database data size
                        var dataSize = await m_measuredValueHubProxy.Invoke<MeasuredValue>
                            ("GetMeasuredValueForServerDatabaseAndMeasurement",
                            m_server.Id, databaseTableData.DatabaseId, MeasurementGuid.DbTotalSize);
                        // A missing size shows NA. Otherwise the value is shown in MB.
                        databaseTableData.DataSize = dataSize == null ? GuiStrings.NA : dataSize.Value + " MB";

                        // Set database health
                        SetDatabaseHealth(databaseTableData);

                        // Add the database table data to observable collection
                        DatabaseTableDataList.Add(databaseTableData);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error while initializing database table data: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Update the lists of database data with new database measured values
        /// </summary>
        /// <param name="measuredValues"></param>
        public void ProcessNewMeasuredValuesForDatabaseTable(List<MonitorMeasuredValue> measuredValues)
        {
            // If there are values for database online and data size
            if (measuredValues.Where(o => o.MeasurementId == MeasurementGuid.DbTotalSize).Count() != 0 ||
                measuredValues.Where(o => o.MeasurementId == MeasurementGuid.DbDatabaseStatus).Count() != 0)
            {
                // Refresh the database tables
                foreach (var mmv in measuredValues)
                {
                    try
                    {
                        // Checks is the value for data size or for database is online or offline
                        if (mmv.MeasurementId == MeasurementGuid.DbTotalSize)
                        {
                            DatabaseTableData databaseData =
                                DatabaseTableDataList.Where(o => o.DatabaseId == mmv.DatabaseId).FirstOrDefault();
                            if (databaseData != null)
                            {
                                databaseData.DataSize = mmv.Value + " MB";
                            }
                        }
                        else if (mmv.MeasurementId == MeasurementGuid.DbDatabaseStatus)
                        {
                            DatabaseTableData databaseData =
                                DatabaseTableDataList.Where(o => o.DatabaseId == mmv.DatabaseId).FirstOrDefault();
                            if (databaseData != null)
                            {
                                // The numeric value is cast directly. A number with no matching
                                // enum member displays as the number itself. This throws if Value
                                // is null.
                                databaseData.DatabaseStatus = ((DatabaseStatus)(int)mmv.Value.Value).ToString().ToUpper();
                                // Update database status color
                                DatabaseTableData dtd = DatabaseTableDataList.SingleOrDefault(
                                    o => o.DatabaseId == mmv.DatabaseId);

                                SetDatabaseHealth(dtd);
                            }
                        }
                    }
                    catch (InvalidOperationException ex)
                    {
                        Logger.Error("Problem when trying to process new database measurements: {0}.", ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Update database health
        /// </summary>
        /// <param name="res"></param>
        public void UpdateDatabaseHealth(List<MonitorAlert> res)
        {
            // Every row is recomputed against the full alert list held by the main view model, not
            // only the alerts that were just received.
            foreach (var databaseTableData in DatabaseTableDataList)
            {
                SetDatabaseHealth(databaseTableData);
            }
        }

        /// <summary>
        /// Set data base health
        /// </summary>
        /// <param name="database"></param>
        private void SetDatabaseHealth(DatabaseTableData database)
        {
            var alerts =
                ViewModelLocator.Main.Alerts
                .Where(o => o.ServerId == Server.Id && o.DatabaseId == database.DatabaseId).ToList();

            //If database is offline
            if (database.DatabaseStatus.ToLower() != DatabaseStatus.Online.ToString().ToLower())
            {
                database.DatabaseAlerts = null;
                return;
            }

            // If there are no alerts for database set "ok"
            if (alerts.Count() == 0)
            {
                database.DatabaseAlerts = @"..\Images\Tick.png";
                return;
            }

            // Determine server alert count
            int highAlerts = 0, mediumAlerts = 0, lowAlerts = 0;

            foreach (MonitorAlertView alert in alerts)
            {
                highAlerts += alert.HighAlerts;
                mediumAlerts += alert.MediumAlerts;
                lowAlerts += alert.LowAlerts;
            }

            // The most severe level present wins, as in the tree and the dashboard.
            if (highAlerts != 0)
            {
                database.DatabaseAlerts = @"..\Images\Alerts\Shield_High.png";
            }
            else if (mediumAlerts != 0)
            {
                database.DatabaseAlerts = @"..\Images\Alerts\Shield_Medium.png";
            }
            else if (lowAlerts != 0)
            {
                database.DatabaseAlerts = @"..\Images\Alerts\Shield_Low.png";
            }
        }

        #endregion

        #region Signalr initializing

        /// <summary>
        /// Method that initializes signalr hubs
        /// </summary>
        public void InitializeSignalrHubs()
        {
            try
            {
                ;// Subscribe to messages for server that we are working with
                if (Server != null)
                {
                    var serverId = Server.Id;
                }
                else
                {
                    // Should not happen but oh well
                    throw new Exception(GuiStrings.MissingServerObjectForWhoseMessagesToSubscribe);
                }

                ;// Initialize SignalR connection
                m_hubConnection = GetNewHubConnection();

                // A null connection is turned into an exception so that it is logged through the
                // catch below.
                if (m_hubConnection == null)
                {
                    throw new Exception(GuiStrings.HubconnectionObjectIsMissing);
                }

                ;// Create hub proxies
                m_measuredValueHubProxy = m_hubConnection.CreateHubProxy("MeasuredValueHub");
                m_alertHubProxy = m_hubConnection.CreateHubProxy("AlertHub");
                m_serverHubProxy = m_hubConnection.CreateHubProxy("ServerHub");

                ;// Register for messages that will be sent from hub
                // The handlers run on a SignalR thread, not the UI thread. The table rows
                // therefore live in a ThreadSafeObservableCollection.
                m_measuredValueHubProxy.On<byte[]>("newMeasuredValues", res =>
                        {
                            var result = res.DeserializeCompress<List<MonitorMeasuredValue>>();

                            // Update database table
                            ProcessNewMeasuredValuesForDatabaseTable(result);
                            // Add new measured values in childViewModel dictionary if it is global scope and chart measurement
                            ProcessNewMeasuredValuesForChildDictionary(result);
                            // The pushed values are passed so that server status can be refreshed
                            // from them. Passing null, as the constructor does, makes the main
                            // view model work out the status without them.
                            InitializeServerStatus(result);
                        });

                m_alertHubProxy.On<byte[]>("newAlerts", res =>
                        {
                            var result = res.DeserializeCompress<List<MonitorAlert>>();
                            // Alert counts are recomputed from the main view model's alert list,
                            // not from the payload that was received.
                            InitializeAlerts();
                            UpdateDatabaseHealth(result);
                        });

                ;// Start signalr connection
                // This setting applies to the whole process, not only to this connection. It must
                // be set before the connection opens in order to affect it.
                System.Net.ServicePointManager.DefaultConnectionLimit = 30;
                // This blocks the constructor until the connection has started, so the proxy calls
                // made by the later init methods run on a live connection. A start failure
                // surfaces as an AggregateException and is logged.
                m_hubConnection.Start().Wait();

                ;// Join to hub group
                // The join call is not awaited. Pushes for this server begin only after the hub
                // has handled it.
                m_measuredValueHubProxy.Invoke("JoinGroup", Server);
            }
            catch (Exception ex)
            {
                Logger.Error("Problem when trying to initialize communication hubs inside the SystemDiskViewModel.", ex.Message);
            }
        }

        #endregion

        #region clean up

        /// <summary>
        /// Clean up
        /// </summary>
        public override void Cleanup()
        {
            // Stop the Signalr sonnection
            if (m_hubConnection != null)
            {
                // The hub connection is stopped first so that no more pushes reach this view model
                // while its charts are being cleaned up.
                m_hubConnection.Stop();
            }

            // Stop child view model (charts) connections
            foreach(var chart in this.ChartDataList)
            {
                // Only charts that were actually added are cleaned up. A chart may be missing if
                // InitializeChildViewModels failed partway through.
                if(this.ChildViewModelsDictionary.ContainsKey(chart.DictionaryKey))
                {
                    this.ChildViewModelsDictionary[chart.DictionaryKey].Cleanup();
                }
            }

            // Base cleanup runs last, after the child view models have been cleaned up.
            base.Cleanup();
        }

        #endregion

        #endregion

    } //class
} //namespace
