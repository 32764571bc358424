/*
 * Machine record; servers and devices refer to it through ParentId.
 */
using System;

namespace SelsaRen.Monitor.Crd.Api.PocoObjects
{
    public class MonitorMachine
    {
        public Guid Id { get; set; }

        public string MachineName { get; set; }
    }
}
