using System;

namespace SelsaRen.Monitor.Crd.Api.PocoObjects
{
    /// <summary>
    /// Baseline settings of a server; Id is the server Id.
    /// </summary>
    public class MonitorBaselineConfig
    {
        public Guid Id { get; set; }

        public bool AutomaticCalculation { get; set; }

        public DateTimeOffset? FromDate { get; set; }

        public DateTimeOffset? ToDate { get; set; }
    }
}
