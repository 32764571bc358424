using System;
using System.Collections.Generic;
using System.ServiceModel;
using SelsaRen.Monitor.Crd.Api.PocoObjects;

namespace SelsaRen.Monitor.Communication
{
    using SelsaRen.Activation;
    using Shared;
    using Shared.Classes;
    using Crd.Api;
    using Shared.DotNet;

    /// <summary>
    /// WCF contract interface for WCF communication between host and client UI
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IClientCallback))]
    public interface IService
    {
        /// <summary>
        /// Occurs when a new client has subscribed to monitoring service
        /// </summary>
        event EventHandler<EventArgs<string>> ClientSubscribed;

        /// <summary>
        /// Occurs when a client has unsubscribed from monitoring service
        /// </summary>
        event EventHandler<EventArgs<string>> ClientUnscribed;

        /// <summary>
        /// Subscribes the client on the server.
        /// </summary>
        /// <param name="id">Connection id of client.</param>
        [OperationContract(IsOneWay = true)]
        void SubscribeOnServer(string id);

        /// <summary>
        /// Unsubscribes the client on the server.
        /// </summary>
        /// <param name="id">Connection id of client.</param>
        [OperationContract(IsOneWay = true)]
        void UnscribeOnServer(string id);

        /// <summary>
        /// Pings the service.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        HubActionResult PingService();

        /// <summary>
        /// Gets the log file contents and returns the log data as a zipped byte array.
        /// </summary>
        /// <returns>A zipped byte array containing the log file</returns>
        [OperationContract(IsOneWay = false)]
        byte[] GetServerLogFiles();

        /// <summary>
        /// Gets the service options.
        /// </summary>
        /// <returns>Service first time/last time measurement purged</returns>
        [OperationContract(IsOneWay = false)]
        ServiceOptions GetServiceOptions();

        /// <summary>
        /// Sets the service options values.
        /// </summary>
        /// <param name="amountOfDays">The amount of days.</param>
        /// <param name="dateOfLastPurging">The date of last purging.</param>
        [OperationContract(IsOneWay = true)]
        void SetServiceOptionsValues(int amountOfDays, DateTime dateOfLastPurging);

        /// <summary>
        /// Writes the activation information to the local database.
        /// </summary>
        /// <param name="activationData">The activation data.</param>
        [OperationContract(IsOneWay = false)]
        HubActionResult WriteActivationInformation(string activationData);

        /// <summary>
        /// Gets the activation information from the local database.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        ActivationInfo GetActivationInfo();

        /// <summary>
        /// Adds a server.
        /// </summary>
        /// <param name="server">Server info.</param>        
        [OperationContract(IsOneWay = false)]
        HubActionResult AddServer(MonitorServer server, bool addAllApplicableMeasurements);

        /// <summary>
        /// Deletes a server.
        /// </summary>
        /// <param name="serverId">Server id.</param>        
        [OperationContract(IsOneWay = true)]
        void DeleteServer(Guid serverId);

        /// <summary>
        /// Modifies one server.
        /// </summary>
        /// <param name="server">Server info.</param>
        [OperationContract(IsOneWay = false)]
        HubActionResult ModifyServer(MonitorServer server);

        /// <summary>
        /// Gets all of the objects/measurements.
        /// </summary>
        /// <returns>List of objects</returns>
        [OperationContract(IsOneWay = false)]
        IEnumerable<MonitorSourceDesc> GetAllObjects();

        /// <summary>
        /// Gets the server details.
        /// </summary>
        /// <param name="server">Server info.</param>
        /// <param name="measurementId">Measurement id.</param>
        /// <returns>Server status</returns>
        [OperationContract(IsOneWay = false)]
        string GetServerDetails(MonitorServer server, Guid measurementId);

        /// <summary>
        /// Gets the server os version.
        /// </summary>
        /// <returns>OS Version</returns>
        [OperationContract(IsOneWay = false)]
        string GetServerOSVersion();

        /// <summary>
        /// Gets all registered servers.
        /// </summary>
        /// <returns>List of servers</returns>
        [OperationContract(IsOneWay = false)]
        IEnumerable<MonitorServer> GetAllServers();

        /// <summary>
        /// Gets the service host name.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        string GeServiceHostName();

        /// <summary>
        /// Check if maintenance period for server id is active.
        /// </summary>
        /// <param name="serverId">Id of monitored server</param>
        /// <returns>True if currently it is maintenance period</returns>
        [OperationContract(IsOneWay = false)]
        bool IsServerMaintenancePeriodActive(Guid serverId);

        /// <summary>
        /// Get all SQL Server instances that are running on the same machines as the service
        /// </summary>
        /// <returns>List of SQL Server Instance names</returns>
        [OperationContract(IsOneWay = false)]
        string[] GetLocalSQLServers();

        /// <summary>
        /// Gets the cluster info.
        /// </summary>
        /// <param name="clusterId">The cluster id.</param>
        [OperationContract(IsOneWay = false)]
        IEnumerable<MonitorClusterView> GetClusterInfo(Guid clusterId);

        /// <summary>
        /// Gets all alerts.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        IEnumerable<MonitorAlertView> GetAllAlerts();

        /// <summary>
        /// Gets all alerts for server.
        /// </summary>
        /// <param name="server">Server info</param>
        /// <returns>List of server alerts</returns>
        [OperationContract(IsOneWay = false)]
        IEnumerable<MonitorAlertView> GetAllServerAlerts(MonitorServer server);

        /// <summary>
        /// Gets all alerts for group.
        /// </summary>
        /// <param name="group">Group key to be taken alerts for</param>
        /// <returns>List of group alerts</returns>
        [OperationContract(IsOneWay = false)]
        IEnumerable<MonitorAlertView> GetAllGroupAlerts(MonitorGroup group);

        /// <summary>
        /// Gets all alerts that are unchecked.
        /// </summary>
        /// <returns>List of alerts</returns>
        [OperationContract(IsOneWay = false)]
        IEnumerable<MonitorAlert> GetAllUncheckedAlerts();

        /// <summary>
        /// Deletes the selected alerts.
        /// </summary>
        /// <param name="alerts">The alerts.</param>
        [OperationContract(IsOneWay = false)]
        bool DeleteSelectedAlerts(List<MonitorAlertView> alerts);

        /// <summary>
        /// Resolves the selected alerts.
        /// </summary>
        /// <param name="alerts">The alerts.</param>
        [OperationContract(IsOneWay = false)]
        bool ResolveSelectedAlerts(List<MonitorAlertView> alerts);

        /// <summary>
        /// Gets all SMTP settings.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        IEnumerable<MonitorSmtpSettings> GetAllSmtpSettings();

        /// <summary>
        /// Tests the SMTP settings.
        /// </summary>
        /// <param name="smtpSettings">The SMTP settings.</param>
        /// <param name="toAddress">The TO address.</param>
        /// <param name="ccAddress">The cc address.</param>
        [OperationContract(IsOneWay = false)]
        HubActionResult TestSmtpSettings(MonitorSmtpSettings smtpSettings, string toAddress, string ccAddress);

        /// <summary>
        /// Updates the SMTP settings and Email Profiles .
        /// </summary>
        /// <param name="updatedEmailProfiles">Email Profile to be updated.</param>
        /// <param name="removedEmailProfiles">Email Profile to be removed.</param>
        /// <param name="updatedSmtpSettings">MonitorSmtpSettings to be updated.</param>
        /// <param name="removedSmtpSettings">MonitorSmtpSettings to be removed.</param>
        [OperationContract(IsOneWay = false)]
        HubActionResult UpdateEmailProfilesAndSmtpSettings(IEnumerable<MonitorEmailProfile> updatedEmailProfiles, IEnumerable<Guid> removedEmailProfiles, IEnumerable<MonitorSmtpSettings> updatedSmtpSettings, IEnumerable<Guid> removedSmtpSettings);

        /// <summary>
        /// Gets all email profiles.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        IEnumerable<MonitorEmailProfile> GetAllEmailProfiles();

        /// <summary>
        /// Gets all alert actions.
        /// </summary>
        /// <returns>List of alert actions</returns>
        [OperationContract(IsOneWay = false)]
        IEnumerable<MonitorAlertAction> GetAllAlertActions();

        /// <summary>
        /// Gets all alert actions for profile.
        /// </summary>
        /// <param name="profileId">Profile id</param>
        /// <returns>List of alert actions for profile</returns>
        [OperationContract(IsOneWay = false)]
        IEnumerable<MonitorAlertAction> GetAllAlertActionsForProfile(Guid profileId);

        /// <summary>
        /// Test alert action by executing it
        /// </summary>
        /// <param name="alertAction">Action to be tested</param>
        /// <param name="paramValues">Xml with the paramenter and their values</param>
        /// <param name="sourceId">Source on which the param is tested</param>
        /// <returns>Result of the testing</returns>
        [OperationContract(IsOneWay = false)]
        HubActionResult TestAlertAction(MonitorAlertAction alertAction, string[] paramValues, Guid? sourceId = null);

        /// <summary>
        /// Gets all alert action profiles.
        /// </summary>
        /// <returns>List of alert action profiles</returns>
        [OperationContract(IsOneWay = false)]
        IEnumerable<MonitorAlertActionProfile> GetAllActionProfiles();

        /// <summary>
        /// Updates the alert actions and profiles.
        /// </summary>
        /// <param name="actionProfiles">Action profiles to be updated</param>
        /// <param name="removedActionProfiles">Action profiles to be removed</param>
        /// <param name="alertActions">Alert action to be updated</param>
        /// <param name="removedAlertActions">Alert actions to be removed</param>
        [OperationContract(IsOneWay = false)]
        HubActionResult UpdateActionProfilesAndAlertActions(IEnumerable<MonitorAlertActionProfile> actionProfiles, IEnumerable<Guid> removedActionProfiles, IEnumerable<MonitorAlertAction> alertActions, IEnumerable<Guid> removedAlertActions);

        /// <summary>
        /// Inserts the maintenance period in the database.
        /// </summary>
        /// <param name="maintenancePeriod">The maintenance period with its servers</param>
        [OperationContract(IsOneWay = false)]
        HubActionResult AddMaintenancePeriod(MonitorMaintenancePeriod maintenancePeriod);

        /// <summary>
        /// Deletes the maintenance period.
        /// </summary>
        /// <param name="maintenancePeriodId">The maintenance period id.</param>
        /// <returns>Return if the deletion was successful</returns>
        [OperationContract(IsOneWay = false)]
        HubActionResult DeleteMaintenancePeriod(Guid maintenancePeriodId);

        /// <summary>
        /// Updates the maintenance period.
        /// </summary>
        /// <param name="maintenancePeriod">The maintenance period with servers.</param>
        [OperationContract(IsOneWay = false)]
        HubActionResult UpdateMaintenancePeriod(MonitorMaintenancePeriod maintenancePeriod);

        /// <summary>
        /// Gets all maintenance periods.
        /// </summary>
        /// <returns>List of maintenance periods.</returns>
        [OperationContract(IsOneWay = false)]
        IEnumerable<MonitorMaintenancePeriod> GetAllMaintenancePeriods();

        /// <summary>
        /// Gets all maintenance periods for server.
        /// </summary>
        /// <param name="serverId">The server id.</param>
        /// <returns>List of maintenance periods for servers</returns>
        [OperationContract(IsOneWay = false)]
        IEnumerable<MonitorMaintenancePeriod> GetAllMaintenancePeriodsForServer(Guid serverId);

        /// <summary>
        /// Gets the monitor measurement config.
        /// </summary>
        /// <param name="sourceId">Source id.</param>
        /// <param name="measurementId">The measurement id.</param>
        /// <returns>Config object</returns>
        [OperationContract(IsOneWay = false)]
        MonitorMeasurementConfig GetMonitorMeasurementConfig(Guid sourceId, Guid measurementId);

        /// <summary>
        /// Gets the monitor measurement configs for source.
        /// </summary>
        /// <param name="sourceId">Source id.</param>
        /// <param name="measurmentsIds">List of measurements</param>
        /// <returns>List of configs</returns>
        [OperationContract(IsOneWay = false)]
        IEnumerable<MonitorMeasurementConfig> GetMonitorMeasurementConfigs(Guid sourceId, IEnumerable<Guid> measurmentsIds);

        /// <summary>
        /// Gets all databases from measurement configs for server.
        /// </summary>
        /// <param name="serverId">Server id</param>
        /// <returns>List of databases</returns>
        [OperationContract(IsOneWay = false)]
        IEnumerable<Guid> GetAllDatabasesFromMeasurementConfigsForServer(Guid serverId);

        /// <summary>
        /// Gets all monitor measurement configs for measurement.
        /// </summary>
        /// <param name="measurementId">The measurement id.</param>
        /// <returns>List of configs</returns>
        [OperationContract(IsOneWay = false)]
        IEnumerable<MonitorMeasurementConfig> GetAllMonitorMeasurementConfigsForMeasurement(Guid measurementId);

        /// <summary>
        /// Gets all the measurement configs.
        /// </summary>
        /// <returns>List of configs</returns>
        [OperationContract(IsOneWay = false)]
        IEnumerable<MonitorMeasurementConfig> GetAllMonitorMeasurementConfigs();

        /// <summary>
        /// Gets all devices.
        /// </summary>
        /// <returns>List of devices</returns>
        [OperationContract(IsOneWay = false)]
        IEnumerable<MonitorDevices> GetAllDevices();

        /// <summary>
        /// Gets the devices belong to specified machine id.
        /// </summary>
        /// <param name="machineId">The id of the machine.</param>
        /// <param name="addMissing">Add missing (new) devices</param>
        /// <returns>List of devices</returns>
        [OperationContract(IsOneWay = false)]
        IEnumerable<MonitorDevices> GetDevicesMachine(Guid machineId, bool addMissing);

        /// <summary>
        /// Updates the configuration.
        /// </summary>
        /// <param name="config">Monitor measurement configs to updated</param>
        [OperationContract(IsOneWay = false)]
        HubActionResult UpdateConfiguration(byte[] config);

        /// <summary>
        /// Restores the default configuration.
        /// </summary>
        /// <param name="configs">Measurement configs</param>
        [OperationContract(IsOneWay = false)]
        HubActionResult RestoreDefaultConfiguration(List<MonitorMeasurementConfig> configs);

        /// <summary>
        /// Updates the devices.
        /// </summary>
        /// <param name="machineId">The machine id.</param>
        /// <param name="devices">Devices to updated</param>
        [OperationContract(IsOneWay = false)]
        HubActionResult UpdateDevices(Guid machineId, List<MonitorDevices> devices);

        /// <summary>
        /// Gets all supported measurements.
        /// </summary>
        /// <returns>List of supported measurements</returns>
        [OperationContract(IsOneWay = false)]
        IEnumerable<MonitorMeasurement> GetAllSupportedMeasurements();

        /// <summary>
        /// Updates the custom measurements.
        /// </summary>
        /// <param name="metricsToAdd">The metrics to add.</param>
        /// <param name="metricsToRemove">The metrics to remove.</param>
        /// <param name="metricsToUpdate">The metrics to update.</param>
        /// <param name="sourceId">Source id</param>
        [OperationContract(IsOneWay = false)]
        HubActionResult UpdateCustomMeasurements(IEnumerable<MonitorMeasurement> metricsToAdd,
                                                 IEnumerable<MonitorMeasurement> metricsToRemove,
                                                 IEnumerable<MonitorMeasurement> metricsToUpdate,
                                                 List<Guid> sourceId);

        /// <summary>
        /// Executes the sql statement.
        /// </summary>
        /// <param name="query">The sql query.</param>
        /// <param name="paramValues">The params with values</param>
        /// <param name="sourceId">Source id, if necessary/if not null</param>
        [OperationContract(IsOneWay = false)]
        HubActionResult TestQuery(string query, string[] paramValues, Guid? sourceId = null);

        /// <summary>
        /// Gets the measured values by filter.
        /// </summary>
        /// <param name="mmc">The MMC takes from.</param>
        /// <param name="filter">The filter.</param>
        [OperationContract(IsOneWay = false)]
        IEnumerable<MonitorMeasuredValue> GetMeasuredValuesByFilter(MonitorMeasurementConfig mmc, Shared.Classes.DateFilter filter);

        /// <summary>
        /// Gets the multiple measured values by filter in gzip format.
        /// </summary>
        /// <param name="mmc">List of MMCs values takes from.</param>
        /// <param name="filter">The date filter.</param>
        [OperationContract(IsOneWay = false)]
        byte[] GetMultipleMeasuredValuesByFilterCompressed(IEnumerable<MonitorMeasurementConfig> mmc, Shared.Classes.DateFilter filter);

        /// <summary>
        /// Gets the multiple measured values by filter.
        /// </summary>
        /// <param name="mmc">List of MMCs values takes from.</param>
        /// <param name="filter">The filter.</param>
        [OperationContract(IsOneWay = false)]
        IEnumerable<MonitorMeasuredValue> GetMultipleMeasuredValuesByFilter(IEnumerable<MonitorMeasurementConfig> mmc, Shared.Classes.DateFilter filter);

        /// <summary>
        /// Gets the wait stats measured values by filter compressed.
        /// </summary>
        /// <param name="sourceId">The source id.</param>
        /// <param name="waitTypeIds">The wait type ids.</param>
        /// <param name="filter">The filter.</param>
        [OperationContract(IsOneWay = false)]
        byte[] GetWaitStatsMeasuredValuesByFilterCompressed(Guid sourceId, List<Guid> waitTypeIds, Shared.Classes.DateFilter filter);

        /// <summary>
        /// Gets the wait stats measured values by filter.
        /// </summary>
        /// <param name="sourceId">The source id.</param>
        /// <param name="waitTypeIds">Selected wait ids</param>
        /// <param name="filter">The filter.</param>
        [OperationContract(IsOneWay = false)]
        IEnumerable<MonitorMeasuredValue> GetWaitStatsMeasuredValuesByFilter(Guid sourceId, List<Guid> waitTypeIds,
                                                                             Shared.Classes.DateFilter filter);

        /// <summary>
        /// Gets the first available date, when something has happened or even nothing.
        /// </summary>
        /// <param name="endDate">End date..</param>
        /// <param name="isBack">If it goes back.</param>
        [OperationContract(IsOneWay = false)]
        DateTimeOffset? GetFirstAvailableDate(DateTimeOffset endDate, bool isBack);

        /// <summary>
        /// Gets the the first measured date for the sourceid and measurementId.
        /// </summary>
        /// <param name="sourceId">The server id.</param>
        /// <param name="measurementId">The MMC id.</param>
        [OperationContract(IsOneWay = false)]
        DateTimeOffset GetFirstMeasuredDateForServer(Guid sourceId, Guid measurementId);

        /// <summary>
        /// Gets the first measured queries for enterprise version
        /// </summary>
        /// <param name="serverId">Server id</param>
        [OperationContract(IsOneWay = false)]
        DateTimeOffset GetFirstMeasuredQueryDateForServer(Guid serverId);

        /// <summary>
        /// Gets the last measured value for measurement.
        /// </summary>
        /// <param name="sourceId">Source id</param>
        /// <param name="measurementId">Measurement id</param>
        /// <returns>Last measurement value</returns>
        [OperationContract(IsOneWay = false)]
        MonitorMeasuredValue GetLastMeasuredValueForMeasurement(Guid sourceId, Guid measurementId);

        /// <summary>
        /// Gets the last measured value for measurements.
        /// </summary>
        /// <param name="sourceIds">Source ids.</param>
        /// <param name="measurementIds">Measurement ids</param>
        /// <returns>Last measurement values</returns>
        [OperationContract(IsOneWay = false)]
        IEnumerable<MonitorMeasuredValue> GetLastMeasuredValueForMeasurements(IEnumerable<Guid> sourceIds, IEnumerable<Guid> measurementIds);

        /// <summary>
        /// Gets the new measured values grouped.
        /// </summary>
        /// <param name="config">Config info.</param>
        /// <param name="startDate">When to start getting values</param>
        /// <param name="minuteInterval">For every minute.</param>
        /// <returns>List of measurements</returns>
        [OperationContract(IsOneWay = false)]
        IEnumerable<MonitorMeasuredValue> GetNewMeasuredValuesGrouped(MonitorMeasurementConfig config, DateTimeOffset startDate, int minuteInterval);

        /// <summary>
        /// Gets the query info.
        /// </summary>
        /// <param name="server">The server.</param>
        /// <param name="numberoffdqueries">The numberoffdqueries.</param>
        [OperationContract(IsOneWay = false)]
        IEnumerable<MonitorQueryValue> GetQueryInfo(MonitorServer server, int numberoffdqueries);
        
        /// <summary>
        /// Gets the query waits.
        /// </summary>
        /// <param name="server">The server.</param>
        /// <param name="numberoffdqueries">The number of queries.</param>
        /// <param name="date">The date.</param>
        /// <param name="daily">If it should take daily queries</param>
        /// <param name="grouped">Grouped.</param>
        /// <returns>List of query waits</returns>
        [OperationContract(IsOneWay = false)]
        IEnumerable<MonitorQueryWaits> GetQueryWaits(MonitorServer server, int numberoffdqueries, DateTimeOffset date, bool daily, bool grouped);

        /// <summary>
        /// Gets the query text.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="start">The start.</param>
        /// <param name="end">The end.</param>
        [OperationContract(IsOneWay = false)]
        MonitorQueryText GetQueryText(Guid id, int start, int end);

        /// <summary>
        /// Gets the query single waits.
        /// </summary>
        /// <param name="queryId">The query id.</param>
        /// <param name="grouped">if set to <c>true</c> [grouped].</param>
        [OperationContract(IsOneWay = false)]
        IEnumerable<MonitorQueryWaitsSingle> GetQuerySingleWaits(Guid queryId, bool grouped);

        /// <summary>
        /// Gets the query plan XML.
        /// </summary>
        /// <param name="id">The id.</param>
        [OperationContract(IsOneWay = false)]
        string GetQueryPlanXML(Guid id);

        /// <summary>
        /// Updates the databases.
        /// </summary>
        /// <param name="serverId">The server id.</param>
        /// <param name="databases">List of databases to be updated.</param>
        [OperationContract(IsOneWay = false)]
        HubActionResult UpdateDatabases(Guid serverId, IEnumerable<MonitorDatabase> databases);
        
        /// <summary>
        /// Deletes the database.
        /// </summary>
        /// <param name="databaseId">The db id.</param>
        /// <returns>If it really removes the database.</returns>
        [OperationContract(IsOneWay = false)]
        HubActionResult DeleteDatabase(Guid databaseId); 

        /// <summary>
        /// Purges the measurement data older than the value.
        /// </summary>
        /// <param name="numberOfDays">The number of days.</param>
        [OperationContract(IsOneWay = true)]
        void PurgeDataFromDatabase(int numberOfDays);

        /// <summary>
        /// Gets all the databases for given server.
        /// </summary>
        /// <param name="server">The server to retreive from.</param>
        /// <returns>List of databases</returns>
        [OperationContract(IsOneWay = false)]
        IEnumerable<MonitorDatabase> GetAllDatabasesForServer(MonitorServer server);

        /// <summary>
        /// Gets the existing databases for server.
        /// </summary>
        /// <param name="server">The server.</param>
        /// <returns>List of databases for given server</returns>
        [OperationContract(IsOneWay = false)]
        IEnumerable<MonitorDatabase> GetExistingDatabasesForServer(MonitorServer server);

        /// <summary>
        /// Adds the groups.
        /// </summary>
        /// <param name="groups">The groups.</param>
        /// <returns>Result of the action</returns>
        [OperationContract(IsOneWay = false)]
        HubActionResult AddGroups(IEnumerable<MonitorGroup> groups);

        /// <summary>
        /// Deletes the group.
        /// </summary>
        /// <param name="groups">The groups.</param>
        /// <returns>If it really removes the group.</returns>
        [OperationContract(IsOneWay = false)]
        HubActionResult DeleteGroups(IEnumerable<MonitorGroup> groups);
        
        /// <summary>
        /// Updates the group.
        /// </summary>
        /// <param name="groups">The groups.</param>
        /// <returns>Result of the action</returns>
        [OperationContract(IsOneWay = false)]
        HubActionResult UpdateGroups(IEnumerable<MonitorGroup> groups);

        /// <summary>
        /// Updates the servers.
        /// </summary>
        /// <param name="servers">The servers.</param>
        /// <returns>Result of the action</returns>
        [OperationContract(IsOneWay = false)]
        HubActionResult UpdateServers(IEnumerable<MonitorServer> servers);

        /// <summary>
        /// Updates the server.
        /// </summary>
        /// <param name="server">The server.</param>
        /// <returns>Result of the action</returns>
        [OperationContract(IsOneWay = false)]
        HubActionResult UpdateServer(MonitorServer server);

        /// <summary>
        /// Gets all groups.
        /// </summary>
        /// <returns>List of groups</returns>
        [OperationContract(IsOneWay = false)]
        IEnumerable<MonitorGroup> GetAllGroups();

        /// <summary>
        /// Adds the baseline values.
        /// </summary>
        /// <param name="serverId">The server id.</param>
        /// <param name="filter">Filter, from to date</param>
        [OperationContract(IsOneWay = true)]
        void AddBaselineValues(Guid serverId, DateFilter filter);

        /// <summary>
        /// Gets the baseline values by filter.
        /// </summary>
        /// <param name="config">The config.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="waitTypeId">The wait type id</param>
        /// <param name="isSpline">For spline view</param>
        /// <returns>List of baseline values</returns>
        [OperationContract(IsOneWay = false)]
        IEnumerable<MeasurementBaselineValue> GetBaselineValuesByFilter(MonitorMeasurementConfig config, Shared.Classes.DateFilter filter, Guid? waitTypeId = null, bool isSpline = false);
        
        /// <summary>
        /// Gets the baseline config for server.
        /// </summary>
        /// <param name="serverId">The server id.</param>
        /// <returns>Object baseline config</returns>
        [OperationContract(IsOneWay = false)]
        MonitorBaselineConfig GetBaselineConfigForServer(Guid serverId);

        /// <summary>
        /// Updates the baseline config.
        /// </summary>
        /// <param name="baselineConfig">The baseline config.</param>
        /// <returns>Result of the action</returns>
        [OperationContract(IsOneWay = false)]
        HubActionResult UpdateBaselineConfig(MonitorBaselineConfig baselineConfig);

        /// <summary>
        /// Gets all the supported wait types
        /// </summary>
        /// <param name="sourceId">Source Id</param>
        /// <returns>List of supported wait types</returns>
        [OperationContract(IsOneWay = false)]
        IEnumerable<MonitorWaitType> GetAllSupportedWaitTypes(Guid sourceId);

        /// <summary>
        /// Gets the supported waits order by wait time.
        /// </summary>
        /// <param name="sourceId">Source Id</param>
        /// <param name="filter">Filter</param>
        /// <returns>List of supported wait types</returns>
        [OperationContract(IsOneWay = false)]
        IEnumerable<MonitorWaitType> GetSupportedWaitsOrderedByWaitTime(Guid sourceId, DateFilter filter);

        /// <summary>
        /// Gets all wait types with alert conditions set for the source
        /// </summary>
        /// <param name="sourceId">Source Id</param>
        /// <returns>List of all wait types with alert conditions set for the source</returns>
        [OperationContract(IsOneWay = false)]
        IEnumerable<MonitorWaitType> GetAllWaitTypesWithAlerts(Guid sourceId);

        /// <summary>
        /// Notification for client about stopping service
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void NotifyClientsAboutStoppingService();

        /// <summary>
        /// Notification for client about starting service
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void NotifyClientsAboutStartingService();

        /// <summary>
        /// Notification for client about new measured values
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void NotifyClientNewMeasuredValues(byte[] data);

        /// <summary>
        /// Notification for client about new alers
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void NotifyClientNewAlerts(byte[] data);

        /// <summary>
        /// Notification for client about changed server
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void NotifyClientServerChanged(MonitorServer server, int change);
 
        /// <summary>
        /// Notification for client about changed groups
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void NotifyClientGroupChanged(IEnumerable<MonitorGroup> groups, int change);

        /// <summary>
        /// Notification for client about updated maintenance periods
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void NotifyClientsAboutUpdatedMaintenancePeriods();

        /// <summary>
        /// Notification for client about changed email profiles
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void NotifyClientsEmailProfileChanged();

        /// <summary>
        /// Notification for client about changed action profiles
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void NotifyClientsActionProfileChanged();

        /// <summary>
        /// Notification for client about updated devices
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void NotifyClientsAboutUpdatedDevices(MonitorServer server);

        /// <summary>
        /// Gets all reports.
        /// </summary>
        /// <returns>List of reports</returns>
        [OperationContract(IsOneWay = false)]
        IEnumerable<MonitorReport> GetAllReports();

        /// <summary>
        /// Get all report categories.
        /// </summary>
        /// <returns>List of categories</returns>
        [OperationContract(IsOneWay = false)]
        IEnumerable<MonitorReportCategory> GetAllReportCategories();

        /// <summary>
        /// Gets the report category based on report guid.
        /// </summary>
        /// <param name="reportGuid">The report guid.</param>
        /// <returns>Report category</returns>
        [OperationContract(IsOneWay = false)]
        MonitorReportCategory GetReportCategory(Guid reportGuid);

        [OperationContract(IsOneWay = false)]
        void InsertReport(MonitorReport report);

        [OperationContract(IsOneWay = false)]
        void UpdateReport(MonitorReport report);

        [OperationContract(IsOneWay = false)]
        void DeleteReport(MonitorReport report);

        /// <summary>
        /// Gets all databases for all instances
        /// </summary>
        /// <returns>All databases</returns>
        [OperationContract(IsOneWay = false)]
        IEnumerable<MonitorDatabase> GetAllDatabases();

        /// <summary>
        /// Gets all the machines
        /// </summary>
        /// <returns>List of machines</returns>
        [OperationContract(IsOneWay = false)]
        IEnumerable<MonitorMachine> GetAllMachines();

        [OperationContract(IsOneWay = false)]
        byte[] FetchDataAsDictionaries(string sqlQuery, byte[] sqlParameters, bool addRowNumber);

        [OperationContract(IsOneWay = false)]
        byte[] FetchData(string sqlQuery, byte[] sqlParameters, bool addHeaderRow);

        [OperationContract(IsOneWay = false)]
        IEnumerable<MonitorUser> GetAllUsers();

        [OperationContract(IsOneWay = false)]
        HubActionResult UpdateUsers(IEnumerable<MonitorUser> usersToUpdate, IEnumerable<Guid> usersToRemove);
    }
}
