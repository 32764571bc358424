// Part of the plain stand-in for the monitoring service (a server that polls SQL Servers, not
// rebuilt here): the SignalR hub of the supported measurements, answering from the store.
using System.Collections.Generic;
using SelsaRen.Monitor.Crd.Api;
using SelsaRen.Monitor.ServiceStandIn.SignalR;

namespace SelsaRen.Monitor.ServiceStandIn.Hubs
{
    public class MeasurementHub : Hub
    {
        public IEnumerable<MonitorMeasurement> GetAllSupportedMeasurements()
        {
            return HubBridge.Service.GetAllSupportedMeasurements();
        }
    }
}
