// Part of the plain stand-in for the monitoring service (a server that polls SQL Servers, not
// rebuilt here): the SignalR hub of the measured values, answering from the store.
using System;
using System.Collections.Generic;
using SelsaRen.Monitor.Crd.Api;
using SelsaRen.Monitor.Crd.Api.PocoObjects;
using SelsaRen.Monitor.Shared.Classes;
using SelsaRen.Monitor.Shared.Crd.Types.Entities;
using SelsaRen.Monitor.ServiceStandIn.SignalR;

namespace SelsaRen.Monitor.ServiceStandIn.Hubs
{
    public class MeasuredValueHub : Hub
    {
        /// <summary>New measured values of every server are pushed to the caller.</summary>
        public void JoinMachineGroup()
        {
            Groups.Add(Context.ConnectionId, HubBridge.MachineGroup);
        }

        /// <summary>New measured values of the server are pushed to the caller.</summary>
        public void JoinGroup(MonitorServer server)
        {
            Groups.Add(Context.ConnectionId, server.Id.ToString());
        }

        /// <summary>
        /// The last value measured on the database (or, for Guid.Empty, on the server); null when none.
        /// </summary>
        public MeasuredValue GetMeasuredValueForServerDatabaseAndMeasurement(Guid serverId, Guid databaseId, Guid measurementId)
        {
            var value = HubBridge.Service.GetLastMeasuredValueForMeasurement(databaseId != Guid.Empty ? databaseId : serverId, measurementId);
            return value != null && value.Value.HasValue ? new MeasuredValue { Value = value.Value.Value } : null;
        }

        public DateTimeOffset GetFirstMeasuredDateForServer(Guid serverId)
        {
            return HubBridge.Service.GetFirstMeasuredDateForServer(serverId, Guid.Empty);
        }

        public IEnumerable<MonitorQueryValue> GetQueryInfo(Guid serverId, int numberOfQueries)
        {
            return HubBridge.Service.GetQueryInfo(new MonitorServer { Id = serverId }, numberOfQueries);
        }

        /// <summary>
        /// The values of the configs in the date range, packed with SerializeCompress.
        /// </summary>
        public byte[] GetMultipleMeasuredValuesByFilter(List<MonitorMeasurementConfig> configs, DateFilter filter)
        {
            return HubBridge.Service.GetMultipleMeasuredValuesByFilterCompressed(configs, filter);
        }
    }
}
