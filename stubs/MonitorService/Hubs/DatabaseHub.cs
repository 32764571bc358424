// Part of the plain stand-in for the monitoring service (a server that polls SQL Servers, not
// rebuilt here): the SignalR hub of the servers' databases, answering from the store.
using System;
using System.Collections.Generic;
using SelsaRen.Monitor.Crd.Api;
using SelsaRen.Monitor.Shared;
using SelsaRen.Monitor.ServiceStandIn.SignalR;

namespace SelsaRen.Monitor.ServiceStandIn.Hubs
{
    public class DatabaseHub : Hub
    {
        public IEnumerable<MonitorDatabase> GetAllDatabasesForServer(MonitorServer server)
        {
            return HubBridge.Service.GetAllDatabasesForServer(server);
        }

        public HubActionResult PurgeDataFromDatabase(int numberOfDays)
        {
            HubBridge.Service.PurgeDataFromDatabase(numberOfDays);
            return MonitorStore.Success();
        }

        /// <summary>
        /// Stores the databases the server has anew (without the SQL Server to ask, those the poller
        /// collected), which pushes UpdateDatabases.
        /// </summary>
        public HubActionResult UpdateDatabases(Guid serverId)
        {
            var server = new MonitorServer { Id = serverId };
            return HubBridge.Service.UpdateDatabases(serverId, HubBridge.Service.GetExistingDatabasesForServer(server));
        }
    }
}
