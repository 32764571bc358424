using System;
using System.IO;
using SelsaRen.Monitor.Wpf.ViewModels;
using Xunit;

namespace SelsaRen.Monitor.Tests.Console
{
    /// <summary>
    /// The exported reports list, which shows every file of the documents folder.
    /// </summary>
    public class ReportTests
    {
        [Fact]
        public void A_file_without_extension_is_listed_without_format()
        {
            var report = new ExportedReportViewModel("notes", Path.Combine(Path.GetTempPath(), "notes"), DateTime.Now, null);

            Assert.Null(report.Format);
            Assert.Equal("PDF", new ExportedReportViewModel("Summary.pdf", Path.Combine(Path.GetTempPath(), "Summary.pdf"), DateTime.Now, null).Format);
        }
    }
}
