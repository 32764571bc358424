// Part of the plain stand-in for the monitoring service (a server that polls SQL Servers, not
// rebuilt here): the SignalR hub of the measurement configs and devices, answering from the store.
using System;
using System.Collections.Generic;
using SelsaRen.Monitor.Crd.Api;
using SelsaRen.Monitor.Crd.Api.PocoObjects;
using SelsaRen.Monitor.Shared;
using SelsaRen.Monitor.ServiceStandIn.SignalR;

namespace SelsaRen.Monitor.ServiceStandIn.Hubs
{
    public class MeasurementConfigHub : Hub
    {
        public IEnumerable<Guid> GetAllDatabasesFromMeasurementConfigsForServer(Guid serverId)
        {
            return HubBridge.Service.GetAllDatabasesFromMeasurementConfigsForServer(serverId);
        }

        /// <summary>
        /// The stored config of the measurement on the database (or, for Guid.Empty, on the
        /// server); when there is none, one with the measurement's defaults.
        /// </summary>
        public MonitorMeasurementConfig GetMonitorMeasurementConfig(Guid serverId, Guid databaseId, Guid measurementId)
        {
            return HubBridge.Service.GetMonitorMeasurementConfig(databaseId != Guid.Empty ? databaseId : serverId, measurementId)
                ?? HubBridge.Store.NewDefaultConfig(serverId, databaseId, measurementId);
        }

        public IEnumerable<MonitorDevices> GetDevicesMachine(Guid machineId)
        {
            return HubBridge.Service.GetDevicesMachine(machineId, false);
        }

        public IEnumerable<MonitorMeasurementConfig> GetAllMonitorMeasurementConfigs()
        {
            return HubBridge.Service.GetAllMonitorMeasurementConfigs();
        }

        public IEnumerable<MonitorMeasurementConfig> GetAllMonitorMeasurementConfigsForMeasurement(Guid measurementId)
        {
            return HubBridge.Service.GetAllMonitorMeasurementConfigsForMeasurement(measurementId);
        }

        /// <summary>
        /// The configs come packed with SerializeCompress and are merged into the stored ones.
        /// </summary>
        public HubActionResult UpdateConfiguration(byte[] config)
        {
            return HubBridge.Service.UpdateConfiguration(config);
        }

        public HubActionResult UpdateDatabaseConfigs(Guid serverId, IEnumerable<MonitorDatabase> added, IEnumerable<MonitorDatabase> removed)
        {
            return HubBridge.Store.UpdateDatabaseConfigs(serverId, added, removed);
        }

        public HubActionResult UpdateDevices(Guid machineId, List<MonitorDevices> devices)
        {
            return HubBridge.Service.UpdateDevices(machineId, devices);
        }
    }
}
