// Stand-in for the commercial General SQL Parser (gudusoft.gsqlparser): writes the laid-out SQL as
// an RTF document in the highlighting styles of the format options.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using gudusoft.gsqlparser.Units;

namespace gudusoft.gsqlparser
{
    internal static class RtfWriter
    {
        /// <summary>Returns the RTF document; it holds only ASCII characters.</summary>
        internal static string Write(List<Segment> segments, TFmtOpt options)
        {
            THighlightElement[] styles = options.HighlightingElements;
            var rtf = new StringBuilder(@"{\rtf1\ansi\ansicpg1252\deff0{\fonttbl{\f0\fmodern\fcharset0 Courier New;}}{\colortbl ;");
            foreach (THighlightElement style in styles)
            {
                rtf.AppendFormat(CultureInfo.InvariantCulture, @"\red{0}\green{1}\blue{2};",
                    (style.Foreground >> 16) & 0xFF, (style.Foreground >> 8) & 0xFF, style.Foreground & 0xFF);
            }
            rtf.Append(@"}\f0\fs20 ");

            int lineCount = 1;
            foreach (Segment segment in segments)
            {
                foreach (char c in segment.Text) if (c == '\n') lineCount++;
            }
            int width = lineCount.ToString(CultureInfo.InvariantCulture).Length;
            int line = 1;
            bool lineStart = true;

            foreach (Segment segment in segments)
            {
                string[] parts = segment.Text.Split('\n');
                for (int p = 0; p < parts.Length; p++)
                {
                    if (p > 0)
                    {
                        rtf.Append("\\par\r\n");
                        line++;
                        lineStart = true;
                    }
                    if (parts[p].Length == 0) continue;
                    if (lineStart && options.linenumber_enabled)
                    {
                        rtf.Append(line.ToString(CultureInfo.InvariantCulture).PadLeft(width)).Append(' ');
                    }
                    lineStart = false;
                    if (segment.Element >= 0 && segment.Element < styles.Length)
                    {
                        THighlightElement style = styles[segment.Element];
                        rtf.Append("{\\cf").Append(segment.Element + 1);
                        if (style.StyleBold) rtf.Append("\\b");
                        if (style.StyleItalic) rtf.Append("\\i");
                        if (style.StyleStrikeout) rtf.Append("\\strike");
                        if (style.StyleUnderline) rtf.Append("\\ul");
                        rtf.Append(' ');
                        Escape(rtf, parts[p]);
                        rtf.Append('}');
                    }
                    else
                    {
                        Escape(rtf, parts[p]);
                    }
                }
            }
            rtf.Append('}');
            return rtf.ToString();
        }

        private static void Escape(StringBuilder rtf, string text)
        {
            foreach (char c in text)
            {
                if (c == '\\' || c == '{' || c == '}')
                    rtf.Append('\\').Append(c);
                else if (c == '\t')
                    rtf.Append("\\tab ");
                else if (c > 0x7F)
                    rtf.Append("\\u").Append(((short)c).ToString(CultureInfo.InvariantCulture)).Append('?');
                else if (c >= 0x20)
                    rtf.Append(c);
            }
        }
    }
}
