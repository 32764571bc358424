using System;
using System.Collections.Concurrent;

namespace SelsaRen.Monitor.Crd.Api
{
    /// <summary>
    /// Keeps reports in a dictionary keyed by the report Id.
    /// </summary>
    public static class MonitorReportExtensions
    {
        /// <summary>
        /// Adds the report; false when a report with its Id is already there.
        /// </summary>
        public static bool InsertInto(this ConcurrentDictionary<Guid, MonitorReport> reports, MonitorReport report)
        {
            if (report == null)
            {
                throw new ArgumentNullException("report");
            }
            return reports.TryAdd(report.Id, report);
        }

        /// <summary>
        /// Removes the report with the Id of the given one; false when there is none.
        /// </summary>
        public static bool Delete(this ConcurrentDictionary<Guid, MonitorReport> reports, MonitorReport report)
        {
            if (report == null)
            {
                throw new ArgumentNullException("report");
            }
            MonitorReport removed;
            return reports.TryRemove(report.Id, out removed);
        }

        /// <summary>
        /// Replaces the report with the Id of the given one; false when there is none.
        /// </summary>
        public static bool Update(this ConcurrentDictionary<Guid, MonitorReport> reports, MonitorReport report)
        {
            if (report == null)
            {
                throw new ArgumentNullException("report");
            }
            MonitorReport existing;
            while (reports.TryGetValue(report.Id, out existing))
            {
                if (reports.TryUpdate(report.Id, report, existing))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
