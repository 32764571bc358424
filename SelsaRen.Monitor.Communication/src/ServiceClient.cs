/*
 * Wraps a duplex WCF channel to a monitoring service so the rest of the program can call its
 * operations as ordinary methods. Almost every method forwards its arguments to the matching
 * operation on Channel and returns the result unchanged, so transport and service exceptions reach
 * the caller. A few methods differ. The subscription and option calls discard exceptions. The
 * measured-value queries can fetch one compressed byte array and unpack it locally. The query text
 * lookup returns early on an empty id. The two data-fetch methods turn parameter dictionaries into
 * bytes and deserialize the byte reply. TestReportFunction builds its result locally.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Reflection;
using SelsaRen.Activation;
using SelsaRen.Monitor.Crd.Api;
using SelsaRen.Monitor.Shared;
using SelsaRen.Monitor.Shared.Classes;
using SelsaRen.Monitor.Shared.DotNet;

namespace SelsaRen.Monitor.Communication
{
	/// <summary>
	/// Client proxy for IService over a duplex channel: the InstanceContext given to the
	/// constructor holds the object that receives calls coming back from the service, while Channel
	/// carries every outgoing call.
	/// </summary>
	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	[Serializable]
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple, MaxItemsInObjectGraph = int.MaxValue)]
	public class ServiceClient : DuplexClientBase<IService>
	{
		/// <summary>
		/// The base class builds the channel from the binding and endpoint address; context must
		/// wrap the callback object before any call is made.
		/// </summary>
		public ServiceClient(InstanceContext context, NetTcpBinding binding, EndpointAddress endPointAddress)
			: base(context, binding, endPointAddress)
		{
		}

		/// <summary>
		/// Registers this client for the given id on the service. The empty catch discards every
		/// exception, including faults and a closed or faulted channel, so a failed subscription
		/// returns normally just like a successful one.
		/// </summary>
		public void SubscribeOnServer(string id)
		{
			try
			{
				Channel.SubscribeOnServer(id);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Counterpart of SubscribeOnServer with the same exception handling, so it also returns
		/// normally when the call fails.
		/// </summary>
		public void UnscribeOnServer(string id)
		{
			try
			{
				Channel.UnscribeOnServer(id);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Unlike the subscription calls, this and the other plain forwarding methods let channel
		/// exceptions propagate, so a ping throws rather than returning a result when the service
		/// cannot be reached.
		/// </summary>
		public HubActionResult PingService()
		{
			return Channel.PingService();
		}

		public byte[] GetServerLogFiles()
		{
			return Channel.GetServerLogFiles();
		}

		public ServiceOptions GetServiceOptions()
		{
			return Channel.GetServiceOptions();
		}

		/// <summary>
		/// Sends the retention days and the last purging date to the service, using the current
		/// time when no date is given. Exceptions are discarded as in SubscribeOnServer, so a
		/// failed update is silent.
		/// </summary>
		public void SetServiceOptionsValues(int amountOfDays, DateTime? dateOfLastPurging = null)
		{
			try
			{
				// DateTime.Now is local time; for example, a call with only amountOfDays = 30
				// sends 30 together with the moment of the call.
				if (!dateOfLastPurging.HasValue)
				{
					dateOfLastPurging = DateTime.Now;
				}

				// Reading Value cannot throw here because the branch above fills any missing date.
				Channel.SetServiceOptionsValues(amountOfDays, dateOfLastPurging.Value);
			}
			catch
			{
			}
		}

		public HubActionResult WriteActivationInformation(string activationData)
		{
			return Channel.WriteActivationInformation(activationData);
		}

		public ActivationInfo GetActivationInfo()
		{
			return Channel.GetActivationInfo();
		}

		public HubActionResult AddServer(MonitorServer server, bool addAllApplicableMeasurements)
		{
			return Channel.AddServer(server, addAllApplicableMeasurements);
		}

		/// <summary>
		/// Returns nothing, so success is known only by the absence of an exception; the same holds
		/// for the other void forwarding methods.
		/// </summary>
		public void DeleteServer(Guid serverId)
		{
			Channel.DeleteServer(serverId);
		}

		public HubActionResult ModifyServer(MonitorServer server)
		{
			return Channel.ModifyServer(server);
		}

		public IEnumerable<SelsaRen.Monitor.Crd.Api.PocoObjects.MonitorSourceDesc> GetAllObjects()
		{
			return Channel.GetAllObjects();
		}

		public string GetServerDetails(MonitorServer server, Guid measurementId)
		{
			return Channel.GetServerDetails(server, measurementId);
		}

		public string GetServerOSVersion()
		{
			return Channel.GetServerOSVersion();
		}

		public IEnumerable<MonitorServer> GetAllServers()
		{
			return Channel.GetAllServers();
		}

		public string GeServiceHostName()
		{
			return Channel.GeServiceHostName();
		}

		public bool IsServerMaintenancePeriodActive(Guid serverId)
		{
			return Channel.IsServerMaintenancePeriodActive(serverId);
		}

		public string[] GetLocalSQLServers()
		{
			return Channel.GetLocalSQLServers();
		}

		public IEnumerable<SelsaRen.Monitor.Crd.Api.PocoObjects.MonitorClusterView> GetClusterInfo(Guid clusterId)
		{
			return Channel.GetClusterInfo(clusterId);
		}

		public IEnumerable<SelsaRen.Monitor.Crd.Api.PocoObjects.MonitorAlertView> GetAllAlerts()
		{
			return Channel.GetAllAlerts();
		}

		public IEnumerable<SelsaRen.Monitor.Crd.Api.PocoObjects.MonitorAlertView> GetAllServerAlerts(MonitorServer server)
		{
			return Channel.GetAllServerAlerts(server);
		}

		public IEnumerable<SelsaRen.Monitor.Crd.Api.PocoObjects.MonitorAlertView> GetAllGroupAlerts(SelsaRen.Monitor.Crd.Api.PocoObjects.MonitorGroup group)
		{
			return Channel.GetAllGroupAlerts(group);
		}

		public IEnumerable<MonitorAlert> GetAllUncheckedAlerts()
		{
			return Channel.GetAllUncheckedAlerts();
		}

		public bool DeleteSelectedAlerts(List<SelsaRen.Monitor.Crd.Api.PocoObjects.MonitorAlertView> alerts)
		{
			return Channel.DeleteSelectedAlerts(alerts);
		}

		public bool ResolveSelectedAlerts(List<SelsaRen.Monitor.Crd.Api.PocoObjects.MonitorAlertView> alerts)
		{
			return Channel.ResolveSelectedAlerts(alerts);
		}

		public HubActionResult AddMaintenancePeriod(SelsaRen.Monitor.Crd.Api.PocoObjects.MonitorMaintenancePeriod maintenancePeriod)
		{
			return Channel.AddMaintenancePeriod(maintenancePeriod);
		}

		public HubActionResult DeleteMaintenancePeriod(Guid maintenancePeriodId)
		{
			return Channel.DeleteMaintenancePeriod(maintenancePeriodId);
		}

		public HubActionResult UpdateMaintenancePeriod(SelsaRen.Monitor.Crd.Api.PocoObjects.MonitorMaintenancePeriod maintenancePeriod)
		{
			return Channel.UpdateMaintenancePeriod(maintenancePeriod);
		}

		public IEnumerable<SelsaRen.Monitor.Crd.Api.PocoObjects.MonitorMaintenancePeriod> GetAllMaintenancePeriods()
		{
			return Channel.GetAllMaintenancePeriods();
		}

		public IEnumerable<SelsaRen.Monitor.Crd.Api.PocoObjects.MonitorMaintenancePeriod> GetAllMaintenancePeriodsForServer(Guid serverId)
		{
			return Channel.GetAllMaintenancePeriodsForServer(serverId);
		}

		public IEnumerable<SelsaRen.Monitor.Crd.Api.PocoObjects.MonitorSmtpSettings> GetAllSmtpSettings()
		{
			return Channel.GetAllSmtpSettings();
		}

		public HubActionResult TestSmtpSettings(SelsaRen.Monitor.Crd.Api.PocoObjects.MonitorSmtpSettings smtpSettings, string toAddress, string ccAddress)
		{
			return Channel.TestSmtpSettings(smtpSettings, toAddress, ccAddress);
		}

		/// <summary>
		/// Changed profiles and settings and the ids to remove travel in one call and yield a
		/// single HubActionResult for the whole batch.
		/// </summary>
		public HubActionResult UpdateEmailProfilesAndSmtpSettings(IEnumerable<SelsaRen.Monitor.Crd.Api.PocoObjects.MonitorEmailProfile> updatedEmailProfiles, 
			IEnumerable<Guid> removedEmailProfiles, IEnumerable<SelsaRen.Monitor.Crd.Api.PocoObjects.MonitorSmtpSettings> updatedSmtpSettings, IEnumerable<Guid> removedSmtpSettings)
		{
			return Channel.UpdateEmailProfilesAndSmtpSettings(updatedEmailProfiles, removedEmailProfiles, updatedSmtpSettings, removedSmtpSettings);
		}

		public IEnumerable<SelsaRen.Monitor.Crd.Api.PocoObjects.MonitorEmailProfile> GetAllEmailProfiles()
		{
			return Channel.GetAllEmailProfiles();
		}

		public IEnumerable<SelsaRen.Monitor.Crd.Api.PocoObjects.MonitorAlertAction> GetAllAlertActions()
		{
			return Channel.GetAllAlertActions();
		}

		public IEnumerable<SelsaRen.Monitor.Crd.Api.PocoObjects.MonitorAlertAction> GetAllAlertActionsForProfile(Guid profileId)
		{
			return Channel.GetAllAlertActionsForProfile(profileId);
		}

		/// <summary>
		/// paramValues and sourceId default to null and are forwarded as null; how null is treated
		/// is decided by the service.
		/// </summary>
		public HubActionResult TestAlertAction(SelsaRen.Monitor.Crd.Api.PocoObjects.MonitorAlertAction alertAction, string[] paramValues = null, Guid? sourceId = null)
		{
			return Channel.TestAlertAction(alertAction, paramValues, sourceId);
		}

		public IEnumerable<SelsaRen.Monitor.Crd.Api.PocoObjects.MonitorAlertActionProfile> GetAllActionProfiles()
		{
			return Channel.GetAllActionProfiles();
		}

		/// <summary>
		/// Same batching as UpdateEmailProfilesAndSmtpSettings: all four collections go in one call
		/// with one result.
		/// </summary>
		public HubActionResult UpdateActionProfilesAndAlertActions(IEnumerable<SelsaRen.Monitor.Crd.Api.PocoObjects.MonitorAlertActionProfile> actionProfiles, IEnumerable<Guid> removedActionProfiles,
			IEnumerable<SelsaRen.Monitor.Crd.Api.PocoObjects.MonitorAlertAction> alertActions, IEnumerable<Guid> removedAlertActions)
		{
			return Channel.UpdateActionProfilesAndAlertActions(actionProfiles, removedActionProfiles, alertActions, removedAlertActions);
		}

		public IEnumerable<MonitorMeasuredValue> GetMeasuredValuesByFilter(MonitorMeasurementConfig mmc, DateFilter filter)
		{
			return Channel.GetMeasuredValuesByFilter(mmc, filter);
		}

		/// <summary>
		/// With useCompression the service returns one byte array, which DeserializeCompress
		/// unpacks here into the measured values; otherwise the values come back as an ordinary WCF
		/// result. On the compressed path a null reply becomes null rather than an empty sequence,
		/// so callers have to check for null.
		/// </summary>
		public IEnumerable<MonitorMeasuredValue> GetMultipleMeasuredValuesByFilter(IEnumerable<MonitorMeasurementConfig> mmc, DateFilter filter, bool useCompression)
		{
			if (useCompression)
			{
				var fetchedMeasuredValues = Channel.GetMultipleMeasuredValuesByFilterCompressed(mmc, filter);
				if (fetchedMeasuredValues != null)
				{
					// DeserializeCompress has to read the same format the service wrote; changing
					// either side alone breaks this path.
					return fetchedMeasuredValues.DeserializeCompress<IEnumerable<MonitorMeasuredValue>>();
				}
				else
				{
					return null;
				}
			}

			// Reached only when useCompression is false; the channel's own serialization carries
			// the values.
			return Channel.GetMultipleMeasuredValuesByFilter(mmc, filter);
		}

		/// <summary>
		/// Makes the same compressed-or-plain choice as GetMultipleMeasuredValuesByFilter, for the
		/// wait statistics of one source limited to waitTypeIds; a null compressed reply again
		/// becomes null.
		/// </summary>
		public IEnumerable<MonitorMeasuredValue> GetWaitStatsMeasuredValuesByFilter(Guid sourceId, List<Guid> waitTypeIds, DateFilter filter, bool useCompression)
		{
			if (useCompression)
			{
				var fetchedMeasuredValues = Channel.GetWaitStatsMeasuredValuesByFilterCompressed(sourceId, waitTypeIds, filter);
				if (fetchedMeasuredValues != null)
				{
					return fetchedMeasuredValues.DeserializeCompress<IEnumerable<MonitorMeasuredValue>>();
				}
				else
				{
					return null;
				}
			}

			return Channel.GetWaitStatsMeasuredValuesByFilter(sourceId, waitTypeIds, filter);
		}

	    public DateTimeOffset? GetFirstAvailableDate(DateTimeOffset endDate, bool isBack)
	    {
	        return Channel.GetFirstAvailableDate(endDate, isBack);
	    }

		/// <summary>
		/// measurementId defaults to Guid.Empty, which is forwarded unchanged.
		/// </summary>
		public DateTimeOffset GetFirstMeasuredDateForServer(Guid serverId, Guid measurementId = default(Guid))
		{
			return Channel.GetFirstMeasuredDateForServer(serverId, measurementId);
		}

		public DateTimeOffset GetFirstMeasuredQueryDateForServer(Guid serverId)
		{
			return Channel.GetFirstMeasuredQueryDateForServer(serverId);
		}

		public MonitorMeasuredValue GetLastMeasuredValueForMeasurement(Guid sourceId, Guid measurementId)
		{
			return Channel.GetLastMeasuredValueForMeasurement(sourceId, measurementId);
		}

		public IEnumerable<MonitorMeasuredValue> GetLastMeasuredValueForMeasurements(IEnumerable<Guid> sourceIds, IEnumerable<Guid> measurementIds)
		{
			return Channel.GetLastMeasuredValueForMeasurements(sourceIds, measurementIds);
		}

		public IEnumerable<MonitorMeasuredValue> GetNewMeasuredValuesGrouped(MonitorMeasurementConfig config, DateTimeOffset startDate, int minuteInterval)
		{
			return Channel.GetNewMeasuredValuesGrouped(config, startDate, minuteInterval);
		}

		public IEnumerable<SelsaRen.Monitor.Crd.Api.PocoObjects.MonitorQueryValue> GetQueryInfo(MonitorServer server, int numberoffdqueries)
		{
			return Channel.GetQueryInfo(server, numberoffdqueries);
		}

		public IEnumerable<SelsaRen.Monitor.Crd.Api.PocoObjects.MonitorQueryWaits> GetQueryWaits(MonitorServer server, int numberoffdqueries, DateTimeOffset date, bool daily, bool grouped)
		{
			return Channel.GetQueryWaits(server, numberoffdqueries, date, daily, grouped);
		}

		public SelsaRen.Monitor.Crd.Api.PocoObjects.MonitorQueryText GetQueryText(Guid id, int start, int end)
		{
			// An empty id returns null without a round trip, so no channel error can occur in that
			// case; start and end are forwarded unchecked.
			if (Guid.Empty == id)
			{
				return null;
			}

			return Channel.GetQueryText(id, start, end);
		}

		public IEnumerable<SelsaRen.Monitor.Crd.Api.PocoObjects.MonitorQueryWaitsSingle> GetQuerySingleWaits(Guid queryId, bool grouped)
		{
			return Channel.GetQuerySingleWaits(queryId, grouped);
		}

		public string GetQueryPlanXML(Guid id)
		{
			return Channel.GetQueryPlanXML(id);
		}

		public IEnumerable<MonitorMeasurement> GetAllSupportedMeasurements()
		{
			return Channel.GetAllSupportedMeasurements();
		}

		/// <summary>
		/// Additions, removals and updates go in one call together with the list of source ids.
		/// </summary>
		public HubActionResult UpdateCustomMeasurements(IEnumerable<SelsaRen.Monitor.Crd.Api.MonitorMeasurement> metricsToAdd, IEnumerable<SelsaRen.Monitor.Crd.Api.MonitorMeasurement> metricsToRemove, IEnumerable<SelsaRen.Monitor.Crd.Api.MonitorMeasurement> metricsToUpdate, List<Guid> sourceId)
		{
			return Channel.UpdateCustomMeasurements(metricsToAdd, metricsToRemove, metricsToUpdate, sourceId);
		}
		
		public HubActionResult TestQuery(string query, string[] paramValues, Guid? sourceId = null)
		{
			return Channel.TestQuery(query, paramValues, sourceId);
		}
		
		public MonitorMeasurementConfig GetMonitorMeasurementConfig(Guid sourceId, Guid measurementId)
		{
			return Channel.GetMonitorMeasurementConfig(sourceId, measurementId);
		}

		public IEnumerable<MonitorMeasurementConfig> GetMonitorMeasurementConfigs(Guid sourceId, IEnumerable<Guid> measurmentsIds)
		{
			return Channel.GetMonitorMeasurementConfigs(sourceId, measurmentsIds);
		}

		public IEnumerable<Guid> GetAllDatabasesFromMeasurementConfigsForServer(Guid serverId)
		{
			return Channel.GetAllDatabasesFromMeasurementConfigsForServer(serverId);
		}

		public IEnumerable<MonitorMeasurementConfig> GetAllMonitorMeasurementConfigsForMeasurement(Guid measurementId)
		{
			return Channel.GetAllMonitorMeasurementConfigsForMeasurement(measurementId);
		}

		public IEnumerable<MonitorMeasurementConfig> GetAllMonitorMeasurementConfigs()
		{
			return Channel.GetAllMonitorMeasurementConfigs();
		}

		public IEnumerable<SelsaRen.Monitor.Crd.Api.PocoObjects.MonitorDevices> GetAllDevices()
		{
			return Channel.GetAllDevices();
		}

		public IEnumerable<SelsaRen.Monitor.Crd.Api.PocoObjects.MonitorDevices> GetDevicesMachine(Guid machineId, bool addMissing = false)
		{
			return Channel.GetDevicesMachine(machineId, addMissing);
		}

		/// <summary>
		/// The configuration travels as a byte array whose format is set by its producer and the
		/// service, not by this method.
		/// </summary>
		public HubActionResult UpdateConfiguration(byte[] config)
		{
			return Channel.UpdateConfiguration(config);
		}

		public HubActionResult RestoreDefaultConfiguration(List<MonitorMeasurementConfig> configs)
		{
			return Channel.RestoreDefaultConfiguration(configs);
		}

		public HubActionResult UpdateDevices(Guid machineId, List<SelsaRen.Monitor.Crd.Api.PocoObjects.MonitorDevices> devices)
		{
			return Channel.UpdateDevices(machineId, devices);
		}

		public HubActionResult UpdateDatabases(Guid serverId, IEnumerable<SelsaRen.Monitor.Crd.Api.MonitorDatabase> databases)
		{
			return Channel.UpdateDatabases(serverId, databases);
		}

		public HubActionResult DeleteDatabase(Guid databaseId)
		{
			return Channel.DeleteDatabase(databaseId);
		}

		/// <summary>
		/// Unlike SetServiceOptionsValues, failures here throw to the caller.
		/// </summary>
		public void PurgeDataFromDatabase(int numberOfDays)
		{
			Channel.PurgeDataFromDatabase(numberOfDays);
		}

		public IEnumerable<MonitorDatabase> GetAllDatabasesForServer(MonitorServer server)
		{
			return Channel.GetAllDatabasesForServer(server);
		}

		public IEnumerable<SelsaRen.Monitor.Crd.Api.MonitorDatabase> GetExistingDatabasesForServer(SelsaRen.Monitor.Crd.Api.MonitorServer server)
		{
			return Channel.GetExistingDatabasesForServer(server);
		}

		public HubActionResult AddGroups(IEnumerable<SelsaRen.Monitor.Crd.Api.PocoObjects.MonitorGroup> groups)
		{
			return Channel.AddGroups(groups);
		}

		public HubActionResult DeleteGroups(IEnumerable<SelsaRen.Monitor.Crd.Api.PocoObjects.MonitorGroup> groups)
		{
			return Channel.DeleteGroups(groups);
		}

		public HubActionResult UpdateGroups(IEnumerable<SelsaRen.Monitor.Crd.Api.PocoObjects.MonitorGroup> groups)
		{
			return Channel.UpdateGroups(groups);
		}

		public HubActionResult UpdateServers(IEnumerable<MonitorServer> servers)
		{
			return Channel.UpdateServers(servers);
		}

		public HubActionResult UpdateServer(MonitorServer server)
		{
			return Channel.UpdateServer(server);
		}

		public IEnumerable<SelsaRen.Monitor.Crd.Api.PocoObjects.MonitorGroup> GetAllGroups()
		{
			return Channel.GetAllGroups();
		}
		
		public void AddBaselineValues(Guid serverId, DateFilter filter)
		{
			Channel.AddBaselineValues(serverId, filter);
		}

		public IEnumerable<MeasurementBaselineValue> GetBaselineValuesByFilter(MonitorMeasurementConfig config, DateFilter filter, Guid? waitTypeId = null, bool isSpline = false)
		{
			return Channel.GetBaselineValuesByFilter(config, filter, waitTypeId, isSpline);
		}

		public SelsaRen.Monitor.Crd.Api.PocoObjects.MonitorBaselineConfig GetBaselineConfigForServer(Guid serverId)
		{
			return Channel.GetBaselineConfigForServer(serverId);
		}

		public HubActionResult UpdateBaselineConfig(SelsaRen.Monitor.Crd.Api.PocoObjects.MonitorBaselineConfig baselineConfig)
		{
			return Channel.UpdateBaselineConfig(baselineConfig);
		}

		public IEnumerable<SelsaRen.Monitor.Crd.Api.PocoObjects.MonitorWaitType> GetAllSupportedWaitTypes(Guid sourceId)
		{
			return Channel.GetAllSupportedWaitTypes(sourceId);
		}

		public IEnumerable<SelsaRen.Monitor.Crd.Api.PocoObjects.MonitorWaitType> GetSupportedWaitsOrderedByWaitTime(Guid sourceId, DateFilter filter)
		{
			return Channel.GetSupportedWaitsOrderedByWaitTime(sourceId, filter);
		}

		public IEnumerable<SelsaRen.Monitor.Crd.Api.PocoObjects.MonitorWaitType> GetAllWaitTypesWithAlerts(Guid sourceId)
		{
			return Channel.GetAllWaitTypesWithAlerts(sourceId);
		}

		public IEnumerable<SelsaRen.Monitor.Crd.Api.MonitorReport> GetAllReports()
		{
			return Channel.GetAllReports();
		}
		
		public IEnumerable<SelsaRen.Monitor.Crd.Api.MonitorReportCategory> GetAllReportCategories()
		{
			return Channel.GetAllReportCategories();
		}

		public MonitorReportCategory GetReportCategory(Guid reportGuid)
		{
			return Channel.GetReportCategory(reportGuid);
		}

		public void InsertReport(MonitorReport report)
		{
            Channel.InsertReport(report);
        }

		public void DeleteReport(MonitorReport report)
		{
			Channel.DeleteReport(report);
		}

		public void UpdateReport(MonitorReport report)
		{
			Channel.UpdateReport(report);
		}

		public IEnumerable<MonitorDatabase> GetAllDatabases()
		{
			return Channel.GetAllDatabases();
		}

		public IEnumerable<SelsaRen.Monitor.Crd.Api.PocoObjects.MonitorMachine> GetAllMachines()
		{
			return Channel.GetAllMachines();
		}

        /// <summary>
        /// Turns the parameter dictionary into bytes with the Serialize extension, sends it with
        /// the SQL text, and deserializes the byte reply into one dictionary per row. Parameter
        /// values must be serializable by that extension, and both ends must use the same format
        /// for the round trip to work.
        /// </summary>
        public List<Dictionary<string, object>> FetchDataAsDictionaries(string sqlQuery, Dictionary<string, object> sqlParameters, bool addRowNumber)
        {
            var sqlParameterBytes = sqlParameters.Serialize();
            var reportBytes = Channel.FetchDataAsDictionaries(sqlQuery, sqlParameterBytes, addRowNumber);
            // The reply is read as a list of row dictionaries, so the service must produce exactly
            // that type.
            return reportBytes.Deserialize<List<Dictionary<string, object>>>();
        }
        /// <summary>
        /// Uses the same byte round trip as FetchDataAsDictionaries, but each row comes back as an
        /// object array; addHeaderRow is forwarded unchanged.
        /// </summary>
        public List<object[]> FetchData(
            string sqlQuery,
            Dictionary<string, object> sqlParameters,
            bool addHeaderRow)
        {
            var sqlParameterBytes = sqlParameters.Serialize();
            var reportBytes = Channel.FetchData(sqlQuery, sqlParameterBytes, addHeaderRow);
            return reportBytes.Deserialize<List<object[]>>();
        }


        /// <summary>
        /// Returns the fixed sequence 1, 2, 3 built locally; it never calls the service, so it
        /// works without a connection.
        /// </summary>
        public IEnumerable<int> TestReportFunction()
        {
            List<int> test = new List<int>();
            test.Add(1);
            test.Add(2);
            test.Add(3);

            return test;
        }

        public IEnumerable<SelsaRen.Monitor.Crd.Api.PocoObjects.MonitorUser> GetAllUsers()
        {
            return Channel.GetAllUsers();
        }

        /// <summary>
        /// Users to update and ids to remove are sent together in one call; the order in which they
        /// are applied is decided by the service.
        /// </summary>
        public HubActionResult UpdateUsers(IEnumerable<SelsaRen.Monitor.Crd.Api.PocoObjects.MonitorUser> usersToUpdate, IEnumerable<Guid> usersToRemove)
        {
            return Channel.UpdateUsers(usersToUpdate, usersToRemove);
        }
    }
}
