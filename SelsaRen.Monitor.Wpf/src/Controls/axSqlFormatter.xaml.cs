/*
 * Displays SQL text as formatted, highlighted RTF in the SqlFormmater document. Setting the Text
 * dependency property runs TextPropertyChanged, which calls SetFormattedText. That method gets RTF
 * from FormatQuery and loads it into the document, replacing its content. Formatting options are
 * set on lzbasetype.gFmtOpt in the constructor, before the SQL Server parser used by FormatQuery
 * is created.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using SelsaRen.Common.Logging;
using gudusoft.gsqlparser;
using gudusoft.gsqlparser.Units;

namespace SelsaRen.Monitor.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for axSqlFormatter.xaml
    /// </summary>
    public partial class axSqlFormatter : UserControl
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(axSqlFormatter),
            new PropertyMetadata(string.Empty, TextPropertyChanged));

        /// <summary>
        /// Created in SetupFormatterOptions for the SQL Server dialect and reused for every Text
        /// change on this instance.
        /// </summary>
        private TGSqlParser sqlparser;

        private static void TextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var formatter = d as axSqlFormatter;
            if (formatter == null)
            {
                formatter.SetFormattedText(string.Empty);
                return;
            }
            formatter.SetFormattedText(e.NewValue as string);
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public axSqlFormatter()
        {
            InitializeComponent();
            SetupFormatterOptions();
        }

        private void SetupFormatterOptions()
        {
            lzbasetype.gFmtOpt.Select_Columnlist_Style = TAlignStyle.asAlignByColumn; //align selected columns as columns, -//- for aliases
            lzbasetype.gFmtOpt.Select_Columnlist_Comma = TLinefeedsCommaOption.lfAfterComma;
            lzbasetype.gFmtOpt.SelectItemInNewLine = false; // if false -> all selected columns will be placed in one line, if true -> all selected columns will be placed in individual lines
            lzbasetype.gFmtOpt.AlignAliasInSelectList = true;
            lzbasetype.gFmtOpt.TreatDistinctAsVirtualColumn = false;
            lzbasetype.gFmtOpt.linenumber_enabled = false;

            // Highlighting element 0 gets a green, bold, non-italic, non-struck, non-underlined
            // style.
            lzbasetype.gFmtOpt.HighlightingElements[0].SetForegroundInRGB("#008000");
            lzbasetype.gFmtOpt.HighlightingElements[0].StyleBold = true;
            lzbasetype.gFmtOpt.HighlightingElements[0].StyleItalic = false;
            lzbasetype.gFmtOpt.HighlightingElements[0].StyleStrikeout = false;
            lzbasetype.gFmtOpt.HighlightingElements[0].StyleUnderline = false;

            sqlparser = new TGSqlParser(TDbVendor.DbVMssql);
        }

        private string FormatQuery(string query)
        {
            try
            {
                sqlparser.SqlText.Text = query;

                // On any parser failure the exception is logged and the raw query is returned
                // as plain RTF, line by line, so that the load below still shows it.
                return sqlparser.ToRTF(TOutputFmt.ofRTFText);
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                // Only "\n" becomes \par, so a "\r" in the query is passed through as text.
                return @"{\rtf1 " + GetRtfUnicodeEscapedString(query).Replace("\n", @"\par ") + "}";
            }
        }

        private void SetFormattedText(string text)
        {
            // Null or empty text is shown as "N/A", so the document never loads an empty RTF body.
            if (string.IsNullOrEmpty(text))
            {
                text = "N/A";
            }

            var enc = new UTF8Encoding();
            // The RTF string is encoded to UTF-8 bytes so that TextRange.Load can read it from a
            // stream.
            var rtfBytes = enc.GetBytes(FormatQuery(text));

            using (var sqlTextMemoryStream = new MemoryStream(rtfBytes))
            {
                // The range spans the whole document, so Load replaces all previous content.
                TextRange range = new TextRange(SqlFormmater.Document.ContentStart, SqlFormmater.Document.ContentEnd);
                range.Load(sqlTextMemoryStream, DataFormats.Rtf);
            }
        }

        private static string GetRtfUnicodeEscapedString(string s)
        {
            var sb = new StringBuilder();
            foreach (char c in s)
            {
                switch (c)
                {
                    case '\\':
                    case '{':
                    case '}':
                        sb.Append(@"\" + c);
                        break;

                    default:
                        if (c <= 0x7f)
                            sb.Append(c);
                        else
                            sb.Append(@"\u" + System.Convert.ToUInt32(c) + "?");
                        break;
                }
            }
            return sb.ToString();
        }
    }
}
