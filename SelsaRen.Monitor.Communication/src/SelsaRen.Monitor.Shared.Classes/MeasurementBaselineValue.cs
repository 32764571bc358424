/*
 * Timestamped baseline point whose Value is nullable, so it may be empty.
 */
using System;

namespace SelsaRen.Monitor.Shared.Classes
{
    public class MeasurementBaselineValue
    {
        public DateTimeOffset MeasuredAt { get; set; }

        public double? Value { get; set; }
    }
}
