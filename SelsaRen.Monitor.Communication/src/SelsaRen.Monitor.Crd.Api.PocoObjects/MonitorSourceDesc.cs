using System;
using SelsaRen.Monitor.Shared.CRD.Types;

namespace SelsaRen.Monitor.Crd.Api.PocoObjects
{
    /// <summary>
    /// Description of a monitored object (group, machine, server, database or device) with the
    /// names of the objects above it.
    /// </summary>
    public class MonitorSourceDesc
    {
        public Guid Id { get; set; }

        public Guid ParentId { get; set; }

        public MonitoredObjectType Type { get; set; }

        public string Name { get; set; }

        public string GroupName { get; set; }

        public string MachineName { get; set; }

        public string ServerName { get; set; }

        public string DatabaseName { get; set; }

        public string DeviceName { get; set; }
    }
}
