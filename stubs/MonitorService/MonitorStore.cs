// Plain stand-in for the monitoring service (a server that polls SQL Servers, not rebuilt here):
// the in-memory store behind it. It holds what the service would keep in its database, polls
// nothing (what the poller would have collected is loaded from a data file or arrives over WCF),
// and raises an event after each change so the WCF service and the SignalR hubs can push it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SelsaRen.Monitor.Crd.Api;
using SelsaRen.Monitor.Crd.Api.PocoObjects;
using SelsaRen.Monitor.Shared;
using SelsaRen.Monitor.Shared.Classes;
using SelsaRen.Monitor.Shared.CRD.Types;
using SelsaRen.Monitor.Shared.Crd;
using SelsaRen.Monitor.Shared.DotNet;
using SelsaRen.Monitor.Shared.Scheduler;

namespace SelsaRen.Monitor.ServiceStandIn
{
    /// <summary>
    /// A change of stored items together with what was done to them.
    /// </summary>
    public class StoreChangedEventArgs<T> : EventArgs
    {
        public StoreChangedEventArgs(T item, ConfigAction action)
        {
            Item = item;
            Action = action;
        }

        public T Item { get; private set; }

        public ConfigAction Action { get; private set; }
    }

    /// <summary>
    /// Thread-safe in-memory store. Every member takes one lock; events are raised after it is
    /// released, on the thread that made the change.
    /// </summary>
    public class MonitorStore
    {
        private readonly object m_sync = new object();
        private readonly Dictionary<Guid, MonitorServer> m_servers = new Dictionary<Guid, MonitorServer>();
        private readonly Dictionary<Guid, MonitorGroup> m_groups = new Dictionary<Guid, MonitorGroup>();
        private readonly Dictionary<Guid, MonitorDatabase> m_databases = new Dictionary<Guid, MonitorDatabase>();
        private readonly Dictionary<Guid, MonitorMachine> m_machines = new Dictionary<Guid, MonitorMachine>();
        private readonly List<MonitorAlert> m_alerts = new List<MonitorAlert>();
        private readonly Dictionary<Guid, MonitorAlertView> m_alertViews = new Dictionary<Guid, MonitorAlertView>();
        private readonly Dictionary<Guid, MonitorMeasurement> m_measurements = new Dictionary<Guid, MonitorMeasurement>();
        private readonly Dictionary<Guid, MonitorMeasurementConfig> m_configs = new Dictionary<Guid, MonitorMeasurementConfig>();
        private readonly Dictionary<Guid, MonitorDevices> m_devices = new Dictionary<Guid, MonitorDevices>();
        private readonly List<MonitorMeasuredValue> m_measuredValues = new List<MonitorMeasuredValue>();
        private readonly Dictionary<Guid, MonitorSmtpSettings> m_smtpSettings = new Dictionary<Guid, MonitorSmtpSettings>();
        private readonly Dictionary<Guid, MonitorEmailProfile> m_emailProfiles = new Dictionary<Guid, MonitorEmailProfile>();
        private readonly Dictionary<Guid, MonitorAlertActionProfile> m_actionProfiles = new Dictionary<Guid, MonitorAlertActionProfile>();
        private readonly Dictionary<Guid, MonitorAlertAction> m_alertActions = new Dictionary<Guid, MonitorAlertAction>();
        private readonly Dictionary<Guid, MonitorMaintenancePeriod> m_maintenancePeriods = new Dictionary<Guid, MonitorMaintenancePeriod>();
        private readonly Dictionary<Guid, MonitorUser> m_users = new Dictionary<Guid, MonitorUser>();
        private readonly ConcurrentDictionary<Guid, MonitorReport> m_reports = new ConcurrentDictionary<Guid, MonitorReport>();
        private readonly Dictionary<Guid, MonitorReportCategory> m_reportCategories = new Dictionary<Guid, MonitorReportCategory>();
        private readonly Dictionary<Guid, MonitorBaselineConfig> m_baselineConfigs = new Dictionary<Guid, MonitorBaselineConfig>();
        private readonly ServiceOptions m_serviceOptions = new ServiceOptions();

        public MonitorStore()
        {
            // One supported measurement per MeasurementGuid constant, named after the constant. Its
            // type (what it is measured on) is read off the name: Db... on a database, Sql... and
            // AlwaysOn... on a server, the rest on the machine's operating system.
            foreach (FieldInfo field in typeof(MeasurementGuid).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (field.FieldType == typeof(Guid))
                {
                    var id = (Guid)field.GetValue(null);
                    var type = field.Name.StartsWith("Db") ? MeasurementType.Database
                        : field.Name.StartsWith("Sql") || field.Name.StartsWith("AlwaysOn") ? MeasurementType.Server : MeasurementType.OS;
                    m_measurements[id] = new MonitorMeasurement { Id = id, Name = field.Name, Type = type };
                }
            }
            // The default user (no password, no hash) the console's login takes as the administrator.
            var user = new MonitorUser { Id = Guid.NewGuid(), Username = "admin", Password = string.Empty, HashCode = string.Empty, Role = UserRole.Administrator };
            m_users[user.Id] = user;
            // The report categories the console orders its report list by.
            foreach (var name in new[] { "Summary", "Health", "Statistics" })
            {
                var category = new MonitorReportCategory { Id = Guid.NewGuid(), Name = name };
                m_reportCategories[category.Id] = category;
            }
        }

        /// <summary>Server details and query statistics as the poller collected them; read only.</summary>
        public PollerData Collected { get; private set; } = new PollerData();

        /// <summary>
        /// Adds what the poller would have collected, as a service that kept its registrations
        /// holds it: the servers with their measurements, their databases measured, the machines'
        /// devices, the measured values and the alerts; keeps the details and query statistics.
        /// Its times (measured values, query waits) are all moved by the same amount, so that the newest
        /// measured value is now, as a poller that ran up to now would have left them.
        /// </summary>
        public void Load(PollerData data)
        {
            if (data.MeasuredValues.Count > 0)
            {
                var shift = DateTimeOffset.Now - data.MeasuredValues.Max(v => v.MeasuredAt);
                data.MeasuredValues.ForEach(v => v.MeasuredAt += shift);
                foreach (var wait in data.QueryWaits.Values.SelectMany(w => w))
                    wait.MeasuredAt += shift;
            }
            data.Servers.ForEach(server => AddServer(server, true));
            foreach (var databases in data.Databases.GroupBy(d => d.ParentId))
            {
                UpdateDatabases(databases.Key, databases);
                UpdateDatabaseConfigs(databases.Key, databases, null);
            }
            foreach (var devices in data.Devices.GroupBy(d => d.ParentId))
                UpdateDevices(devices.Key, devices);
            AddMeasuredValues(data.MeasuredValues);
            AddAlerts(data.Alerts);
            Collected = data;
        }

        #region Events
        /// <summary>A server was added, removed or modified, or its databases changed.</summary>
        public event EventHandler<StoreChangedEventArgs<MonitorServer>> ServerChanged;

        /// <summary>Groups were added, removed or modified.</summary>
        public event EventHandler<StoreChangedEventArgs<IEnumerable<MonitorGroup>>> GroupsChanged;

        public event EventHandler<EventArgs<IEnumerable<MonitorAlert>>> AlertsAdded;

        public event EventHandler<EventArgs<IEnumerable<MonitorMeasuredValue>>> MeasuredValuesAdded;

        public event EventHandler EmailProfilesChanged;

        public event EventHandler ActionProfilesChanged;

        public event EventHandler MaintenancePeriodsUpdated;

        /// <summary>The devices of a machine changed; raised once for each server on it.</summary>
        public event EventHandler<EventArgs<MonitorServer>> DevicesUpdated;

        private void Raise<T>(EventHandler<T> handler, T args) where T : EventArgs
        {
            if (handler != null)
                handler(this, args);
        }

        private void Raise(EventHandler handler)
        {
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
        #endregion

        #region Servers, machines, groups, databases
        public List<MonitorServer> GetServers()
        {
            lock (m_sync)
                return m_servers.Values.ToList();
        }

        public MonitorServer GetServer(Guid serverId)
        {
            lock (m_sync)
            {
                MonitorServer server;
                return m_servers.TryGetValue(serverId, out server) ? server : null;
            }
        }

        public HubActionResult AddServer(MonitorServer server, bool addAllApplicableMeasurements)
        {
            if (server == null)
                return Failure("No server was given.");
            lock (m_sync)
            {
                if (m_servers.Values.Any(s => string.Equals(s.ServerFullName, server.ServerFullName, StringComparison.OrdinalIgnoreCase)))
                    return Failure(string.Format("The server {0} is already registered.", server.ServerFullName));
                if (server.Id == Guid.Empty)
                    server.Id = Guid.NewGuid();
                AttachMachine(server);
                m_servers[server.Id] = server;
                if (addAllApplicableMeasurements)
                {
                    foreach (var measurement in m_measurements.Values.Where(m => !m.IsCustom && m.Type != MeasurementType.Database))
                        AddConfig(measurement, server.Id, server);
                }
            }
            Raise(ServerChanged, new StoreChangedEventArgs<MonitorServer>(server, ConfigAction.Add));
            return Success();
        }

        public HubActionResult ModifyServer(MonitorServer server)
        {
            if (server == null)
                return Failure("No server was given.");
            lock (m_sync)
            {
                if (!m_servers.ContainsKey(server.Id))
                    return Failure(string.Format("The server {0} is not registered.", server.ServerFullName));
                AttachMachine(server);
                m_servers[server.Id] = server;
            }
            Raise(ServerChanged, new StoreChangedEventArgs<MonitorServer>(server, ConfigAction.Modify));
            return Success();
        }

        public void DeleteServer(Guid serverId)
        {
            MonitorServer server;
            lock (m_sync)
            {
                if (!m_servers.TryGetValue(serverId, out server))
                    return;
                m_servers.Remove(serverId);
                var databaseIds = m_databases.Values.Where(d => d.ParentId == serverId).Select(d => d.Id).ToList();
                databaseIds.ForEach(id => m_databases.Remove(id));
                RemoveWhere(m_configs, c => c.ServerId == serverId || c.SourceId == serverId || databaseIds.Contains(c.SourceId));
                RemoveWhere(m_alertViews, v => v.ServerId == serverId);
                RemoveWhere(m_maintenancePeriods, p => p.ServerId == serverId);
                m_alerts.RemoveAll(a => a.ServerId == serverId);
                m_measuredValues.RemoveAll(v => v.ServerId == serverId);
                m_baselineConfigs.Remove(serverId);
                // A machine goes with its last server, and its devices with it.
                if (!m_servers.Values.Any(s => s.ParentId == server.ParentId))
                {
                    m_machines.Remove(server.ParentId);
                    RemoveWhere(m_devices, d => d.ParentId == server.ParentId);
                }
            }
            Raise(ServerChanged, new StoreChangedEventArgs<MonitorServer>(server, ConfigAction.Delete));
        }

        /// <summary>
        /// Joins the server to the machine of its name (or of its ParentId), adding the machine when
        /// it is new. Called under the lock.
        /// </summary>
        private void AttachMachine(MonitorServer server)
        {
            if (server.ParentId != Guid.Empty && m_machines.ContainsKey(server.ParentId))
                return;
            var machine = m_machines.Values.FirstOrDefault(m => string.Equals(m.MachineName, server.MachineName, StringComparison.OrdinalIgnoreCase));
            if (machine == null)
            {
                machine = new MonitorMachine { Id = server.ParentId != Guid.Empty ? server.ParentId : Guid.NewGuid(), MachineName = server.MachineName };
                m_machines[machine.Id] = machine;
            }
            server.ParentId = machine.Id;
        }

        public List<MonitorMachine> GetMachines()
        {
            lock (m_sync)
                return m_machines.Values.ToList();
        }

        public List<MonitorGroup> GetGroups()
        {
            lock (m_sync)
                return m_groups.Values.ToList();
        }

        public HubActionResult AddGroups(IEnumerable<MonitorGroup> groups)
        {
            var list = (groups ?? Enumerable.Empty<MonitorGroup>()).ToList();
            lock (m_sync)
            {
                foreach (var group in list)
                {
                    if (group.Id == Guid.Empty)
                        group.Id = Guid.NewGuid();
                    m_groups[group.Id] = group;
                }
            }
            Raise(GroupsChanged, new StoreChangedEventArgs<IEnumerable<MonitorGroup>>(list, ConfigAction.Add));
            return Success();
        }

        public HubActionResult UpdateGroups(IEnumerable<MonitorGroup> groups)
        {
            var list = (groups ?? Enumerable.Empty<MonitorGroup>()).ToList();
            lock (m_sync)
            {
                foreach (var group in list)
                    m_groups[group.Id] = group;
            }
            Raise(GroupsChanged, new StoreChangedEventArgs<IEnumerable<MonitorGroup>>(list, ConfigAction.Modify));
            return Success();
        }

        public HubActionResult DeleteGroups(IEnumerable<MonitorGroup> groups)
        {
            var removed = new List<MonitorGroup>();
            lock (m_sync)
            {
                foreach (var group in groups ?? Enumerable.Empty<MonitorGroup>())
                {
                    MonitorGroup stored;
                    if (m_groups.TryGetValue(group.Id, out stored))
                    {
                        m_groups.Remove(group.Id);
                        removed.Add(stored);
                    }
                }
            }
            Raise(GroupsChanged, new StoreChangedEventArgs<IEnumerable<MonitorGroup>>(removed, ConfigAction.Delete));
            return Success();
        }

        public List<MonitorDatabase> GetDatabases(Guid? serverId = null)
        {
            lock (m_sync)
                return m_databases.Values.Where(d => serverId == null || d.ParentId == serverId.Value).ToList();
        }

        public HubActionResult UpdateDatabases(Guid serverId, IEnumerable<MonitorDatabase> databases)
        {
            MonitorServer server;
            lock (m_sync)
            {
                if (!m_servers.TryGetValue(serverId, out server))
                    return Failure("The server is not registered.");
                foreach (var database in databases ?? Enumerable.Empty<MonitorDatabase>())
                {
                    if (database.Id == Guid.Empty)
                        database.Id = Guid.NewGuid();
                    database.ParentId = serverId;
                    m_databases[database.Id] = database;
                }
            }
            Raise(ServerChanged, new StoreChangedEventArgs<MonitorServer>(server, ConfigAction.DatabasesChanged));
            return Success();
        }

        public HubActionResult DeleteDatabase(Guid databaseId)
        {
            MonitorServer server;
            lock (m_sync)
            {
                MonitorDatabase database;
                if (!m_databases.TryGetValue(databaseId, out database))
                    return Failure("The database is not registered.");
                m_databases.Remove(databaseId);
                RemoveWhere(m_configs, c => c.SourceId == databaseId || c.DatabaseId == databaseId);
                m_measuredValues.RemoveAll(v => v.DatabaseId == databaseId);
                m_servers.TryGetValue(database.ParentId, out server);
            }
            if (server != null)
                Raise(ServerChanged, new StoreChangedEventArgs<MonitorServer>(server, ConfigAction.DatabasesChanged));
            return Success();
        }

        /// <summary>
        /// Every monitored object: groups, machines, servers and databases.
        /// </summary>
        public List<MonitorSourceDesc> GetAllObjects()
        {
            lock (m_sync)
            {
                var result = new List<MonitorSourceDesc>();
                result.AddRange(m_groups.Values.Select(g => new MonitorSourceDesc { Id = g.Id, ParentId = g.GroupId, Type = MonitoredObjectType.Group, Name = g.GroupName, GroupName = g.GroupName }));
                result.AddRange(m_machines.Values.Select(m => new MonitorSourceDesc { Id = m.Id, Type = MonitoredObjectType.Machine, Name = m.MachineName, MachineName = m.MachineName }));
                foreach (var server in m_servers.Values)
                {
                    MonitorGroup group;
                    m_groups.TryGetValue(server.GroupId, out group);
                    result.Add(new MonitorSourceDesc
                    {
                        Id = server.Id, ParentId = server.ParentId, Type = MonitoredObjectType.Server, Name = server.ServerFullName,
                        GroupName = group != null ? group.GroupName : null, MachineName = server.MachineName, ServerName = server.ServerName
                    });
                    result.AddRange(m_databases.Values.Where(d => d.ParentId == server.Id).Select(d => new MonitorSourceDesc
                    {
                        Id = d.Id, ParentId = server.Id, Type = MonitoredObjectType.Database, Name = d.DatabaseName,
                        MachineName = server.MachineName, ServerName = server.ServerName, DatabaseName = d.DatabaseName
                    }));
                }
                return result;
            }
        }
        #endregion

        #region Alerts
        /// <summary>
        /// Stores new alerts and counts them into the alert view of their server and measurement.
        /// </summary>
        public void AddAlerts(IEnumerable<MonitorAlert> alerts)
        {
            var list = (alerts ?? Enumerable.Empty<MonitorAlert>()).ToList();
            var now = DateTimeOffset.Now;
            lock (m_sync)
            {
                foreach (var alert in list)
                {
                    m_alerts.Add(alert);
                    var view = m_alertViews.Values.FirstOrDefault(v => v.ServerId == alert.ServerId && v.MeasurementId == alert.MeasurementId);
                    if (view == null)
                    {
                        MonitorServer server;
                        m_servers.TryGetValue(alert.ServerId, out server);
                        MonitorMeasurement measurement;
                        m_measurements.TryGetValue(alert.MeasurementId, out measurement);
                        view = new MonitorAlertView
                        {
                            Id = Guid.NewGuid(), MeasurementId = alert.MeasurementId, SourceId = alert.ServerId, ServerId = alert.ServerId,
                            Caption = measurement != null ? measurement.Caption ?? measurement.Name : null,
                            MachineName = server != null ? server.MachineName : null, ServerName = server != null ? server.ServerName : null,
                            FromTime = now
                        };
                        m_alertViews[view.Id] = view;
                    }
                    view.ToTime = now;
                    if (alert.Severity == AlertSeverity.High)
                        view.HighAlerts++;
                    else if (alert.Severity == AlertSeverity.Medium)
                        view.MediumAlerts++;
                    else
                        view.LowAlerts++;
                }
            }
            Raise(AlertsAdded, new EventArgs<IEnumerable<MonitorAlert>>(list));
        }

        public List<MonitorAlertView> GetAlertViews(Func<MonitorAlertView, MonitorServer, bool> filter = null)
        {
            lock (m_sync)
            {
                return m_alertViews.Values.Where(v =>
                {
                    MonitorServer server;
                    m_servers.TryGetValue(v.ServerId, out server);
                    return filter == null || filter(v, server);
                }).ToList();
            }
        }

        public List<MonitorAlert> GetUncheckedAlerts()
        {
            lock (m_sync)
                return m_alerts.Where(a => a.State == AlertState.Unchecked).ToList();
        }

        /// <summary>
        /// Resolving takes the alerts of the views off the unchecked list; deleting also removes the views.
        /// </summary>
        public bool RemoveAlerts(IEnumerable<MonitorAlertView> views, bool deleteViews)
        {
            lock (m_sync)
            {
                foreach (var view in views ?? Enumerable.Empty<MonitorAlertView>())
                {
                    m_alerts.RemoveAll(a => a.ServerId == view.ServerId && a.MeasurementId == view.MeasurementId);
                    // The console sends views with only ServerId, DatabaseId and MeasurementId set.
                    if (deleteViews)
                        RemoveWhere(m_alertViews, v => v.ServerId == view.ServerId && v.MeasurementId == view.MeasurementId);
                }
            }
            return true;
        }
        #endregion

        #region Measurements and configs
        public List<MonitorMeasurement> GetMeasurements()
        {
            lock (m_sync)
                return m_measurements.Values.ToList();
        }

        public HubActionResult UpdateCustomMeasurements(IEnumerable<MonitorMeasurement> toAdd, IEnumerable<MonitorMeasurement> toRemove,
                                                        IEnumerable<MonitorMeasurement> toUpdate, IEnumerable<Guid> sourceIds)
        {
            lock (m_sync)
            {
                foreach (var measurement in toRemove ?? Enumerable.Empty<MonitorMeasurement>())
                {
                    m_measurements.Remove(measurement.Id);
                    RemoveWhere(m_configs, c => c.MeasurementId == measurement.Id);
                }
                foreach (var measurement in toUpdate ?? Enumerable.Empty<MonitorMeasurement>())
                    m_measurements[measurement.Id] = measurement;
                foreach (var measurement in toAdd ?? Enumerable.Empty<MonitorMeasurement>())
                {
                    if (measurement.Id == Guid.Empty)
                        measurement.Id = Guid.NewGuid();
                    measurement.IsCustom = true;
                    m_measurements[measurement.Id] = measurement;
                    foreach (var sourceId in sourceIds ?? Enumerable.Empty<Guid>())
                    {
                        MonitorServer server;
                        m_servers.TryGetValue(sourceId, out server);
                        AddConfig(measurement, sourceId, server);
                    }
                }
            }
            return Success();
        }

        /// <summary>
        /// Adds a config of the measurement for the source, with the measurement's defaults. Called
        /// under the lock.
        /// </summary>
        private MonitorMeasurementConfig AddConfig(MonitorMeasurement measurement, Guid sourceId, MonitorServer server)
        {
            var config = NewConfig(measurement, sourceId, server);
            m_configs[config.Id] = config;
            return config;
        }

        private static MonitorMeasurementConfig NewConfig(MonitorMeasurement measurement, Guid sourceId, MonitorServer server)
        {
            var config = new MonitorMeasurementConfig
            {
                Id = Guid.NewGuid(), MeasurementId = measurement.Id, SourceId = sourceId,
                ServerId = server != null ? server.Id : (Guid?)null, MachineId = server != null ? server.ParentId : (Guid?)null,
                GroupId = server != null ? server.GroupId : Guid.Empty
            };
            ApplyDefaults(config, measurement);
            return config;
        }

        /// <summary>
        /// A config of the measurement for the server (or its database, when databaseId is not
        /// empty) with the measurement's defaults, not stored; null for an unknown server or
        /// measurement. It stands for a config the server has none of.
        /// </summary>
        public MonitorMeasurementConfig NewDefaultConfig(Guid serverId, Guid databaseId, Guid measurementId)
        {
            lock (m_sync)
            {
                MonitorServer server;
                MonitorMeasurement measurement;
                if (!m_servers.TryGetValue(serverId, out server) || !m_measurements.TryGetValue(measurementId, out measurement))
                    return null;
                var config = NewConfig(measurement, databaseId != Guid.Empty ? databaseId : serverId, server);
                if (databaseId != Guid.Empty)
                    config.DatabaseId = databaseId;
                return config;
            }
        }

        private static void ApplyDefaults(MonitorMeasurementConfig config, MonitorMeasurement measurement)
        {
            config.Enabled = true;
            config.Period = measurement.DefaultPeriod;
            config.AlertEnabled = measurement.AlertEnabled;
            config.AlertOperator = measurement.AlertOperator;
            config.AlertThresholdCounter = measurement.AlertThresholdCounter;
            config.AlertThresholdValueLow = measurement.AlertThresholdValueLow;
            config.AlertThresholdValueMedium = measurement.AlertThresholdValueMedium;
            config.AlertThresholdValueHigh = measurement.AlertThresholdValueHigh;
            config.AlertUsingBaselines = measurement.AlertUsingBaselines;
        }

        public List<MonitorMeasurementConfig> GetConfigs(Func<MonitorMeasurementConfig, bool> filter = null)
        {
            lock (m_sync)
                return m_configs.Values.Where(c => filter == null || filter(c)).ToList();
        }

        /// <summary>
        /// Merges the configs into the stored ones of their Id: the values the console edits are
        /// taken; AlertUsingBaselines and the profiles only from a whole config (one that comes
        /// with its SourceId), as the console's metric list sends new objects without them. A
        /// config of an unknown Id is added.
        /// </summary>
        public HubActionResult UpdateConfigs(IEnumerable<MonitorMeasurementConfig> configs)
        {
            lock (m_sync)
            {
                foreach (var config in configs ?? Enumerable.Empty<MonitorMeasurementConfig>())
                {
                    MonitorMeasurementConfig stored;
                    if (config.Id == Guid.Empty || !m_configs.TryGetValue(config.Id, out stored))
                    {
                        if (config.Id == Guid.Empty)
                            config.Id = Guid.NewGuid();
                        m_configs[config.Id] = config;
                        continue;
                    }
                    stored.Enabled = config.Enabled;
                    stored.Period = config.Period;
                    stored.AlertEnabled = config.AlertEnabled;
                    stored.AlertOperator = config.AlertOperator;
                    stored.AlertThresholdCounter = config.AlertThresholdCounter;
                    stored.AlertThresholdValueLow = config.AlertThresholdValueLow;
                    stored.AlertThresholdValueMedium = config.AlertThresholdValueMedium;
                    stored.AlertThresholdValueHigh = config.AlertThresholdValueHigh;
                    if (config.SourceId != Guid.Empty)
                    {
                        stored.AlertUsingBaselines = config.AlertUsingBaselines;
                        stored.AlertActionProfileId = config.AlertActionProfileId;
                        stored.EmailProfileId = config.EmailProfileId;
                    }
                }
            }
            return Success();
        }

        /// <summary>
        /// Starts measuring the added databases of the server (configs of every database
        /// measurement) and stops measuring the removed ones (their configs go).
        /// </summary>
        public HubActionResult UpdateDatabaseConfigs(Guid serverId, IEnumerable<MonitorDatabase> added, IEnumerable<MonitorDatabase> removed)
        {
            MonitorServer server;
            lock (m_sync)
            {
                if (!m_servers.TryGetValue(serverId, out server))
                    return Failure("The server is not registered.");
                foreach (var database in removed ?? Enumerable.Empty<MonitorDatabase>())
                    RemoveWhere(m_configs, c => c.DatabaseId == database.Id);
                foreach (var database in added ?? Enumerable.Empty<MonitorDatabase>())
                {
                    if (m_configs.Values.Any(c => c.DatabaseId == database.Id))
                        continue;
                    foreach (var measurement in m_measurements.Values.Where(m => m.Type == MeasurementType.Database))
                        AddConfig(measurement, database.Id, server).DatabaseId = database.Id;
                }
            }
            Raise(ServerChanged, new StoreChangedEventArgs<MonitorServer>(server, ConfigAction.DatabasesChanged));
            return Success();
        }

        /// <summary>
        /// Sets the given configs back to their measurements' defaults.
        /// </summary>
        public HubActionResult RestoreDefaultConfigs(IEnumerable<MonitorMeasurementConfig> configs)
        {
            lock (m_sync)
            {
                foreach (var config in configs ?? Enumerable.Empty<MonitorMeasurementConfig>())
                {
                    MonitorMeasurement measurement;
                    if (!m_measurements.TryGetValue(config.MeasurementId, out measurement))
                        continue;
                    MonitorMeasurementConfig stored;
                    if (!m_configs.TryGetValue(config.Id, out stored))
                        m_configs[config.Id] = stored = config;
                    ApplyDefaults(stored, measurement);
                }
            }
            return Success();
        }
        #endregion

        #region Devices
        public List<MonitorDevices> GetDevices(Guid? machineId = null)
        {
            lock (m_sync)
                return m_devices.Values.Where(d => machineId == null || d.ParentId == machineId.Value).ToList();
        }

        public HubActionResult UpdateDevices(Guid machineId, IEnumerable<MonitorDevices> devices)
        {
            List<MonitorServer> servers;
            lock (m_sync)
            {
                foreach (var device in devices ?? Enumerable.Empty<MonitorDevices>())
                {
                    if (device.Id == Guid.Empty)
                        device.Id = Guid.NewGuid();
                    device.ParentId = machineId;
                    m_devices[device.Id] = device;
                }
                servers = m_servers.Values.Where(s => s.ParentId == machineId).ToList();
            }
            foreach (var server in servers)
                Raise(DevicesUpdated, new EventArgs<MonitorServer>(server));
            return Success();
        }
        #endregion

        #region Measured values
        public void AddMeasuredValues(IEnumerable<MonitorMeasuredValue> values)
        {
            var list = (values ?? Enumerable.Empty<MonitorMeasuredValue>()).ToList();
            lock (m_sync)
            {
                foreach (var value in list)
                {
                    if (value.Id == Guid.Empty)
                        value.Id = Guid.NewGuid();
                }
                m_measuredValues.AddRange(list);
            }
            Raise(MeasuredValuesAdded, new EventArgs<IEnumerable<MonitorMeasuredValue>>(list));
        }

        /// <summary>
        /// The object a value was measured on: its device, else its database, else its server.
        /// </summary>
        private static Guid SourceOf(MonitorMeasuredValue value)
        {
            return value.DeviceId ?? value.DatabaseId ?? value.ServerId;
        }

        /// <summary>
        /// Measured values of the sources and measurements (all when null) in the date range,
        /// oldest first. A server also has the values measured on its machine's devices.
        /// </summary>
        public List<MonitorMeasuredValue> GetMeasuredValues(IEnumerable<Guid> sourceIds, IEnumerable<Guid> measurementIds, DateFilter filter)
        {
            var sources = sourceIds != null ? new HashSet<Guid>(sourceIds) : null;
            var measurements = measurementIds != null ? new HashSet<Guid>(measurementIds) : null;
            lock (m_sync)
            {
                if (sources != null)
                {
                    var machines = m_servers.Values.Where(s => sources.Contains(s.Id)).Select(s => s.ParentId).ToList();
                    sources.UnionWith(m_devices.Values.Where(d => machines.Contains(d.ParentId)).Select(d => d.Id).ToList());
                }
                return m_measuredValues.Where(v =>
                        (sources == null || sources.Contains(SourceOf(v))) &&
                        (measurements == null || measurements.Contains(v.MeasurementId)) &&
                        (filter == null || ((filter.StartDate == null || v.MeasuredAt >= filter.StartDate.Value) &&
                                            (filter.EndDate == null || v.MeasuredAt <= filter.EndDate.Value))))
                    .OrderBy(v => v.MeasuredAt).ToList();
            }
        }

        /// <summary>
        /// Averages of the config's values measured after startDate, one per minuteInterval.
        /// </summary>
        public List<MonitorMeasuredValue> GetMeasuredValuesGrouped(MonitorMeasurementConfig config, DateTimeOffset startDate, int minuteInterval)
        {
            var values = GetMeasuredValues(new[] { config.SourceId }, new[] { config.MeasurementId }, null).Where(v => v.MeasuredAt > startDate).ToList();
            if (minuteInterval <= 0)
                return values;
            return values.GroupBy(v => (long)((v.MeasuredAt - startDate).TotalMinutes / minuteInterval))
                .Select(g => new MonitorMeasuredValue
                {
                    Id = Guid.NewGuid(), MeasurementId = config.MeasurementId, ServerId = g.First().ServerId,
                    DatabaseId = g.First().DatabaseId, DeviceId = g.First().DeviceId,
                    MeasuredAt = startDate.AddMinutes(g.Key * minuteInterval), Value = g.Average(v => v.Value)
                }).ToList();
        }

        /// <summary>
        /// The newest value of each source and measurement pair.
        /// </summary>
        public List<MonitorMeasuredValue> GetLastMeasuredValues(IEnumerable<Guid> sourceIds, IEnumerable<Guid> measurementIds)
        {
            return GetMeasuredValues(sourceIds, measurementIds, null)
                .GroupBy(v => new { Source = SourceOf(v), v.MeasurementId })
                .Select(g => g.Last()).ToList();
        }

        /// <summary>
        /// The nearest date with a measured value before (isBack) or after the given date.
        /// </summary>
        public DateTimeOffset? GetFirstAvailableDate(DateTimeOffset date, bool isBack)
        {
            lock (m_sync)
            {
                var dates = m_measuredValues.Select(v => v.MeasuredAt);
                dates = isBack ? dates.Where(d => d < date).OrderByDescending(d => d) : dates.Where(d => d > date).OrderBy(d => d);
                return dates.Select(d => (DateTimeOffset?)d).FirstOrDefault();
            }
        }

        /// <summary>
        /// Removes measured values and alerts older than the number of days.
        /// </summary>
        public void Purge(int numberOfDays)
        {
            var limit = DateTimeOffset.Now.AddDays(-numberOfDays);
            lock (m_sync)
            {
                m_measuredValues.RemoveAll(v => v.MeasuredAt < limit);
                RemoveWhere(m_alertViews, v => v.ToTime < limit);
            }
        }
        #endregion

        #region Email, action profiles
        public List<MonitorSmtpSettings> GetSmtpSettings()
        {
            lock (m_sync)
                return m_smtpSettings.Values.ToList();
        }

        public List<MonitorEmailProfile> GetEmailProfiles()
        {
            lock (m_sync)
                return m_emailProfiles.Values.ToList();
        }

        public HubActionResult UpdateEmailProfilesAndSmtpSettings(IEnumerable<MonitorEmailProfile> updatedProfiles, IEnumerable<Guid> removedProfiles,
                                                                  IEnumerable<MonitorSmtpSettings> updatedSettings, IEnumerable<Guid> removedSettings)
        {
            lock (m_sync)
            {
                Upsert(m_smtpSettings, updatedSettings, s => s.Id, (s, id) => s.Id = id);
                Upsert(m_emailProfiles, updatedProfiles, p => p.Id, (p, id) => p.Id = id);
                Remove(m_emailProfiles, removedProfiles);
                Remove(m_smtpSettings, removedSettings);
            }
            Raise(EmailProfilesChanged);
            return Success();
        }

        public List<MonitorAlertActionProfile> GetActionProfiles()
        {
            lock (m_sync)
                return m_actionProfiles.Values.ToList();
        }

        public List<MonitorAlertAction> GetAlertActions(Guid? profileId = null)
        {
            lock (m_sync)
                return m_alertActions.Values.Where(a => profileId == null || a.ProfileId == profileId.Value).OrderBy(a => a.OrderNumber).ToList();
        }

        public HubActionResult UpdateActionProfilesAndAlertActions(IEnumerable<MonitorAlertActionProfile> profiles, IEnumerable<Guid> removedProfiles,
                                                                   IEnumerable<MonitorAlertAction> actions, IEnumerable<Guid> removedActions)
        {
            lock (m_sync)
            {
                Upsert(m_actionProfiles, profiles, p => p.Id, (p, id) => p.Id = id);
                Upsert(m_alertActions, actions, a => a.Id, (a, id) => a.Id = id);
                Remove(m_alertActions, removedActions);
                var profileIds = (removedProfiles ?? Enumerable.Empty<Guid>()).ToList();
                Remove(m_actionProfiles, profileIds);
                RemoveWhere(m_alertActions, a => profileIds.Contains(a.ProfileId));
            }
            Raise(ActionProfilesChanged);
            return Success();
        }
        #endregion

        #region Maintenance periods
        public List<MonitorMaintenancePeriod> GetMaintenancePeriods(Guid? serverId = null)
        {
            lock (m_sync)
                return m_maintenancePeriods.Values.Where(p => serverId == null || p.ServerId == serverId.Value).ToList();
        }

        public HubActionResult SaveMaintenancePeriod(MonitorMaintenancePeriod period, bool mustExist)
        {
            if (period == null)
                return Failure("No maintenance period was given.");
            lock (m_sync)
            {
                if (mustExist && !m_maintenancePeriods.ContainsKey(period.Id))
                    return Failure("The maintenance period does not exist.");
                if (period.Id == Guid.Empty)
                    period.Id = Guid.NewGuid();
                m_maintenancePeriods[period.Id] = period;
            }
            Raise(MaintenancePeriodsUpdated);
            return Success();
        }

        public HubActionResult DeleteMaintenancePeriod(Guid periodId)
        {
            lock (m_sync)
            {
                if (!m_maintenancePeriods.Remove(periodId))
                    return Failure("The maintenance period does not exist.");
            }
            Raise(MaintenancePeriodsUpdated);
            return Success();
        }

        public bool IsMaintenancePeriodActive(Guid serverId, DateTimeOffset now)
        {
            return GetMaintenancePeriods(serverId).Any(p => p.Enabled && IsActive(p, now));
        }

        /// <summary>
        /// A single run is active between its start and end; a recurring one on its days (every
        /// FrequencyInterval days, weeks on the week days, or months on the day of month, counted
        /// from StartDate) between StartTime and EndTime.
        /// </summary>
        private static bool IsActive(MonitorMaintenancePeriod period, DateTimeOffset now)
        {
            if (period.ScheduleType == ScheduleType.OccurOnce)
                return now >= period.StartDateTime && now <= period.EndDateTime;

            var local = now.ToOffset(period.StartTime.Offset);
            var day = local.Date;
            var first = period.StartDate.Date;
            if (day < first)
                return false;
            var time = local.TimeOfDay;
            var from = period.StartTime.TimeOfDay;
            var to = period.EndTime.TimeOfDay;
            if (from <= to ? (time < from || time > to) : (time < from && time > to))
                return false;

            int interval = Math.Max(1, period.FrequencyInterval);
            switch (period.FrequencyType)
            {
                case FrequencyType.Daily:
                    return (day - first).Days % interval == 0;
                case FrequencyType.Weekly:
                    var weekDay = day.DayOfWeek == DayOfWeek.Sunday ? DaysOfWeek.Sunday : (DaysOfWeek)(1 << ((int)day.DayOfWeek - 1));
                    return (period.WeekDays & weekDay) != 0 && ((day - first).Days / 7) % interval == 0;
                case FrequencyType.Monthly:
                    return day.Day == period.DayOfMonth && ((day.Year - first.Year) * 12 + day.Month - first.Month) % interval == 0;
            }
            return false;
        }
        #endregion

        #region Users, reports, baselines, options
        public List<MonitorUser> GetUsers()
        {
            lock (m_sync)
                return m_users.Values.ToList();
        }

        public HubActionResult UpdateUsers(IEnumerable<MonitorUser> usersToUpdate, IEnumerable<Guid> usersToRemove)
        {
            lock (m_sync)
            {
                Upsert(m_users, usersToUpdate, u => u.Id, (u, id) => u.Id = id);
                Remove(m_users, usersToRemove);
            }
            return Success();
        }

        public List<MonitorReport> GetReports()
        {
            return m_reports.Values.ToList();
        }

        public List<MonitorReportCategory> GetReportCategories()
        {
            lock (m_sync)
                return m_reportCategories.Values.ToList();
        }

        /// <summary>
        /// Adds the report; a report without an Id gets one.
        /// </summary>
        public void InsertReport(MonitorReport report)
        {
            if (report.Id == Guid.Empty)
                report.Id = Guid.NewGuid();
            m_reports.TryAdd(report.Id, report);
        }

        public void UpdateReport(MonitorReport report)
        {
            m_reports[report.Id] = report;
        }

        public void DeleteReport(MonitorReport report)
        {
            MonitorReport removed;
            m_reports.TryRemove(report.Id, out removed);
        }

        public MonitorReportCategory GetReportCategory(Guid reportId)
        {
            lock (m_sync)
            {
                MonitorReport report;
                MonitorReportCategory category;
                return m_reports.TryGetValue(reportId, out report) && m_reportCategories.TryGetValue(report.CategoryId, out category) ? category : null;
            }
        }

        /// <summary>
        /// Baseline configs are kept per server: the config's Id is the server's.
        /// </summary>
        public MonitorBaselineConfig GetBaselineConfig(Guid serverId)
        {
            lock (m_sync)
            {
                MonitorBaselineConfig config;
                return m_baselineConfigs.TryGetValue(serverId, out config) ? config : null;
            }
        }

        public HubActionResult UpdateBaselineConfig(MonitorBaselineConfig config)
        {
            if (config == null)
                return Failure("No baseline configuration was given.");
            lock (m_sync)
                m_baselineConfigs[config.Id] = config;
            return Success();
        }

        public ServiceOptions GetServiceOptions()
        {
            lock (m_sync)
                return m_serviceOptions;
        }
        #endregion

        #region Helpers
        public static HubActionResult Success()
        {
            return new HubActionResult(HubActionResultCode.Success, null);
        }

        public static HubActionResult Failure(string message)
        {
            return new HubActionResult(HubActionResultCode.UnknownError, message);
        }

        private static void Upsert<T>(Dictionary<Guid, T> items, IEnumerable<T> updated, Func<T, Guid> getId, Action<T, Guid> setId)
        {
            foreach (var item in updated ?? Enumerable.Empty<T>())
            {
                if (getId(item) == Guid.Empty)
                    setId(item, Guid.NewGuid());
                items[getId(item)] = item;
            }
        }

        private static void Remove<T>(Dictionary<Guid, T> items, IEnumerable<Guid> ids)
        {
            foreach (var id in ids ?? Enumerable.Empty<Guid>())
                items.Remove(id);
        }

        private static void RemoveWhere<T>(Dictionary<Guid, T> items, Func<T, bool> predicate)
        {
            foreach (var key in items.Where(pair => predicate(pair.Value)).Select(pair => pair.Key).ToList())
                items.Remove(key);
        }
        #endregion
    }
}
