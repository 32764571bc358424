using System;

namespace SelsaRen.Monitor.Shared.Classes
{
    /// <summary>
    /// Time range of a query for measured values.
    /// </summary>
    public class DateFilter
    {
        public DateFilter()
        {
        }

        public DateFilter(DateTimeOffset startDate, DateTimeOffset endDate)
        {
            StartDate = startDate;
            EndDate = endDate;
        }

        public DateTimeOffset? StartDate { get; set; }

        public DateTimeOffset? EndDate { get; set; }
    }
}
