using System;

namespace SelsaRen.Monitor.Crd.Api
{
    /// <summary>
    /// One measured sample of a measurement on a server, database or device.
    /// </summary>
    public class MonitorMeasuredValue
    {
        public Guid Id { get; set; }

        public Guid MeasurementId { get; set; }

        public Guid ServerId { get; set; }

        public Guid? DatabaseId { get; set; }

        public Guid? DeviceId { get; set; }

        public DateTimeOffset MeasuredAt { get; set; }

        public double? Value { get; set; }
    }
}
