using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using SelsaRen.Monitor.Crd.Api;
using SelsaRen.Monitor.Reporting.Model;
using Telerik.Reporting;
using Telerik.Reporting.Processing;
using ReportParameters = SelsaRen.Monitor.Reporting.Model.ReportParameters;

namespace SelsaRen.Monitor.Reporting.InputOutput
{
    /// <summary>
    /// Reads report definitions, builds reports from the data the fetch callbacks return and
    /// writes them to files.
    /// </summary>
    /// <remarks>
    /// A definition is XML:
    /// <code>
    /// &lt;Report Title="Instances"&gt;
    ///   &lt;Table Title="Waits" Query="SELECT ... WHERE ServerId = @ServerId AND Time BETWEEN @Start AND @End" For="Instance" /&gt;
    ///   &lt;ServerDetail Title="Version" Measurement="{measurement id}" /&gt;
    /// &lt;/Report&gt;
    /// </code>
    /// A Table runs its Query once (For left out) or once per selected Machine, Instance or Database,
    /// with the parameters @Start and @End, and @MachineId/@MachineName, @ServerId/@ServerName or
    /// @DatabaseId/@DatabaseName/@ServerId of its target. Its rows come with a header row, or, with
    /// RowNumbers="true", as records with a row number. A ServerDetail lists the value of a
    /// measurement for each selected instance.
    /// </remarks>
    public static class Generator
    {
        /// <summary>
        /// Runs a query with its parameters; the rows come as name/value records, with a row number when asked.
        /// </summary>
        public static Func<string, Dictionary<string, object>, bool, List<Dictionary<string, object>>> FetchDataAsDictionariesCallback { get; set; }

        /// <summary>
        /// Runs a query with its parameters; the rows come as value arrays, headed by the column names when asked.
        /// </summary>
        public static Func<string, Dictionary<string, object>, bool, List<object[]>> FetchDataCallback { get; set; }

        /// <summary>
        /// Gets the value of a measurement for an instance.
        /// </summary>
        public static Func<MonitorServer, Guid, object> FetchServerDetailCallback { get; set; }

        /// <summary>
        /// Reads a report definition; an ApplicationException tells what is wrong with it.
        /// </summary>
        public static ReportNode Read(string metadata)
        {
            ReportNode report;
            string errorMessage;
            if (!TryRead(metadata, out report, out errorMessage))
            {
                throw new ApplicationException(string.Format("The report definition is not valid: {0}", errorMessage));
            }
            return report;
        }

        /// <summary>
        /// Reads a report definition; false, with the reason, when it is not valid.
        /// </summary>
        public static bool TryRead(string definition, out ReportNode report, out string errorMessage)
        {
            report = null;
            errorMessage = null;
            try
            {
                report = Parse(XDocument.Parse(definition ?? string.Empty, LoadOptions.SetLineInfo).Root);
                return true;
            }
            catch (XmlException ex)
            {
                errorMessage = ex.Message;
            }
            catch (ApplicationException ex)
            {
                errorMessage = ex.Message;
            }
            return false;
        }

        private static ReportNode Parse(XElement root)
        {
            if (root.Name != "Report")
            {
                throw Invalid(root, "the root element must be <Report>.");
            }
            CheckAttributes(root, "Title");

            var report = new ReportNode { Title = (string)root.Attribute("Title") };
            foreach (var element in root.Elements())
            {
                if (element.HasElements)
                {
                    throw Invalid(element, string.Format("<{0}> holds no elements.", element.Name));
                }

                if (element.Name == "Table")
                {
                    CheckAttributes(element, "Title", "Query", "For", "RowNumbers");
                    var table = new TableNode { Title = (string)element.Attribute("Title"), Query = (string)element.Attribute("Query") };
                    if (string.IsNullOrWhiteSpace(table.Query))
                    {
                        throw Invalid(element, "<Table> needs a Query.");
                    }

                    var target = (string)element.Attribute("For");
                    if (target != null)
                    {
                        if (!Enum.IsDefined(typeof(ReportTarget), target))
                        {
                            throw Invalid(element, "For must be Report, Machine, Instance or Database.");
                        }
                        table.For = (ReportTarget)Enum.Parse(typeof(ReportTarget), target);
                    }

                    var rowNumbersText = (string)element.Attribute("RowNumbers");
                    bool rowNumbers = false;
                    if (rowNumbersText != null && !bool.TryParse(rowNumbersText, out rowNumbers))
                    {
                        throw Invalid(element, "RowNumbers must be true or false.");
                    }
                    table.RowNumbers = rowNumbers;
                    report.Sections.Add(table);
                }
                else if (element.Name == "ServerDetail")
                {
                    CheckAttributes(element, "Title", "Measurement");
                    Guid measurementId;
                    if (!Guid.TryParse((string)element.Attribute("Measurement"), out measurementId))
                    {
                        throw Invalid(element, "<ServerDetail> needs the id of a Measurement.");
                    }
                    report.Sections.Add(new ServerDetailNode { Title = (string)element.Attribute("Title"), MeasurementId = measurementId });
                }
                else
                {
                    throw Invalid(element, string.Format("<{0}> is not known; a report holds <Table> and <ServerDetail>.", element.Name));
                }
            }
            return report;
        }

        private static void CheckAttributes(XElement element, params string[] names)
        {
            foreach (var attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                if (!names.Contains(attribute.Name.ToString()))
                {
                    throw Invalid(element, string.Format("<{0}> has no attribute {1}.", element.Name, attribute.Name));
                }
            }
        }

        private static ApplicationException Invalid(XElement element, string message)
        {
            return new ApplicationException(string.Format("Line {0}: {1}", ((IXmlLineInfo)element).LineNumber, message));
        }

        /// <summary>
        /// Builds the report: its title, the time range and selections it was run for, then a table
        /// per section (or per section and target) from the data the callbacks fetch.
        /// </summary>
        public static Report Generate(ReportNode report, ReportParameters parameters)
        {
            if (report == null)
            {
                throw new ArgumentNullException("report");
            }
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }

            var document = new Report { DocumentName = report.Title };
            document.Items.Add(new TextBox { Value = string.Format("Period: {0} - {1}", Format(parameters.Start), Format(parameters.End)) });
            AddSelection(document, "Machines", parameters.SelectedMachines.Select(m => m.MachineName));
            AddSelection(document, "Instances", parameters.SelectedServerInstances.Select(s => s.ServerFullName));
            AddSelection(document, "Databases", parameters.SelectedDatabases.Select(d => d.DatabaseName));

            foreach (var section in report.Sections)
            {
                var table = section as TableNode;
                if (table != null)
                {
                    AddTables(document, table, parameters);
                }
                else
                {
                    AddServerDetails(document, (ServerDetailNode)section, parameters);
                }
            }
            return document;
        }

        private static string Format(DateTimeOffset time)
        {
            return time.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
        }

        private static void AddSelection(Report document, string label, IEnumerable<string> names)
        {
            var list = names.ToList();
            if (list.Count > 0)
            {
                document.Items.Add(new TextBox { Value = string.Format("{0}: {1}", label, string.Join(", ", list)) });
            }
        }

        private static void AddTables(Report document, TableNode node, ReportParameters parameters)
        {
            // One query per target: its name and the query parameters of it.
            var runs = new List<KeyValuePair<string, Dictionary<string, object>>>();
            switch (node.For)
            {
                case ReportTarget.Machine:
                    runs.AddRange(parameters.SelectedMachines.Select(m => Run(parameters, m.MachineName, "@MachineId", m.Id, "@MachineName", m.MachineName)));
                    break;
                case ReportTarget.Instance:
                    runs.AddRange(parameters.SelectedServerInstances.Select(s => Run(parameters, s.ServerFullName, "@ServerId", s.Id, "@ServerName", s.ServerFullName)));
                    break;
                case ReportTarget.Database:
                    runs.AddRange(parameters.SelectedDatabases.Select(d => Run(parameters, d.DatabaseName, "@DatabaseId", d.Id, "@DatabaseName", d.DatabaseName, "@ServerId", d.ParentId)));
                    break;
                default:
                    runs.Add(Run(parameters, null));
                    break;
            }

            if (runs.Count == 0)
            {
                document.Items.Add(new TextBox { Value = string.Format("{0}: no {1} selected.", node.Title, node.For.ToString().ToLowerInvariant()) });
            }

            foreach (var run in runs)
            {
                var table = new Table
                {
                    Title = run.Key == null ? node.Title : string.IsNullOrEmpty(node.Title) ? run.Key : string.Format("{0} - {1}", node.Title, run.Key)
                };
                if (node.RowNumbers)
                {
                    var fetch = Callback(FetchDataAsDictionariesCallback, "FetchDataAsDictionariesCallback");
                    var records = Fetch(table.Title, () => fetch(node.Query, run.Value, true));
                    if (records != null)
                    {
                        table.Columns.AddRange(records.SelectMany(record => record.Keys).Distinct());
                        table.Rows.AddRange(records.Select(record => table.Columns.Select(column => { object value; return record.TryGetValue(column, out value) ? value : null; }).ToArray()));
                    }
                }
                else
                {
                    var fetch = Callback(FetchDataCallback, "FetchDataCallback");
                    var rows = Fetch(table.Title, () => fetch(node.Query, run.Value, true));
                    if (rows != null && rows.Count > 0)
                    {
                        table.Columns.AddRange(rows[0].Select(name => Convert.ToString(name, CultureInfo.InvariantCulture)));
                        table.Rows.AddRange(rows.Skip(1));
                    }
                }
                document.Items.Add(table);
            }
        }

        private static KeyValuePair<string, Dictionary<string, object>> Run(ReportParameters parameters, string name, params object[] namesAndValues)
        {
            var values = new Dictionary<string, object> { { "@Start", parameters.Start }, { "@End", parameters.End } };
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                values[(string)namesAndValues[i]] = namesAndValues[i + 1];
            }
            return new KeyValuePair<string, Dictionary<string, object>>(name, values);
        }

        private static void AddServerDetails(Report document, ServerDetailNode node, ReportParameters parameters)
        {
            var title = string.IsNullOrEmpty(node.Title) ? "Value" : node.Title;
            var table = new Table { Title = title };
            table.Columns.Add("Instance");
            table.Columns.Add(title);
            foreach (var server in parameters.SelectedServerInstances)
            {
                var fetch = Callback(FetchServerDetailCallback, "FetchServerDetailCallback");
                var value = Fetch(title, () => fetch(server, node.MeasurementId));
                table.Rows.Add(new[] { server.ServerFullName, value });
            }
            document.Items.Add(table);
        }

        private static T Callback<T>(T callback, string name) where T : class
        {
            if (callback == null)
            {
                throw new InvalidOperationException(string.Format("Generator.{0} is not set.", name));
            }
            return callback;
        }

        /// <summary>
        /// Runs a fetch; a failure of the service comes out as an ApplicationException naming the section.
        /// </summary>
        private static T Fetch<T>(string title, Func<T> fetch)
        {
            try
            {
                return fetch();
            }
            catch (Exception ex) when (!(ex is ApplicationException))
            {
                throw new ApplicationException(string.Format("The data of '{0}' could not be fetched.", title), ex);
            }
        }

        /// <summary>
        /// Writes the report of the source to the file in the format (PDF, XLS or MHTML).
        /// </summary>
        public static void ExportReport(ReportSource source, string format, string fileName)
        {
            var result = new ReportProcessor().RenderReport(format, source);
            try
            {
                File.WriteAllBytes(fileName, result.DocumentBytes);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                throw new ApplicationException(string.Format("The report could not be written to {0}.", fileName), ex);
            }
        }
    }
}
