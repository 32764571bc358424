// Stands in for Telerik Reporting; a plain replacement of the report document: a title followed by
// text lines and tables of rows, in order. ReportProcessor writes it as PDF, XLS or MHTML and the WPF
// viewer stand-in shows it.
using System.Collections.Generic;

namespace Telerik.Reporting
{
    /// <summary>A built report: its title (DocumentName) and its items.</summary>
    public class Report : IReportDocument
    {
        private readonly List<ReportItemBase> m_items = new List<ReportItemBase>();

        public string DocumentName { get; set; }

        public List<ReportItemBase> Items
        {
            get { return m_items; }
        }
    }

    public abstract class ReportItemBase
    {
    }

    /// <summary>One line of text.</summary>
    public class TextBox : ReportItemBase
    {
        public string Value { get; set; }
    }

    /// <summary>A table under its title: column headers, then rows of cell values.</summary>
    public class Table : ReportItemBase
    {
        private readonly List<string> m_columns = new List<string>();
        private readonly List<object[]> m_rows = new List<object[]>();

        public string Title { get; set; }

        public List<string> Columns
        {
            get { return m_columns; }
        }

        public List<object[]> Rows
        {
            get { return m_rows; }
        }
    }
}
