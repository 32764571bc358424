// Plain stand-in for the monitoring service (a server that polls SQL Servers, not rebuilt here):
// the WCF IService over the in-memory store. It reaches no SQL Server; operations that would need
// one answer from what the poller would have collected (in the store), with empty results, or with
// a result saying that none is reachable.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.ServiceModel;
using SelsaRen.Activation;
using SelsaRen.Common.Logging;
using SelsaRen.Monitor.Communication;
using SelsaRen.Monitor.Crd.Api;
using SelsaRen.Monitor.Crd.Api.PocoObjects;
using SelsaRen.Monitor.Shared;
using SelsaRen.Monitor.Shared.Classes;
using SelsaRen.Monitor.Shared.DotNet;
using SelsaRen.Monitor.Shared.Scheduler;

namespace SelsaRen.Monitor.ServiceStandIn
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, MaxItemsInObjectGraph = int.MaxValue)]
    public class MonitorService : IService
    {
        private const string NoSqlServer = "No SQL Server is reachable from the service stand-in.";

        private readonly MonitorStore m_store;
        private readonly ConcurrentDictionary<string, IClientCallback> m_subscribers = new ConcurrentDictionary<string, IClientCallback>();

        public MonitorService(MonitorStore store)
        {
            m_store = store;
            // Every change of the store is pushed to the subscribed clients, packed as
            // ClientCommunication unpacks it.
            m_store.ServerChanged += (s, e) => NotifyClientServerChanged(e.Item, (int)e.Action);
            m_store.GroupsChanged += (s, e) => NotifyClientGroupChanged(e.Item, (int)e.Action);
            m_store.AlertsAdded += (s, e) => Notify(c => c.NewAlerts(e.Value.SerializeCompress()));
            m_store.MeasuredValuesAdded += (s, e) => Notify(c => c.NewMeasuredValues(e.Value.SerializeCompress()));
            m_store.EmailProfilesChanged += (s, e) => NotifyClientsEmailProfileChanged();
            m_store.ActionProfilesChanged += (s, e) => NotifyClientsActionProfileChanged();
            m_store.MaintenancePeriodsUpdated += (s, e) => NotifyClientsAboutUpdatedMaintenancePeriods();
            m_store.DevicesUpdated += (s, e) => NotifyClientsAboutUpdatedDevices(e.Value);
        }

        public event EventHandler<EventArgs<string>> ClientSubscribed;

        public event EventHandler<EventArgs<string>> ClientUnscribed;

        #region Subscriptions
        public void SubscribeOnServer(string id)
        {
            m_subscribers[id] = OperationContext.Current.GetCallbackChannel<IClientCallback>();
            var handler = ClientSubscribed;
            if (handler != null)
                handler(this, new EventArgs<string>(id));
        }

        public void UnscribeOnServer(string id)
        {
            IClientCallback callback;
            if (m_subscribers.TryRemove(id, out callback))
            {
                var handler = ClientUnscribed;
                if (handler != null)
                    handler(this, new EventArgs<string>(id));
            }
        }

        /// <summary>
        /// Sends to every subscribed client; a client whose channel is gone or throws is dropped.
        /// </summary>
        private void Notify(Action<IClientCallback> send)
        {
            foreach (var subscriber in m_subscribers.ToArray())
            {
                try
                {
                    var channel = subscriber.Value as ICommunicationObject;
                    if (channel != null && channel.State != CommunicationState.Opened)
                        throw new CommunicationObjectAbortedException("The client's channel is " + channel.State + ".");
                    send(subscriber.Value);
                }
                catch (Exception e)
                {
                    Logger.Info("Client {0} dropped: {1}", subscriber.Key, e.Message);
                    UnscribeOnServer(subscriber.Key);
                }
            }
        }

        public void NotifyClientsAboutStoppingService()
        {
            Notify(c => c.NotifyClientsAboutStoppingService());
        }

        public void NotifyClientsAboutStartingService()
        {
            Notify(c => c.NotifyClientsAboutStartingService());
        }

        /// <summary>
        /// A poller's new values are stored, which pushes them to the WCF and SignalR clients.
        /// </summary>
        public void NotifyClientNewMeasuredValues(byte[] data)
        {
            m_store.AddMeasuredValues(data.DeserializeCompress<List<MonitorMeasuredValue>>());
        }

        /// <summary>
        /// A poller's new alerts are stored, which pushes them to the WCF and SignalR clients.
        /// </summary>
        public void NotifyClientNewAlerts(byte[] data)
        {
            m_store.AddAlerts(data.DeserializeCompress<List<MonitorAlert>>());
        }

        public void NotifyClientServerChanged(MonitorServer server, int change)
        {
            var data = Tuple.Create(server, change).SerializeCompress();
            Notify(c => c.ServerChanged(data));
        }

        public void NotifyClientGroupChanged(IEnumerable<MonitorGroup> groups, int change)
        {
            var data = Tuple.Create(groups, change).SerializeCompress();
            Notify(c => c.GroupChanged(data));
        }

        public void NotifyClientsAboutUpdatedMaintenancePeriods()
        {
            Notify(c => c.UpdatedMaintenancePeriods());
        }

        public void NotifyClientsEmailProfileChanged()
        {
            Notify(c => c.EmailProfileChanged());
        }

        public void NotifyClientsActionProfileChanged()
        {
            Notify(c => c.ActionProfileChanged());
        }

        public void NotifyClientsAboutUpdatedDevices(MonitorServer server)
        {
            Notify(c => c.UpdatedDevices(server));
        }
        #endregion

        #region Service
        public HubActionResult PingService()
        {
            return MonitorStore.Success();
        }

        /// <summary>
        /// Zips this program's log file (and its rolled-over predecessor).
        /// </summary>
        public byte[] GetServerLogFiles()
        {
            string folder = string.IsNullOrEmpty(Logger.LogFolder) ? Directory.GetCurrentDirectory() : Logger.LogFolder;
            string path = Path.Combine(folder, Logger.LogFileName);
            using (var output = new MemoryStream())
            {
                using (var zip = new ZipArchive(output, ZipArchiveMode.Create, true))
                {
                    foreach (var file in new[] { path + ".1", path }.Where(File.Exists))
                    {
                        using (var source = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        using (var target = zip.CreateEntry(Path.GetFileName(file)).Open())
                            source.CopyTo(target);
                    }
                }
                return output.ToArray();
            }
        }

        public ServiceOptions GetServiceOptions()
        {
            return m_store.GetServiceOptions();
        }

        /// <summary>
        /// The purge settings are the console's own; the stand-in keeps none.
        /// </summary>
        public void SetServiceOptionsValues(int amountOfDays, DateTime dateOfLastPurging)
        {
        }

        public void PurgeDataFromDatabase(int numberOfDays)
        {
            m_store.Purge(numberOfDays);
        }

        /// <summary>
        /// Activation data is handed to the licence stand-in, which refuses it; nothing is written.
        /// </summary>
        public HubActionResult WriteActivationInformation(string activationData)
        {
            var manager = new ActivationManager();
            manager.Refresh();
            return manager.IsRunnable ? MonitorStore.Success() : MonitorStore.Failure("The licence was not accepted.");
        }

        public ActivationInfo GetActivationInfo()
        {
            return new ActivationInfo();
        }

        public string GetServerOSVersion()
        {
            return Environment.OSVersion.ToString();
        }

        public string GeServiceHostName()
        {
            return Environment.MachineName;
        }

        public string[] GetLocalSQLServers()
        {
            return new string[0];
        }
        #endregion

        #region Servers, groups, databases, machines
        public HubActionResult AddServer(MonitorServer server, bool addAllApplicableMeasurements)
        {
            return m_store.AddServer(server, addAllApplicableMeasurements);
        }

        public void DeleteServer(Guid serverId)
        {
            m_store.DeleteServer(serverId);
        }

        public HubActionResult ModifyServer(MonitorServer server)
        {
            return m_store.ModifyServer(server);
        }

        public HubActionResult UpdateServer(MonitorServer server)
        {
            return m_store.ModifyServer(server);
        }

        public HubActionResult UpdateServers(IEnumerable<MonitorServer> servers)
        {
            foreach (var server in servers ?? Enumerable.Empty<MonitorServer>())
            {
                var result = m_store.ModifyServer(server);
                if (result.ResultCode != HubActionResultCode.Success)
                    return result;
            }
            return MonitorStore.Success();
        }

        public IEnumerable<MonitorServer> GetAllServers()
        {
            return m_store.GetServers();
        }

        public IEnumerable<MonitorSourceDesc> GetAllObjects()
        {
            return m_store.GetAllObjects();
        }

        /// <summary>
        /// The server's detail of the measurement as the poller collected it, else the last stored
        /// value of the measurement on the server; null when there is neither.
        /// </summary>
        public string GetServerDetails(MonitorServer server, Guid measurementId)
        {
            Dictionary<Guid, string> details;
            string detail;
            if (m_store.Collected.ServerDetails.TryGetValue(server.Id, out details) && details.TryGetValue(measurementId, out detail))
                return detail;
            var value = GetLastMeasuredValueForMeasurement(server.Id, measurementId);
            return value != null && value.Value.HasValue ? value.Value.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) : null;
        }

        public bool IsServerMaintenancePeriodActive(Guid serverId)
        {
            return m_store.IsMaintenancePeriodActive(serverId, DateTimeOffset.Now);
        }

        public IEnumerable<MonitorClusterView> GetClusterInfo(Guid clusterId)
        {
            return new List<MonitorClusterView>();
        }

        public HubActionResult AddGroups(IEnumerable<MonitorGroup> groups)
        {
            return m_store.AddGroups(groups);
        }

        public HubActionResult DeleteGroups(IEnumerable<MonitorGroup> groups)
        {
            return m_store.DeleteGroups(groups);
        }

        public HubActionResult UpdateGroups(IEnumerable<MonitorGroup> groups)
        {
            return m_store.UpdateGroups(groups);
        }

        public IEnumerable<MonitorGroup> GetAllGroups()
        {
            return m_store.GetGroups();
        }

        public HubActionResult UpdateDatabases(Guid serverId, IEnumerable<MonitorDatabase> databases)
        {
            return m_store.UpdateDatabases(serverId, databases);
        }

        public HubActionResult DeleteDatabase(Guid databaseId)
        {
            return m_store.DeleteDatabase(databaseId);
        }

        public IEnumerable<MonitorDatabase> GetAllDatabasesForServer(MonitorServer server)
        {
            return m_store.GetDatabases(server.Id);
        }

        /// <summary>
        /// Without the SQL Server to ask, the databases known for it are those stored.
        /// </summary>
        public IEnumerable<MonitorDatabase> GetExistingDatabasesForServer(MonitorServer server)
        {
            return m_store.GetDatabases(server.Id);
        }

        public IEnumerable<MonitorDatabase> GetAllDatabases()
        {
            return m_store.GetDatabases();
        }

        public IEnumerable<MonitorMachine> GetAllMachines()
        {
            return m_store.GetMachines();
        }
        #endregion

        #region Alerts
        public IEnumerable<MonitorAlertView> GetAllAlerts()
        {
            return m_store.GetAlertViews();
        }

        public IEnumerable<MonitorAlertView> GetAllServerAlerts(MonitorServer server)
        {
            return m_store.GetAlertViews((v, s) => v.ServerId == server.Id);
        }

        public IEnumerable<MonitorAlertView> GetAllGroupAlerts(MonitorGroup group)
        {
            return m_store.GetAlertViews((v, s) => s != null && s.GroupId == group.Id);
        }

        public IEnumerable<MonitorAlert> GetAllUncheckedAlerts()
        {
            return m_store.GetUncheckedAlerts();
        }

        public bool DeleteSelectedAlerts(List<MonitorAlertView> alerts)
        {
            return m_store.RemoveAlerts(alerts, true);
        }

        public bool ResolveSelectedAlerts(List<MonitorAlertView> alerts)
        {
            return m_store.RemoveAlerts(alerts, false);
        }
        #endregion

        #region Email and action profiles
        public IEnumerable<MonitorSmtpSettings> GetAllSmtpSettings()
        {
            return m_store.GetSmtpSettings();
        }

        public HubActionResult TestSmtpSettings(MonitorSmtpSettings smtpSettings, string toAddress, string ccAddress)
        {
            return MonitorStore.Failure("The service stand-in sends no mail.");
        }

        public HubActionResult UpdateEmailProfilesAndSmtpSettings(IEnumerable<MonitorEmailProfile> updatedEmailProfiles, IEnumerable<Guid> removedEmailProfiles, IEnumerable<MonitorSmtpSettings> updatedSmtpSettings, IEnumerable<Guid> removedSmtpSettings)
        {
            return m_store.UpdateEmailProfilesAndSmtpSettings(updatedEmailProfiles, removedEmailProfiles, updatedSmtpSettings, removedSmtpSettings);
        }

        public IEnumerable<MonitorEmailProfile> GetAllEmailProfiles()
        {
            return m_store.GetEmailProfiles();
        }

        public IEnumerable<MonitorAlertAction> GetAllAlertActions()
        {
            return m_store.GetAlertActions();
        }

        public IEnumerable<MonitorAlertAction> GetAllAlertActionsForProfile(Guid profileId)
        {
            return m_store.GetAlertActions(profileId);
        }

        public HubActionResult TestAlertAction(MonitorAlertAction alertAction, string[] paramValues, Guid? sourceId = null)
        {
            return MonitorStore.Failure(NoSqlServer);
        }

        public IEnumerable<MonitorAlertActionProfile> GetAllActionProfiles()
        {
            return m_store.GetActionProfiles();
        }

        public HubActionResult UpdateActionProfilesAndAlertActions(IEnumerable<MonitorAlertActionProfile> actionProfiles, IEnumerable<Guid> removedActionProfiles, IEnumerable<MonitorAlertAction> alertActions, IEnumerable<Guid> removedAlertActions)
        {
            return m_store.UpdateActionProfilesAndAlertActions(actionProfiles, removedActionProfiles, alertActions, removedAlertActions);
        }
        #endregion

        #region Maintenance periods
        public HubActionResult AddMaintenancePeriod(MonitorMaintenancePeriod maintenancePeriod)
        {
            return m_store.SaveMaintenancePeriod(maintenancePeriod, false);
        }

        public HubActionResult DeleteMaintenancePeriod(Guid maintenancePeriodId)
        {
            return m_store.DeleteMaintenancePeriod(maintenancePeriodId);
        }

        public HubActionResult UpdateMaintenancePeriod(MonitorMaintenancePeriod maintenancePeriod)
        {
            return m_store.SaveMaintenancePeriod(maintenancePeriod, true);
        }

        public IEnumerable<MonitorMaintenancePeriod> GetAllMaintenancePeriods()
        {
            return m_store.GetMaintenancePeriods();
        }

        public IEnumerable<MonitorMaintenancePeriod> GetAllMaintenancePeriodsForServer(Guid serverId)
        {
            return m_store.GetMaintenancePeriods(serverId);
        }
        #endregion

        #region Measurements, configs, devices
        public MonitorMeasurementConfig GetMonitorMeasurementConfig(Guid sourceId, Guid measurementId)
        {
            return m_store.GetConfigs(c => c.SourceId == sourceId && c.MeasurementId == measurementId).FirstOrDefault();
        }

        public IEnumerable<MonitorMeasurementConfig> GetMonitorMeasurementConfigs(Guid sourceId, IEnumerable<Guid> measurmentsIds)
        {
            var ids = new HashSet<Guid>(measurmentsIds ?? Enumerable.Empty<Guid>());
            return m_store.GetConfigs(c => c.SourceId == sourceId && ids.Contains(c.MeasurementId));
        }

        public IEnumerable<Guid> GetAllDatabasesFromMeasurementConfigsForServer(Guid serverId)
        {
            return m_store.GetConfigs(c => c.ServerId == serverId && c.DatabaseId.HasValue).Select(c => c.DatabaseId.Value).Distinct().ToList();
        }

        public IEnumerable<MonitorMeasurementConfig> GetAllMonitorMeasurementConfigsForMeasurement(Guid measurementId)
        {
            return m_store.GetConfigs(c => c.MeasurementId == measurementId);
        }

        public IEnumerable<MonitorMeasurementConfig> GetAllMonitorMeasurementConfigs()
        {
            return m_store.GetConfigs();
        }

        /// <summary>
        /// The configs arrive packed like the library's other byte payloads (SerializeCompress).
        /// </summary>
        public HubActionResult UpdateConfiguration(byte[] config)
        {
            return m_store.UpdateConfigs(config.DeserializeCompress<List<MonitorMeasurementConfig>>());
        }

        public HubActionResult RestoreDefaultConfiguration(List<MonitorMeasurementConfig> configs)
        {
            return m_store.RestoreDefaultConfigs(configs);
        }

        public IEnumerable<MonitorDevices> GetAllDevices()
        {
            return m_store.GetDevices();
        }

        /// <summary>
        /// The stored devices of the machine; new ones cannot be discovered without reaching it.
        /// </summary>
        public IEnumerable<MonitorDevices> GetDevicesMachine(Guid machineId, bool addMissing)
        {
            return m_store.GetDevices(machineId);
        }

        public HubActionResult UpdateDevices(Guid machineId, List<MonitorDevices> devices)
        {
            return m_store.UpdateDevices(machineId, devices);
        }

        public IEnumerable<MonitorMeasurement> GetAllSupportedMeasurements()
        {
            return m_store.GetMeasurements();
        }

        public HubActionResult UpdateCustomMeasurements(IEnumerable<MonitorMeasurement> metricsToAdd, IEnumerable<MonitorMeasurement> metricsToRemove, IEnumerable<MonitorMeasurement> metricsToUpdate, List<Guid> sourceId)
        {
            return m_store.UpdateCustomMeasurements(metricsToAdd, metricsToRemove, metricsToUpdate, sourceId);
        }

        public HubActionResult TestQuery(string query, string[] paramValues, Guid? sourceId = null)
        {
            return MonitorStore.Failure(NoSqlServer);
        }
        #endregion

        #region Measured values
        public IEnumerable<MonitorMeasuredValue> GetMeasuredValuesByFilter(MonitorMeasurementConfig mmc, DateFilter filter)
        {
            return m_store.GetMeasuredValues(new[] { mmc.SourceId }, new[] { mmc.MeasurementId }, filter);
        }

        public byte[] GetMultipleMeasuredValuesByFilterCompressed(IEnumerable<MonitorMeasurementConfig> mmc, DateFilter filter)
        {
            return GetMultipleMeasuredValuesByFilter(mmc, filter).SerializeCompress();
        }

        public IEnumerable<MonitorMeasuredValue> GetMultipleMeasuredValuesByFilter(IEnumerable<MonitorMeasurementConfig> mmc, DateFilter filter)
        {
            return (mmc ?? Enumerable.Empty<MonitorMeasurementConfig>()).SelectMany(c => GetMeasuredValuesByFilter(c, filter)).ToList();
        }

        public byte[] GetWaitStatsMeasuredValuesByFilterCompressed(Guid sourceId, List<Guid> waitTypeIds, DateFilter filter)
        {
            return GetWaitStatsMeasuredValuesByFilter(sourceId, waitTypeIds, filter).SerializeCompress();
        }

        /// <summary>
        /// The stored wait statistics of the source (wait types are not told apart in the store).
        /// </summary>
        public IEnumerable<MonitorMeasuredValue> GetWaitStatsMeasuredValuesByFilter(Guid sourceId, List<Guid> waitTypeIds, DateFilter filter)
        {
            return m_store.GetMeasuredValues(new[] { sourceId }, new[] { MeasurementGuid.SqlWaitStats }, filter);
        }

        public DateTimeOffset? GetFirstAvailableDate(DateTimeOffset endDate, bool isBack)
        {
            return m_store.GetFirstAvailableDate(endDate, isBack);
        }

        /// <summary>
        /// The date of the first stored value (of any measurement when measurementId is empty);
        /// now when nothing is stored.
        /// </summary>
        public DateTimeOffset GetFirstMeasuredDateForServer(Guid sourceId, Guid measurementId)
        {
            var first = m_store.GetMeasuredValues(new[] { sourceId }, measurementId == Guid.Empty ? null : new[] { measurementId }, null).FirstOrDefault();
            return first != null ? first.MeasuredAt : DateTimeOffset.Now;
        }

        /// <summary>
        /// The date of the server's first measured query wait; now when there is none.
        /// </summary>
        public DateTimeOffset GetFirstMeasuredQueryDateForServer(Guid serverId)
        {
            var first = Find(m_store.Collected.QueryWaits, serverId).OrderBy(w => w.MeasuredAt).FirstOrDefault();
            return first != null ? first.MeasuredAt : DateTimeOffset.Now;
        }

        public MonitorMeasuredValue GetLastMeasuredValueForMeasurement(Guid sourceId, Guid measurementId)
        {
            return m_store.GetLastMeasuredValues(new[] { sourceId }, new[] { measurementId }).FirstOrDefault();
        }

        public IEnumerable<MonitorMeasuredValue> GetLastMeasuredValueForMeasurements(IEnumerable<Guid> sourceIds, IEnumerable<Guid> measurementIds)
        {
            return m_store.GetLastMeasuredValues(sourceIds, measurementIds);
        }

        public IEnumerable<MonitorMeasuredValue> GetNewMeasuredValuesGrouped(MonitorMeasurementConfig config, DateTimeOffset startDate, int minuteInterval)
        {
            return m_store.GetMeasuredValuesGrouped(config, startDate, minuteInterval);
        }
        #endregion

        #region Queries, baselines, wait types (read from the monitored SQL Servers)
        private static List<T> Find<T>(Dictionary<Guid, List<T>> items, Guid id)
        {
            List<T> found;
            return items.TryGetValue(id, out found) ? found : new List<T>();
        }

        /// <summary>
        /// The server's queries with the highest average CPU time, at most numberoffdqueries.
        /// </summary>
        public IEnumerable<MonitorQueryValue> GetQueryInfo(MonitorServer server, int numberoffdqueries)
        {
            return Find(m_store.Collected.QueryValues, server.Id).OrderByDescending(q => q.AvgCPUTime).Take(numberoffdqueries).ToList();
        }

        /// <summary>
        /// The server's query waits measured in the day (daily) or the hour from date, one per query
        /// text when grouped: at most numberoffdqueries, those of the longest wait first, each with its
        /// wait time, the sum of its single waits.
        /// </summary>
        public IEnumerable<MonitorQueryWaits> GetQueryWaits(MonitorServer server, int numberoffdqueries, DateTimeOffset date, bool daily, bool grouped)
        {
            var end = daily ? date.AddDays(1) : date.AddHours(1);
            var waits = Find(m_store.Collected.QueryWaits, server.Id).Where(w => w.MeasuredAt >= date && w.MeasuredAt < end);
            if (grouped)
                waits = waits.GroupBy(w => w.QueryTextId).Select(g => g.First());
            return waits.Select(w => new MonitorQueryWaits
                {
                    Id = w.Id, LocalId = w.LocalId, QueryTextId = w.QueryTextId, StmOffsetStart = w.StmOffsetStart,
                    StmOffsetEnd = w.StmOffsetEnd, MeasuredAt = w.MeasuredAt, NormalizedTime = w.NormalizedTime,
                    WaitTime = GetQuerySingleWaits(grouped ? w.QueryTextId : w.Id, grouped).Sum(s => s.WaitTime)
                })
                .OrderByDescending(w => w.WaitTime).Take(numberoffdqueries).ToList();
        }

        /// <summary>
        /// The statement of the query text between the offsets, in bytes of its two-byte characters
        /// as SQL Server counts them (end -1: to the end of the text); null for an unknown text.
        /// </summary>
        public MonitorQueryText GetQueryText(Guid id, int start, int end)
        {
            MonitorQueryText text;
            if (!m_store.Collected.QueryTexts.TryGetValue(id, out text))
                return null;
            int from = Math.Min(start / 2, text.SqlText.Length);
            int length = end < 0 ? text.SqlText.Length : (end - start) / 2 + 1;
            return new MonitorQueryText { SqlText = text.SqlText.Substring(from, Math.Min(length, text.SqlText.Length - from)) };
        }

        /// <summary>
        /// The single waits of the query wait, or (grouped) of every wait of the query text.
        /// </summary>
        public IEnumerable<MonitorQueryWaitsSingle> GetQuerySingleWaits(Guid queryId, bool grouped)
        {
            if (!grouped)
                return Find(m_store.Collected.QuerySingleWaits, queryId);
            return m_store.Collected.QueryWaits.Values.SelectMany(w => w).Where(w => w.QueryTextId == queryId)
                .SelectMany(w => Find(m_store.Collected.QuerySingleWaits, w.Id)).ToList();
        }

        /// <summary>
        /// The plan of the query wait's text; null when there is none.
        /// </summary>
        public string GetQueryPlanXML(Guid id)
        {
            var wait = m_store.Collected.QueryWaits.Values.SelectMany(w => w).FirstOrDefault(w => w.Id == id);
            string plan;
            return wait != null && m_store.Collected.QueryPlans.TryGetValue(wait.QueryTextId, out plan) ? plan : null;
        }

        /// <summary>
        /// Notes the range as the server's baseline period; no values are computed here.
        /// </summary>
        public void AddBaselineValues(Guid serverId, DateFilter filter)
        {
            var config = m_store.GetBaselineConfig(serverId) ?? new MonitorBaselineConfig { Id = serverId };
            config.FromDate = filter != null ? filter.StartDate : null;
            config.ToDate = filter != null ? filter.EndDate : null;
            m_store.UpdateBaselineConfig(config);
        }

        /// <summary>
        /// The baseline at the times of the config's values in the range: the mean of its values in
        /// the server's baseline period (all its values when none is set), for a spline the mean of
        /// those of the same hour of day. Wait types are not told apart in the store.
        /// </summary>
        public IEnumerable<MeasurementBaselineValue> GetBaselineValuesByFilter(MonitorMeasurementConfig config, DateFilter filter, Guid? waitTypeId = null, bool isSpline = false)
        {
            var period = m_store.GetBaselineConfig(config.ServerId ?? config.SourceId);
            var baseline = GetMeasuredValuesByFilter(config, period != null ? new DateFilter { StartDate = period.FromDate, EndDate = period.ToDate } : null).ToList();
            return GetMeasuredValuesByFilter(config, filter).Select(v => new MeasurementBaselineValue
            {
                MeasuredAt = v.MeasuredAt,
                Value = baseline.Where(b => !isSpline || b.MeasuredAt.Hour == v.MeasuredAt.Hour).Average(b => b.Value)
            }).ToList();
        }

        public MonitorBaselineConfig GetBaselineConfigForServer(Guid serverId)
        {
            return m_store.GetBaselineConfig(serverId);
        }

        public HubActionResult UpdateBaselineConfig(MonitorBaselineConfig baselineConfig)
        {
            return m_store.UpdateBaselineConfig(baselineConfig);
        }

        public IEnumerable<MonitorWaitType> GetAllSupportedWaitTypes(Guid sourceId)
        {
            return new List<MonitorWaitType>();
        }

        public IEnumerable<MonitorWaitType> GetSupportedWaitsOrderedByWaitTime(Guid sourceId, DateFilter filter)
        {
            return new List<MonitorWaitType>();
        }

        public IEnumerable<MonitorWaitType> GetAllWaitTypesWithAlerts(Guid sourceId)
        {
            return new List<MonitorWaitType>();
        }

        /// <summary>
        /// Report queries run on the service's database, which the stand-in does not have: no rows.
        /// </summary>
        public byte[] FetchDataAsDictionaries(string sqlQuery, byte[] sqlParameters, bool addRowNumber)
        {
            return new List<Dictionary<string, object>>().Serialize();
        }

        public byte[] FetchData(string sqlQuery, byte[] sqlParameters, bool addHeaderRow)
        {
            return new List<object[]>().Serialize();
        }
        #endregion

        #region Users, reports
        public IEnumerable<MonitorUser> GetAllUsers()
        {
            return m_store.GetUsers();
        }

        public HubActionResult UpdateUsers(IEnumerable<MonitorUser> usersToUpdate, IEnumerable<Guid> usersToRemove)
        {
            return m_store.UpdateUsers(usersToUpdate, usersToRemove);
        }

        public IEnumerable<MonitorReport> GetAllReports()
        {
            return m_store.GetReports();
        }

        public IEnumerable<MonitorReportCategory> GetAllReportCategories()
        {
            return m_store.GetReportCategories();
        }

        public MonitorReportCategory GetReportCategory(Guid reportGuid)
        {
            return m_store.GetReportCategory(reportGuid);
        }

        public void InsertReport(MonitorReport report)
        {
            m_store.InsertReport(report);
        }

        public void UpdateReport(MonitorReport report)
        {
            m_store.UpdateReport(report);
        }

        public void DeleteReport(MonitorReport report)
        {
            m_store.DeleteReport(report);
        }
        #endregion
    }
}
