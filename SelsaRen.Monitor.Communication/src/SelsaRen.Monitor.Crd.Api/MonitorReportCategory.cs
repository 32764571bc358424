/*
 * Report category; MonitorReport rows refer to it through CategoryId.
 */
using System;

namespace SelsaRen.Monitor.Crd.Api
{
    public class MonitorReportCategory
    {
        public Guid Id { get; set; }

        public string Name { get; set; }
    }
}
