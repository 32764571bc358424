using System;

namespace SelsaRen.Monitor.Crd.Api.PocoObjects
{
    /// <summary>
    /// Server group; GroupId is the parent group, Guid.Empty at the top level.
    /// </summary>
    public class MonitorGroup
    {
        public Guid Id { get; set; }

        public Guid GroupId { get; set; }

        public string GroupName { get; set; }

        public bool Enabled { get; set; }

        public bool IsDefault { get; set; }
    }
}
