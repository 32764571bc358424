// Stand-in for the commercial General SQL Parser (gudusoft.gsqlparser): the parser object the
// console feeds SQL text and asks for an RTF rendering of it.
using System;
using gudusoft.gsqlparser.Units;

namespace gudusoft.gsqlparser
{
    /// <summary>SQL dialect of the parser.</summary>
    public enum TDbVendor
    {
        DbVMssql
    }

    /// <summary>Output format of <see cref="TGSqlParser.ToRTF"/>.</summary>
    public enum TOutputFmt
    {
        ofRTFText
    }

    /// <summary>Holder of the SQL text to format.</summary>
    public class TSqlText
    {
        public string Text { get; set; }
    }

    /// <summary>
    /// Formats the SQL in <see cref="SqlText"/> with the global options in <see cref="lzbasetype.gFmtOpt"/>.
    /// </summary>
    public class TGSqlParser
    {
        public TGSqlParser(TDbVendor vendor)
        {
            DbVendor = vendor;
            SqlText = new TSqlText();
        }

        public TDbVendor DbVendor { get; private set; }

        public TSqlText SqlText { get; private set; }

        /// <summary>
        /// Lays the SQL text out and returns it as an RTF document with highlighted keywords,
        /// strings and comments (ASCII only: other characters are RTF unicode escapes).
        /// </summary>
        public string ToRTF(TOutputFmt format)
        {
            if (format != TOutputFmt.ofRTFText)
            {
                throw new ArgumentOutOfRangeException("format");
            }
            TFmtOpt options = lzbasetype.gFmtOpt;
            var tokens = SqlTokenizer.Tokenize(SqlText.Text ?? string.Empty);
            var segments = new SqlLayout(options).Format(tokens);
            return RtfWriter.Write(segments, options);
        }
    }
}
