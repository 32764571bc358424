using System;

namespace SelsaRen.Monitor.Crd.Api.PocoObjects
{
    /// <summary>
    /// Waits of a query; its text is QueryTextId between the statement offsets.
    /// </summary>
    public class MonitorQueryWaits
    {
        public Guid Id { get; set; }

        public string LocalId { get; set; }

        public Guid QueryTextId { get; set; }

        public int StmOffsetStart { get; set; }

        public int StmOffsetEnd { get; set; }

        public DateTimeOffset MeasuredAt { get; set; }

        public DateTimeOffset NormalizedTime { get; set; }

        /// <summary>
        /// The query's total wait time.
        /// </summary>
        public long WaitTime { get; set; }
    }
}
