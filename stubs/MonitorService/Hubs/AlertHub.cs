// Part of the plain stand-in for the monitoring service (a server that polls SQL Servers, not
// rebuilt here): the SignalR hub of the alerts, answering from the store.
using System.Collections.Generic;
using SelsaRen.Monitor.Crd.Api;
using SelsaRen.Monitor.Crd.Api.PocoObjects;
using SelsaRen.Monitor.Shared.DotNet;
using SelsaRen.Monitor.ServiceStandIn.SignalR;

namespace SelsaRen.Monitor.ServiceStandIn.Hubs
{
    public class AlertHub : Hub
    {
        public IEnumerable<MonitorAlertView> GetAllAlerts()
        {
            return HubBridge.Service.GetAllAlerts();
        }

        public IEnumerable<MonitorAlert> GetAllUncheckedAlerts()
        {
            return HubBridge.Service.GetAllUncheckedAlerts();
        }

        public bool DeleteSelectedAlerts(List<MonitorAlertView> alerts)
        {
            return HubBridge.Service.DeleteSelectedAlerts(alerts);
        }

        /// <summary>
        /// A client asks for the current alerts (it sends no or empty data): they are pushed to it
        /// as NewAlerts, packed with SerializeCompress.
        /// </summary>
        public void NewAlerts(byte[] data)
        {
            Clients.Caller.Invoke("NewAlerts", HubBridge.Store.GetUncheckedAlerts().SerializeCompress());
        }
    }
}
