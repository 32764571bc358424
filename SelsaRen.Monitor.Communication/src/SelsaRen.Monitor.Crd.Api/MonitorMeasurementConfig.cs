using System;
using SelsaRen.Monitor.Shared.DotNet;

namespace SelsaRen.Monitor.Crd.Api
{
    /// <summary>
    /// Configuration of one measurement for a group, machine, server or database. The console
    /// derives an editable row from it, which overrides the virtual members.
    /// </summary>
    public class MonitorMeasurementConfig : NotifyPropertyChanged
    {
        public Guid Id { get; set; }

        public Guid MeasurementId { get; set; }

        public Guid SourceId { get; set; }

        public Guid GroupId { get; set; }

        public Guid? MachineId { get; set; }

        public Guid? ServerId { get; set; }

        public Guid? DatabaseId { get; set; }

        /// <summary>
        /// True for a template configuration.
        /// </summary>
        public bool Config { get; set; }

        public virtual bool Enabled { get; set; }

        public virtual long Period { get; set; }

        public virtual bool AlertEnabled { get; set; }

        public char AlertOperator { get; set; }

        public virtual int AlertThresholdCounter { get; set; }

        public virtual double? AlertThresholdValueLow { get; set; }

        public virtual double? AlertThresholdValueMedium { get; set; }

        public virtual double? AlertThresholdValueHigh { get; set; }

        public bool AlertUsingBaselines { get; set; }

        public Guid? AlertActionProfileId { get; set; }

        public Guid? EmailProfileId { get; set; }
    }
}
