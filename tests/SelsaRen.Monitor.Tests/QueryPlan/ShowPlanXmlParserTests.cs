/*
 * Tests ShowPlanXmlParser.Load on a saved plan deployed beside the test binaries. It also checks
 * temporary files holding XML that is not a plan, or plain text, for which Load is expected to
 * return null rather than throw.
 */
using System.IO;
using System.Linq;
using System.Text;
using QueryExecutionPlanViewer;
using Xunit;

namespace SelsaRen.Monitor.Tests.QueryPlan
{
    public class ShowPlanXmlParserTests
    {
        /// <summary>
        /// The path is resolved from the app domain base directory, so the sample must be copied
        /// under QueryPlan into the test output.
        /// </summary>
        private static readonly string Sample = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "QueryPlan", "sample.sqlplan");

        [Fact]
        public void A_saved_plan_is_read_into_its_operator_tree()
        {
            var plan = ShowPlanXmlParser.Load(Sample);

            Assert.Equal("1.2", plan.Version);
            // The sample holds one statement with one root operator, whose two children must come
            // back in the order scan, then seek.
            var root = plan.Statements.Single().RelOps.Single();
            Assert.Equal("Nested Loops", root.PhysicalOp);
            Assert.Equal("Inner Join", root.LogicalOp);
            Assert.Equal(new[] { "Clustered Index Scan", "Clustered Index Seek" }, root.Children.Select(c => c.PhysicalOp));
        }

        [Theory]
        [InlineData("<a/>")]
        [InlineData("no plan")]
        public void A_file_that_is_no_plan_gives_none(string text)
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, text, Encoding.UTF8);
            // Deleting in finally removes the temp file even when the assertion fails.
            try
            {
                Assert.Null(ShowPlanXmlParser.Load(file));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
