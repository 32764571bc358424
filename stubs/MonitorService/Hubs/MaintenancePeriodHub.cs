// Part of the plain stand-in for the monitoring service (a server that polls SQL Servers, not
// rebuilt here): the SignalR hub of the servers' maintenance periods, answering from the store.
using System;
using System.Collections.Generic;
using SelsaRen.Monitor.Crd.Api.PocoObjects;
using SelsaRen.Monitor.Shared;
using SelsaRen.Monitor.ServiceStandIn.SignalR;

namespace SelsaRen.Monitor.ServiceStandIn.Hubs
{
    public class MaintenancePeriodHub : Hub
    {
        public IEnumerable<MonitorMaintenancePeriod> GetAllMaintenancePeriodsForServer(Guid serverId)
        {
            return HubBridge.Service.GetAllMaintenancePeriodsForServer(serverId);
        }

        public HubActionResult AddMaintenancePeriod(MonitorMaintenancePeriod maintenancePeriod)
        {
            return HubBridge.Service.AddMaintenancePeriod(maintenancePeriod);
        }

        public HubActionResult UpdateMaintenancePeriod(MonitorMaintenancePeriod maintenancePeriod)
        {
            return HubBridge.Service.UpdateMaintenancePeriod(maintenancePeriod);
        }

        public HubActionResult DeleteMaintenancePeriod(Guid maintenancePeriodId)
        {
            return HubBridge.Service.DeleteMaintenancePeriod(maintenancePeriodId);
        }
    }
}
