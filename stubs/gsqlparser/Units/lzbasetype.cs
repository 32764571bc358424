// Stand-in for the commercial General SQL Parser (gudusoft.gsqlparser.Units): the global format
// options and highlighting styles the formatter reads.
using System;
using System.Globalization;

namespace gudusoft.gsqlparser.Units
{
    /// <summary>How the columns of a select list are aligned when each is on its own line.</summary>
    public enum TAlignStyle
    {
        /// <summary>Each column starts under the first one.</summary>
        asAlignByColumn
    }

    /// <summary>Where the comma goes when select items are on their own lines.</summary>
    public enum TLinefeedsCommaOption
    {
        /// <summary>The comma ends the line of the item before it.</summary>
        lfAfterComma
    }

    /// <summary>Colour and font style of one kind of SQL element.</summary>
    public class THighlightElement
    {
        public THighlightElement(int rgb, bool bold, bool italic)
        {
            Foreground = rgb;
            StyleBold = bold;
            StyleItalic = italic;
        }

        /// <summary>Foreground colour as 0xRRGGBB.</summary>
        public int Foreground { get; private set; }

        public bool StyleBold { get; set; }

        public bool StyleItalic { get; set; }

        public bool StyleStrikeout { get; set; }

        public bool StyleUnderline { get; set; }

        /// <summary>Sets the foreground from "#RRGGBB" (the '#' may be left out).</summary>
        public void SetForegroundInRGB(string rgb)
        {
            string hex = (rgb ?? string.Empty).Trim().TrimStart('#');
            int value;
            if (hex.Length != 6 || !int.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
            {
                throw new FormatException("Colour is not in the form #RRGGBB: " + rgb);
            }
            Foreground = value;
        }
    }

    /// <summary>Format options of the formatter.</summary>
    public class TFmtOpt
    {
        /// <summary>Index in <see cref="HighlightingElements"/> of keywords.</summary>
        internal const int Keyword = 0;
        /// <summary>Index in <see cref="HighlightingElements"/> of string literals.</summary>
        internal const int StringLiteral = 1;
        /// <summary>Index in <see cref="HighlightingElements"/> of comments.</summary>
        internal const int Comment = 2;

        public TFmtOpt()
        {
            Select_Columnlist_Style = TAlignStyle.asAlignByColumn;
            Select_Columnlist_Comma = TLinefeedsCommaOption.lfAfterComma;
            SelectItemInNewLine = true;
            AlignAliasInSelectList = true;
            HighlightingElements = new[]
            {
                new THighlightElement(0x0000FF, true, false),
                new THighlightElement(0xA31515, false, false),
                new THighlightElement(0x808080, false, true)
            };
        }

        public TAlignStyle Select_Columnlist_Style { get; set; }

        public TLinefeedsCommaOption Select_Columnlist_Comma { get; set; }

        /// <summary>Each select item on its own line (else all on the SELECT line).</summary>
        public bool SelectItemInNewLine { get; set; }

        /// <summary>Aliases (AS ...) of select items on their own lines start in one column.</summary>
        public bool AlignAliasInSelectList { get; set; }

        /// <summary>DISTINCT gets a line of its own like a select item.</summary>
        public bool TreatDistinctAsVirtualColumn { get; set; }

        /// <summary>Each line starts with its number.</summary>
        public bool linenumber_enabled { get; set; }

        /// <summary>Styles: [0] keywords, [1] string literals, [2] comments.</summary>
        public THighlightElement[] HighlightingElements { get; private set; }
    }

    /// <summary>Holder of the global format options.</summary>
    public static class lzbasetype
    {
        public static TFmtOpt gFmtOpt = new TFmtOpt();
    }
}
