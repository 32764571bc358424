// Part of the plain stand-in for the monitoring service (a server that polls SQL Servers, not
// rebuilt here): the SignalR hub of the registered servers, answering from the store.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using SelsaRen.Monitor.Crd.Api;
using SelsaRen.Monitor.Crd.Api.PocoObjects;
using SelsaRen.Monitor.Shared;
using SelsaRen.Monitor.Shared.CRD.Types;
using SelsaRen.Monitor.ServiceStandIn.SignalR;

namespace SelsaRen.Monitor.ServiceStandIn.Hubs
{
    public class ServerHub : Hub
    {
        public IEnumerable<MonitorServer> GetAllServers()
        {
            return HubBridge.Service.GetAllServers();
        }

        public HubActionResult PingService()
        {
            return HubBridge.Service.PingService();
        }

        public HubActionResult AddServer(MonitorServer server, bool scheduleAllMeasurements)
        {
            return HubBridge.Service.AddServer(server, scheduleAllMeasurements);
        }

        public HubActionResult DeleteServer(Guid serverId)
        {
            if (HubBridge.Store.GetServer(serverId) == null)
                return MonitorStore.Failure("The server is not registered.");
            HubBridge.Service.DeleteServer(serverId);
            return MonitorStore.Success();
        }

        public HubActionResult ModifyServer(MonitorServer server)
        {
            return HubBridge.Service.ModifyServer(server);
        }

        public bool IsServerMaintenancePeriodActive(Guid serverId)
        {
            return HubBridge.Service.IsServerMaintenancePeriodActive(serverId);
        }

        /// <summary>
        /// The server's last measured value of the measurement; null (shown as N/A) when none is stored.
        /// </summary>
        public string GetServerDetails(Guid serverId, Guid measurementId)
        {
            return HubBridge.Service.GetServerDetails(new MonitorServer { Id = serverId }, measurementId);
        }

        /// <summary>
        /// True when the client runs on the machine of this service.
        /// </summary>
        public bool IsLocalhost(string serviceHost, string clientHostName)
        {
            return string.Equals(clientHostName, Dns.GetHostName(), StringComparison.OrdinalIgnoreCase)
                || string.Equals(clientHostName, Environment.MachineName, StringComparison.OrdinalIgnoreCase);
        }

        public byte[] GetServerLogFiles()
        {
            return HubBridge.Service.GetServerLogFiles();
        }

        /// <summary>
        /// Groups, machines, servers and databases by Id and name; a server by its instance name,
        /// which the console joins to its machine's name.
        /// </summary>
        public IEnumerable<MonitoredObjectsView> GetAllObjects()
        {
            return HubBridge.Store.GetAllObjects()
                .Select(o => new MonitoredObjectsView { Id = o.Id, Type = o.Type, Name = o.Type == MonitoredObjectType.Server ? o.ServerName : o.Name })
                .ToList();
        }
    }
}
