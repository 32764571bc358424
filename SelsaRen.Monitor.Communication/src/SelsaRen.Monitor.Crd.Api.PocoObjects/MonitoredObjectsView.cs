/*
 * Name and kind of a monitored object; Id is nullable and may be absent.
 */
using System;
using SelsaRen.Monitor.Shared.CRD.Types;

namespace SelsaRen.Monitor.Crd.Api.PocoObjects
{
    public class MonitoredObjectsView
    {
        public Guid? Id { get; set; }

        public string Name { get; set; }

        public MonitoredObjectType Type { get; set; }
    }
}
