using System;
using System.Collections.Generic;

namespace SelsaRen.Monitor.Reporting.Model
{
    /// <summary>
    /// A report definition as read by Generator: its title and its sections, in order.
    /// </summary>
    public class ReportNode
    {
        private readonly List<SectionNode> m_sections = new List<SectionNode>();

        public string Title { get; set; }

        public List<SectionNode> Sections
        {
            get { return m_sections; }
        }
    }

    /// <summary>
    /// One part of a report, shown as a table under its title.
    /// </summary>
    public abstract class SectionNode
    {
        public string Title { get; set; }
    }

    /// <summary>
    /// The rows of a query run on the service's database. With a target the query runs once per
    /// selected machine, instance or database, giving one table each.
    /// </summary>
    public class TableNode : SectionNode
    {
        public string Query { get; set; }

        public ReportTarget For { get; set; }

        /// <summary>
        /// The rows are fetched as name/value records with a row number added.
        /// </summary>
        public bool RowNumbers { get; set; }
    }

    /// <summary>
    /// A detail of each selected instance: the value of a measurement.
    /// </summary>
    public class ServerDetailNode : SectionNode
    {
        public Guid MeasurementId { get; set; }
    }

    /// <summary>
    /// What a table's query is run for.
    /// </summary>
    public enum ReportTarget
    {
        /// <summary>
        /// Once for the whole report.
        /// </summary>
        Report,
        Machine,
        Instance,
        Database
    }
}
