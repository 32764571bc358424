using System;
using SelsaRen.Monitor.Shared.Classes;

namespace SelsaRen.Monitor.Crd.Api.PocoObjects
{
    /// <summary>
    /// Device (disk, network adapter, CPU) of a machine; ParentId is the machine Id.
    /// </summary>
    public class MonitorDevices
    {
        public Guid Id { get; set; }

        public Guid ParentId { get; set; }

        public string DeviceName { get; set; }

        public MonitorDeviceType DeviceType { get; set; }

        public bool Enabled { get; set; }
    }
}
