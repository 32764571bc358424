// Stands in for Telerik Reporting; a plain replacement of the report source types: what a report
// viewer shows or ReportProcessor renders.
namespace Telerik.Reporting
{
    /// <summary>A report made ready for viewing or export.</summary>
    public interface IReportDocument
    {
    }

    /// <summary>Where a viewer or exporter gets its report from.</summary>
    public abstract class ReportSource
    {
    }

    /// <summary>A report source holding an already built report document.</summary>
    public class InstanceReportSource : ReportSource
    {
        public IReportDocument ReportDocument { get; set; }
    }
}
