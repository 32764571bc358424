/*
 * Tests Generator, which parses an XML report definition with Read or TryRead and builds a Telerik
 * report document from it with Generate. Data comes through the static FetchDataCallback and
 * FetchDataAsDictionariesCallback delegates. These tests replace the delegates with fakes that
 * record the parameter values or throw. Because the delegates are static, a fake set by one test
 * stays in place for the tests that run after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelsaRen.Monitor.Crd.Api;
using SelsaRen.Monitor.Reporting.InputOutput;
using SelsaRen.Monitor.Reporting.Model;
using Telerik.Reporting;
using Xunit;

namespace SelsaRen.Monitor.Tests.Reporting
{
    /// <summary>
    /// The report logic: a definition is read, then built into a document from the data the
    /// service returns (the callbacks stand where the console calls the service).
    /// </summary>
    public class GeneratorTests
    {
        private static readonly DateTimeOffset Start = new DateTimeOffset(2026, 1, 1, 8, 0, 0, TimeSpan.Zero);

        [Fact]
        public void A_table_for_instances_runs_its_query_once_per_selected_instance()
        {
            var calls = new List<Dictionary<string, object>>();
            // The fake returns a header row and then one data row that echoes @ServerName. The
            // assertions show that the first row becomes the table's column names.
            Generator.FetchDataCallback = (query, values, header) =>
            {
                calls.Add(values);
                return new List<object[]> { new object[] { "Name", "Count" }, new object[] { values["@ServerName"], 3 } };
            };
            // The second server has no ServerName. Its table title therefore shows only HOST2,
            // while the first combines machine and server into HOST\SQL1.
            var servers = new[] { new MonitorServer { Id = Guid.NewGuid(), MachineName = "HOST", ServerName = "SQL1" }, new MonitorServer { Id = Guid.NewGuid(), MachineName = "HOST2" } };
            var parameters = new ReportParameters(Start, Start.AddDays(1));
            parameters.SelectedServerInstances.AddRange(servers);

            // For="Instance" makes Generate repeat the table once per selected instance and append
            // that instance's name to the title.
            var report = Generator.Read("<Report Title=\"Sizes\"><Table Title=\"Files\" Query=\"SELECT 1\" For=\"Instance\"/></Report>");
            var document = Generator.Generate(report, parameters);

            Assert.Equal("Sizes", document.DocumentName);
            var tables = document.Items.OfType<Table>().ToList();
            Assert.Equal(new[] { "Files - HOST\\SQL1", "Files - HOST2" }, tables.Select(t => t.Title));
            Assert.Equal(new[] { "Name", "Count" }, tables[0].Columns);
            Assert.Equal("HOST\\SQL1", tables[0].Rows.Single()[0]);
            // The recorded calls follow instance order, so index 1 holds the second server's
            // @ServerId.
            Assert.Equal(servers[1].Id, calls[1]["@ServerId"]);
            Assert.Equal(Start, calls[0]["@Start"]);
        }

        [Fact]
        public void A_table_for_a_target_with_nothing_selected_says_so()
        {
            var report = Generator.Read("<Report Title=\"Sizes\"><Table Title=\"Files\" Query=\"SELECT 1\" For=\"Database\"/></Report>");
            // No database is selected, so the Database table is expected to become a text box that
            // names the section.
            var document = Generator.Generate(report, new ReportParameters(Start, Start));

            Assert.Empty(document.Items.OfType<Table>());
            Assert.Contains(document.Items.OfType<TextBox>(), t => t.Value == "Files: no database selected.");
        }

        [Fact]
        public void A_failing_fetch_names_the_section()
        {
            // RowNumbers routes this table through FetchDataAsDictionariesCallback, the only
            // delegate made to throw. Generate is expected to wrap the timeout in an
            // ApplicationException whose message names the table title.
            Generator.FetchDataAsDictionariesCallback = (query, values, rowNumbers) => { throw new TimeoutException(); };
            var report = Generator.Read("<Report><Table Title=\"Waits\" Query=\"SELECT 1\" RowNumbers=\"true\"/></Report>");

            var error = Assert.Throws<ApplicationException>(() => Generator.Generate(report, new ReportParameters(Start, Start)));
            Assert.Contains("Waits", error.Message);
            Assert.IsType<TimeoutException>(error.InnerException);
        }

        /// <summary>
        /// Each row breaks the definition in a different way: an empty Chart, a Table without
        /// Query, an unknown For value after a newline, a ServerDetail with Measurement abc, and
        /// unclosed XML.
        /// </summary>
        [Theory]
        [InlineData("<Report><Chart/></Report>")]
        [InlineData("<Report><Table Title=\"x\"/></Report>")]
        [InlineData("<Report>\n<Table Query=\"q\" For=\"Planet\"/></Report>")]
        [InlineData("<Report><ServerDetail Measurement=\"abc\"/></Report>")]
        [InlineData("<Report")]
        public void An_invalid_definition_is_refused_with_its_reason(string definition)
        {
            ReportNode report;
            string reason;

            // TryRead must refuse with a non-empty reason, and Read must throw for the same input,
            // so both entry points agree on every row.
            Assert.False(Generator.TryRead(definition, out report, out reason));
            Assert.False(string.IsNullOrEmpty(reason));
            Assert.Throws<ApplicationException>(() => Generator.Read(definition));
        }
    }
}
