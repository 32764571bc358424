// Plain stand-in for the monitoring service (a server that polls SQL Servers, not rebuilt here):
// the shape of its data file, what the service's poller would have collected from the SQL Servers,
// in the project's own types.
using System;
using System.Collections.Generic;
using SelsaRen.Monitor.Crd.Api;
using SelsaRen.Monitor.Crd.Api.PocoObjects;

namespace SelsaRen.Monitor.ServiceStandIn
{
    public class PollerData
    {
        /// <summary>The servers, each with the Id of its machine as ParentId.</summary>
        public List<MonitorServer> Servers { get; set; } = new List<MonitorServer>();

        public List<MonitorDatabase> Databases { get; set; } = new List<MonitorDatabase>();

        /// <summary>The machines' devices, each with the Id of its machine as ParentId.</summary>
        public List<MonitorDevices> Devices { get; set; } = new List<MonitorDevices>();

        /// <summary>Server details as text, by server Id and then by measurement Id.</summary>
        public Dictionary<Guid, Dictionary<Guid, string>> ServerDetails { get; set; } = new Dictionary<Guid, Dictionary<Guid, string>>();

        public List<MonitorMeasuredValue> MeasuredValues { get; set; } = new List<MonitorMeasuredValue>();

        public List<MonitorAlert> Alerts { get; set; } = new List<MonitorAlert>();

        /// <summary>Query statistics by server Id.</summary>
        public Dictionary<Guid, List<MonitorQueryValue>> QueryValues { get; set; } = new Dictionary<Guid, List<MonitorQueryValue>>();

        /// <summary>Query waits by server Id.</summary>
        public Dictionary<Guid, List<MonitorQueryWaits>> QueryWaits { get; set; } = new Dictionary<Guid, List<MonitorQueryWaits>>();

        /// <summary>Single waits by the Id of their query wait.</summary>
        public Dictionary<Guid, List<MonitorQueryWaitsSingle>> QuerySingleWaits { get; set; } = new Dictionary<Guid, List<MonitorQueryWaitsSingle>>();

        /// <summary>Whole query texts (batches) by QueryTextId.</summary>
        public Dictionary<Guid, MonitorQueryText> QueryTexts { get; set; } = new Dictionary<Guid, MonitorQueryText>();

        /// <summary>Showplan XML by QueryTextId.</summary>
        public Dictionary<Guid, string> QueryPlans { get; set; } = new Dictionary<Guid, string>();
    }
}
