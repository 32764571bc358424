// Part of the plain stand-in for the monitoring service (a server that polls SQL Servers, not
// rebuilt here): the SignalR side over the same store as the WCF side. It starts the hub server,
// gives the hubs the store and the service, and pushes every change of the store to the clients.
using System;
using System.Linq;
using System.Threading;
using SelsaRen.Monitor.Shared;
using SelsaRen.Monitor.Shared.DotNet;
using SelsaRen.Monitor.ServiceStandIn.SignalR;

namespace SelsaRen.Monitor.ServiceStandIn.Hubs
{
    public static class HubBridge
    {
        /// <summary>The group of MeasuredValueHub that JoinMachineGroup joins.</summary>
        public const string MachineGroup = "machine";

        public static MonitorStore Store { get; private set; }

        /// <summary>The WCF service over the store; the hubs share its operations.</summary>
        public static MonitorService Service { get; private set; }

        /// <summary>
        /// Serves the hubs on http://{host}:{port}/signalr and subscribes to the store's events.
        /// </summary>
        public static void Start(MonitorStore store, MonitorService service, string host, int port)
        {
            Store = store;
            Service = service;
            // A client that comes back from an earlier run of the service learns that it started again.
            HubServer.Instance.ConnectionReturned += connectionId => HubServer.Instance.Send("ServerHub", null, connectionId, "ServiceStarted", null);
            HubServer.Instance.Start(host, port);

            store.ServerChanged += (s, e) =>
            {
                switch (e.Action)
                {
                    case ConfigAction.Add:
                        HubServer.Instance.Push("ServerHub", "newServer", e.Item);
                        break;
                    case ConfigAction.Delete:
                        HubServer.Instance.Push("ServerHub", "removedServer", e.Item);
                        break;
                    case ConfigAction.Modify:
                        HubServer.Instance.Push("ServerHub", "UpdatedServer", e.Item);
                        break;
                    case ConfigAction.DatabasesChanged:
                        HubServer.Instance.Push("DatabaseHub", "UpdateDatabases", e.Item);
                        HubServer.Instance.Push("MeasurementConfigHub", "UpdateDatabases", e.Item);
                        break;
                }
            };
            store.MaintenancePeriodsUpdated += (s, e) => HubServer.Instance.Push("MaintenancePeriodHub", "MaintenancePeriodUpdated");
            store.AlertsAdded += (s, e) => HubServer.Instance.Push("AlertHub", "NewAlerts", e.Value.ToList().SerializeCompress());
            store.MeasuredValuesAdded += (s, e) =>
            {
                var values = e.Value.ToList();
                HubServer.Instance.PushToGroup("MeasuredValueHub", MachineGroup, "newMeasuredValues", values.SerializeCompress());
                foreach (var server in values.GroupBy(v => v.ServerId))
                    HubServer.Instance.PushToGroup("MeasuredValueHub", server.Key.ToString(), "newMeasuredValues", server.ToList().SerializeCompress());
            };
        }

        /// <summary>
        /// Tells the clients that the service stops, gives the transports a moment to send it,
        /// and stops serving.
        /// </summary>
        public static void Stop()
        {
            HubServer.Instance.Push("ServerHub", "ServiceStopped");
            Thread.Sleep(TimeSpan.FromSeconds(1));
            HubServer.Instance.Stop();
        }
    }
}
