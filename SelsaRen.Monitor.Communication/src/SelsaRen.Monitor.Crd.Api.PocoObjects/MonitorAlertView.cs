using System;
using SelsaRen.Monitor.Shared.DotNet;

namespace SelsaRen.Monitor.Crd.Api.PocoObjects
{
    /// <summary>
    /// Alert summary of one measurement on a server or database over a time span. The console
    /// derives a row from it that overrides the virtual members.
    /// </summary>
    public class MonitorAlertView : NotifyPropertyChanged
    {
        public Guid Id { get; set; }

        public Guid MeasurementId { get; set; }

        public Guid SourceId { get; set; }

        public Guid ServerId { get; set; }

        public Guid? DatabaseId { get; set; }

        public string Caption { get; set; }

        public string MachineName { get; set; }

        public string ServerName { get; set; }

        public string DatabaseName { get; set; }

        public DateTimeOffset FromTime { get; set; }

        public virtual DateTimeOffset ToTime { get; set; }

        public virtual int LowAlerts { get; set; }

        public virtual int MediumAlerts { get; set; }

        public virtual int HighAlerts { get; set; }

        public int TotalAlerts
        {
            get { return LowAlerts + MediumAlerts + HighAlerts; }
        }
    }
}
