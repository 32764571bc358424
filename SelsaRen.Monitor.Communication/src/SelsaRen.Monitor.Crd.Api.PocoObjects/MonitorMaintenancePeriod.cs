using System;
using SelsaRen.Monitor.Shared.CRD.Types;

namespace SelsaRen.Monitor.Crd.Api.PocoObjects
{
    /// <summary>
    /// Maintenance window of a server: once (StartDateTime to EndDateTime) or recurring
    /// (from StartDate, between the times of day of StartTime and EndTime).
    /// </summary>
    public class MonitorMaintenancePeriod
    {
        public Guid Id { get; set; }

        public Guid ServerId { get; set; }

        public string MaintenancePeriodName { get; set; }

        public string Description { get; set; }

        public bool Enabled { get; set; }

        public ScheduleType ScheduleType { get; set; }

        public DateTimeOffset StartDateTime { get; set; }

        public DateTimeOffset EndDateTime { get; set; }

        public FrequencyType FrequencyType { get; set; }

        public int FrequencyInterval { get; set; }

        public DaysOfWeek WeekDays { get; set; }

        public int DayOfMonth { get; set; }

        public DateTimeOffset StartDate { get; set; }

        public DateTimeOffset StartTime { get; set; }

        public DateTimeOffset EndTime { get; set; }
    }
}
