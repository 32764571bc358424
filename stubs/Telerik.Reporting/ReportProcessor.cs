// Stands in for Telerik Reporting; a plain replacement of its report processor: renders the document of
// an InstanceReportSource as "PDF" (text pages), "XLS" (an Excel 2003 XML workbook) or "MHTML" (a web
// archive holding one HTML page). What it writes is the document's own title, text and tables.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;

namespace Telerik.Reporting.Processing
{
    /// <summary>The rendered file.</summary>
    public class RenderingResult
    {
        /// <summary>
        /// Unlike Telerik's RenderingResult, which also gives the MIME type, file extension,
        /// document name and any errors, this one carries only the bytes.
        /// </summary>
        public RenderingResult(byte[] documentBytes)
        {
            DocumentBytes = documentBytes;
        }

        public byte[] DocumentBytes { get; private set; }
    }

    public class ReportProcessor
    {
        /// <summary>
        /// Renders the report of the source in the format (PDF, XLS or MHTML, any case).
        /// </summary>
        public RenderingResult RenderReport(string format, ReportSource reportSource)
        {
            // Only an InstanceReportSource that holds this stub's Report is accepted. Telerik's
            // processor also renders sources such as TypeReportSource and UriReportSource, which
            // throw here.
            var instance = reportSource as InstanceReportSource;
            var report = instance != null ? instance.ReportDocument as Report : null;
            if (report == null)
            {
                throw new ArgumentException("The source holds no report document.", "reportSource");
            }

            // Telerik's RenderReport also takes a device-info Hashtable and offers more formats,
            // such as XLSX, DOCX, CSV and images. Here just these three names are known, and any
            // other name throws.
            switch ((format ?? string.Empty).ToUpperInvariant())
            {
                case "PDF":
                    return new RenderingResult(RenderPdf(report));
                case "XLS":
                    return new RenderingResult(RenderXls(report));
                case "MHTML":
                    return new RenderingResult(RenderMhtml(report));
                default:
                    throw new ArgumentException(string.Format("The format '{0}' is not supported.", format), "format");
            }
        }

        private static string CellText(object value)
        {
            return value == null ? string.Empty : Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        private static int ColumnCount(Table table)
        {
            return table.Rows.Select(row => row.Length).Concat(new[] { table.Columns.Count }).Max();
        }

        private static string Cell(IList<object> row, int index)
        {
            return index < row.Count ? CellText(row[index]) : string.Empty;
        }

        #region PDF

        private const int PdfLineWidth = 100;
        private const int PdfLinesPerPage = 66;
        private const int PdfMaxColumnWidth = 40;

        /// <summary>The document as lines of fixed-width text: title, text lines, then each table aligned in columns.</summary>
        private static List<string> TextLines(Report report)
        {
            var lines = new List<string> { report.DocumentName ?? string.Empty, string.Empty };
            foreach (var item in report.Items)
            {
                var text = item as TextBox;
                if (text != null)
                {
                    lines.Add(text.Value ?? string.Empty);
                    continue;
                }

                var table = (Table)item;
                lines.Add(string.Empty);
                lines.Add(table.Title ?? string.Empty);
                int count = ColumnCount(table);
                if (count == 0)
                {
                    lines.Add("No data.");
                    continue;
                }

                var header = Enumerable.Range(0, count).Select(i => i < table.Columns.Count ? table.Columns[i] ?? string.Empty : string.Empty).ToArray();
                var cells = table.Rows.Select(row => Enumerable.Range(0, count).Select(i => Cell(row, i)).ToArray()).ToList();
                var widths = Enumerable.Range(0, count)
                    .Select(i => Math.Min(PdfMaxColumnWidth, cells.Select(row => row[i].Length).Concat(new[] { header[i].Length, 1 }).Max()))
                    .ToArray();
                Func<string[], string> join = row => string.Join("  ", row.Select((cell, i) => Fit(cell, widths[i]))).TrimEnd();
                lines.Add(join(header));
                lines.Add(join(widths.Select(width => new string('-', width)).ToArray()));
                lines.AddRange(cells.Select(join));
            }

            // Lines longer than the page is wide are wrapped.
            var wrapped = new List<string>();
            foreach (var line in lines)
            {
                for (int start = 0; start == 0 || start < line.Length; start += PdfLineWidth)
                {
                    wrapped.Add(line.Substring(start, Math.Min(PdfLineWidth, line.Length - start)));
                }
            }
            return wrapped;
        }

        private static string Fit(string cell, int width)
        {
            return cell.Length > width ? cell.Substring(0, width) : cell.PadRight(width);
        }

        /// <summary>A PDF 1.4 file of A4 pages showing the text lines in 8 pt Courier.</summary>
        private static byte[] RenderPdf(Report report)
        {
            // Unlike Telerik's PDF renderer, which lays out the report's designed pages, this
            // writes only plain text lines. Table cells are cut to 40 characters, lines wrap at
            // 100 characters, and characters outside Latin-1 become '?'.
            var lines = TextLines(report);
            var pages = new List<List<string>>();
            for (int i = 0; i < lines.Count; i += PdfLinesPerPage)
            {
                pages.Add(lines.GetRange(i, Math.Min(PdfLinesPerPage, lines.Count - i)));
            }

            // Objects: 1 catalog, 2 page tree, 3 font, then a page and its content stream per page.
            var objects = new List<byte[]>();
            var kids = string.Join(" ", pages.Select((page, i) => string.Format("{0} 0 R", 4 + 2 * i)));
            objects.Add(Ascii("<< /Type /Catalog /Pages 2 0 R >>"));
            objects.Add(Ascii(string.Format("<< /Type /Pages /Kids [{0}] /Count {1} >>", kids, pages.Count)));
            objects.Add(Ascii("<< /Type /Font /Subtype /Type1 /BaseFont /Courier /Encoding /WinAnsiEncoding >>"));
            for (int i = 0; i < pages.Count; i++)
            {
                objects.Add(Ascii(string.Format(
                    "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents {0} 0 R >>", 5 + 2 * i)));

                var content = new MemoryStream();
                Write(content, Ascii("BT\n/F1 8 Tf\n11 TL\n50 792 Td\n"));
                foreach (var line in pages[i])
                {
                    Write(content, PdfString(line));
                    Write(content, Ascii(" Tj T*\n"));
                }
                Write(content, Ascii("ET\n"));
                var stream = new MemoryStream();
                Write(stream, Ascii(string.Format("<< /Length {0} >>\nstream\n", content.Length)));
                Write(stream, content.ToArray());
                Write(stream, Ascii("\nendstream"));
                objects.Add(stream.ToArray());
            }

            var file = new MemoryStream();
            Write(file, Ascii("%PDF-1.4\n"));
            var offsets = new List<long>();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(file.Length);
                Write(file, Ascii(string.Format("{0} 0 obj\n", i + 1)));
                Write(file, objects[i]);
                Write(file, Ascii("\nendobj\n"));
            }
            long xref = file.Length;
            var table = new StringBuilder();
            table.AppendFormat("xref\n0 {0}\n0000000000 65535 f \n", objects.Count + 1);
            foreach (var offset in offsets)
            {
                table.AppendFormat("{0:D10} 00000 n \n", offset);
            }
            table.AppendFormat("trailer\n<< /Size {0} /Root 1 0 R >>\nstartxref\n{1}\n%%EOF\n", objects.Count + 1, xref);
            Write(file, Ascii(table.ToString()));
            return file.ToArray();
        }

        /// <summary>A PDF string literal: Latin-1 characters (others as '?'), with ( ) \ escaped.</summary>
        private static byte[] PdfString(string text)
        {
            var bytes = new List<byte> { (byte)'(' };
            foreach (char c in text)
            {
                if (c == '(' || c == ')' || c == '\\')
                {
                    bytes.Add((byte)'\\');
                }
                bytes.Add(c < 0x20 || (c >= 0x7F && c < 0xA0) || c > 0xFF ? (byte)'?' : (byte)c);
            }
            bytes.Add((byte)')');
            return bytes.ToArray();
        }

        private static byte[] Ascii(string text)
        {
            return Encoding.ASCII.GetBytes(text);
        }

        private static void Write(Stream stream, byte[] bytes)
        {
            stream.Write(bytes, 0, bytes.Length);
        }

        #endregion

        #region XLS

        /// <summary>An Excel 2003 XML workbook with one sheet: title, text lines, then each table.</summary>
        private static byte[] RenderXls(Report report)
        {
            // Telerik's XLS format is a binary Excel 97-2003 workbook. This stub writes XML text
            // under the same format name instead.
            var output = new MemoryStream();
            var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true };
            const string ss = "urn:schemas-microsoft-com:office:spreadsheet";
            using (var writer = XmlWriter.Create(output, settings))
            {
                writer.WriteStartDocument();
                writer.WriteProcessingInstruction("mso-application", "progid=\"Excel.Sheet\"");
                writer.WriteStartElement(string.Empty, "Workbook", ss);
                writer.WriteAttributeString("xmlns", "ss", null, ss);
                writer.WriteStartElement(string.Empty, "Styles", ss);
                writer.WriteStartElement(string.Empty, "Style", ss);
                writer.WriteAttributeString("ss", "ID", ss, "Bold");
                writer.WriteStartElement(string.Empty, "Font", ss);
                writer.WriteAttributeString("ss", "Bold", ss, "1");
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteStartElement(string.Empty, "Worksheet", ss);
                writer.WriteAttributeString("ss", "Name", ss, "Report");
                writer.WriteStartElement(string.Empty, "Table", ss);

                Action<IEnumerable<object>, bool> row = (values, bold) =>
                {
                    writer.WriteStartElement(string.Empty, "Row", ss);
                    foreach (var value in values)
                    {
                        writer.WriteStartElement(string.Empty, "Cell", ss);
                        if (bold)
                        {
                            writer.WriteAttributeString("ss", "StyleID", ss, "Bold");
                        }
                        writer.WriteStartElement(string.Empty, "Data", ss);
                        bool number = value is int || value is long || value is short || value is byte || value is double || value is float || value is decimal;
                        writer.WriteAttributeString("ss", "Type", ss, number ? "Number" : "String");
                        writer.WriteString(number ? Convert.ToString(value, CultureInfo.InvariantCulture) : CellText(value));
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                };

                row(new object[] { report.DocumentName }, true);
                foreach (var item in report.Items)
                {
                    var text = item as TextBox;
                    if (text != null)
                    {
                        row(new object[] { text.Value }, false);
                        continue;
                    }

                    var table = (Table)item;
                    row(new object[0], false);
                    row(new object[] { table.Title }, true);
                    if (ColumnCount(table) == 0)
                    {
                        row(new object[] { "No data." }, false);
                        continue;
                    }
                    row(table.Columns, true);
                    foreach (var values in table.Rows)
                    {
                        row(values, false);
                    }
                }

                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
            return output.ToArray();
        }

        #endregion

        #region MHTML

        /// <summary>A MIME web archive (multipart/related) holding the report as one HTML page.</summary>
        private static byte[] RenderMhtml(Report report)
        {
            // Telerik's MHTML renderer reproduces the report's design. This page carries only
            // unstyled headings, paragraphs and bordered tables.
            var html = new StringBuilder();
            html.Append("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>")
                .Append(WebUtility.HtmlEncode(report.DocumentName)).Append("</title></head>\n<body>\n<h1>")
                .Append(WebUtility.HtmlEncode(report.DocumentName)).Append("</h1>\n");
            foreach (var item in report.Items)
            {
                var text = item as TextBox;
                if (text != null)
                {
                    html.Append("<p>").Append(WebUtility.HtmlEncode(text.Value)).Append("</p>\n");
                    continue;
                }

                var table = (Table)item;
                html.Append("<h2>").Append(WebUtility.HtmlEncode(table.Title)).Append("</h2>\n");
                if (ColumnCount(table) == 0)
                {
                    html.Append("<p>No data.</p>\n");
                    continue;
                }
                html.Append("<table border=\"1\" cellspacing=\"0\" cellpadding=\"3\">\n<tr>");
                foreach (var column in table.Columns)
                {
                    html.Append("<th>").Append(WebUtility.HtmlEncode(column)).Append("</th>");
                }
                html.Append("</tr>\n");
                foreach (var values in table.Rows)
                {
                    html.Append("<tr>");
                    foreach (var value in values)
                    {
                        html.Append("<td>").Append(WebUtility.HtmlEncode(CellText(value))).Append("</td>");
                    }
                    html.Append("</tr>\n");
                }
                html.Append("</table>\n");
            }
            html.Append("</body></html>\n");

            string boundary = "----=_NextPart_" + Guid.NewGuid().ToString("N");
            var mime = new StringBuilder();
            mime.Append("MIME-Version: 1.0\r\n")
                .AppendFormat("Content-Type: multipart/related; boundary=\"{0}\"; type=\"text/html\"\r\n\r\n", boundary)
                .AppendFormat("--{0}\r\n", boundary)
                .Append("Content-Type: text/html; charset=\"utf-8\"\r\n")
                .Append("Content-Transfer-Encoding: base64\r\n")
                .Append("Content-Location: report.htm\r\n\r\n")
                .Append(Convert.ToBase64String(Encoding.UTF8.GetBytes(html.ToString()), Base64FormattingOptions.InsertLineBreaks))
                .AppendFormat("\r\n\r\n--{0}--\r\n", boundary);
            return Encoding.ASCII.GetBytes(mime.ToString());
        }

        #endregion
    }
}
