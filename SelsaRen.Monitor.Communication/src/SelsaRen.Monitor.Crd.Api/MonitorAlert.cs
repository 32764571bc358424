using System;
using SelsaRen.Monitor.Shared.Crd;

namespace SelsaRen.Monitor.Crd.Api
{
    /// <summary>
    /// Alert raised by the service for one measurement of a server.
    /// </summary>
    public class MonitorAlert
    {
        public Guid MeasurementId { get; set; }

        public Guid ServerId { get; set; }

        public AlertSeverity Severity { get; set; }

        public AlertState State { get; set; }
    }
}
