// Stand-in for the commercial General SQL Parser (gudusoft.gsqlparser): lays tokens out, a new line
// before each main clause, subqueries indented, keywords upper-cased.
using System.Collections.Generic;
using System.Linq;
using gudusoft.gsqlparser.Units;

namespace gudusoft.gsqlparser
{
    /// <summary>A piece of the formatted text; <see cref="Element"/> indexes the highlighting styles, -1 for plain text.</summary>
    internal class Segment
    {
        public Segment(string text, int element)
        {
            Text = text;
            Element = element;
        }

        public string Text { get; private set; }
        public int Element { get; private set; }
    }

    internal class SqlLayout
    {
        private const int IndentStep = 4;

        private enum Clause { None, Select, Where, Join, Other }

        /// <summary>One level of parentheses; the outermost is the statement itself.</summary>
        private class Frame
        {
            public bool Query;
            public int Indent;
            public int CloseIndent;
            public Clause Clause;
            public bool Between;
            public int CaseDepth;
            public readonly List<int[]> AliasMarks = new List<int[]>();
        }

        private static readonly HashSet<string> ClauseWords = new HashSet<string>
        {
            "SELECT", "FROM", "WHERE", "HAVING", "INTO", "VALUES", "SET", "INSERT", "UPDATE", "DELETE", "MERGE", "OPTION", "WITH"
        };
        private static readonly HashSet<string> SetOperators = new HashSet<string> { "UNION", "EXCEPT", "INTERSECT" };
        private static readonly HashSet<string> StatementWords = new HashSet<string>
        {
            "DECLARE", "EXEC", "EXECUTE", "IF", "WHILE", "BEGIN", "RETURN", "PRINT", "CREATE", "ALTER", "DROP", "TRUNCATE", "USE"
        };
        private static readonly HashSet<string> JoinWords = new HashSet<string> { "INNER", "LEFT", "RIGHT", "FULL", "CROSS", "OUTER" };
        private static readonly HashSet<string> Arithmetic = new HashSet<string> { "+", "-", "*", "/", "%" };
        private static readonly HashSet<string> FunctionKeywords = new HashSet<string>
        {
            "CAST", "CONVERT", "TRY_CONVERT", "COALESCE", "NULLIF", "LEFT", "RIGHT", "CONTAINS", "OBJECT_ID"
        };

        private readonly TFmtOpt m_options;
        private readonly List<Segment> m_segments = new List<Segment>();
        private readonly Stack<Frame> m_frames = new Stack<Frame>();
        private int m_column;
        private bool m_lineEmpty = true;
        private int m_lineIndent;
        private bool m_blankLine;
        private Token m_prev;
        private Token m_prevPrev;
        private bool m_prevUnary;

        public SqlLayout(TFmtOpt options)
        {
            m_options = options;
        }

        private Frame Top { get { return m_frames.Peek(); } }

        public List<Segment> Format(List<Token> allTokens)
        {
            var tokens = new List<Token>();
            for (int i = 0; i < allTokens.Count; i++)
            {
                if (allTokens[i].Kind != TokenKind.Space)
                {
                    allTokens[i].SpaceBefore = i > 0 && allTokens[i - 1].Kind == TokenKind.Space;
                    tokens.Add(allTokens[i]);
                }
            }
            m_frames.Push(new Frame { Query = true });
            for (int i = 0; i < tokens.Count; i++)
            {
                Token t = tokens[i];
                Token next = i + 1 < tokens.Count ? tokens[i + 1] : null;
                Frame f = Top;
                string word = t.IsKeyword ? t.Upper : null;

                if (t.Kind == TokenKind.LineComment || t.Kind == TokenKind.BlockComment)
                {
                    Write(t.Text.Replace("\r\n", "\n").Replace('\r', '\n'), TFmtOpt.Comment, !m_lineEmpty);
                    if (t.Kind == TokenKind.LineComment)
                    {
                        NewLine(f.Indent);
                    }
                    continue;
                }

                if (f.Query && word != null)
                {
                    if (word == "CASE") f.CaseDepth++;
                    bool blockEnd = (word == "END" || word == "ELSE") && f.CaseDepth == 0;
                    if (word == "END" && f.CaseDepth > 0) f.CaseDepth--;

                    if (IsClauseStart(t, next) || SetOperators.Contains(word) || blockEnd
                        || (StatementWords.Contains(word) && m_frames.Count == 1))
                    {
                        EndSelectList(f);
                        NewLine(f.Indent);
                        f.Clause = ClauseOf(word);
                        f.Between = false;
                    }
                    else if (IsJoinStart(t, next))
                    {
                        EndSelectList(f);
                        NewLine(f.Indent);
                        f.Clause = Clause.Join;
                    }
                    else if ((word == "AND" || word == "OR") && (f.Clause == Clause.Where || f.Clause == Clause.Join))
                    {
                        if (word == "AND" && f.Between)
                            f.Between = false;
                        else
                            NewLine(f.Indent + IndentStep);
                    }
                    else if (word == "BETWEEN")
                    {
                        f.Between = true;
                    }
                    else if (word == "AS" && f.Clause == Clause.Select && SelectItemsOnLines)
                    {
                        WriteToken(t);
                        f.AliasMarks.Add(new[] { m_segments.Count - 1, m_column - t.Text.Length });
                        continue;
                    }
                }

                if (t.Is("("))
                {
                    bool query = next != null && (next.Is("SELECT") || next.Is("WITH"));
                    WriteToken(t);
                    m_frames.Push(query
                        ? new Frame { Query = true, Indent = m_lineIndent + IndentStep, CloseIndent = m_lineIndent }
                        : new Frame { Indent = f.Indent, CloseIndent = f.Indent });
                    continue;
                }
                if (t.Is(")") && m_frames.Count > 1)
                {
                    m_frames.Pop();
                    if (f.Query)
                    {
                        EndSelectList(f);
                        NewLine(f.CloseIndent);
                    }
                    WriteToken(t);
                    continue;
                }

                WriteToken(t);

                if (t.Is(",") && f.Query && f.Clause == Clause.Select && SelectItemsOnLines)
                {
                    NewLine(f.Indent + "SELECT ".Length);
                }
                else if (t.Is(";"))
                {
                    EndSelectList(f);
                    NewLine(f.Indent);
                    m_blankLine = true;
                    f.Clause = Clause.None;
                }
                else if (f.Query && (SetOperators.Contains(t.Upper) && (next == null || !next.Is("ALL"))
                    || t.Is("ALL") && m_prevPrev != null && SetOperators.Contains(m_prevPrev.Upper)))
                {
                    NewLine(f.Indent);
                }
                else if (t.Is("DISTINCT") && m_prevPrev != null && m_prevPrev.Is("SELECT")
                    && m_options.TreatDistinctAsVirtualColumn && SelectItemsOnLines)
                {
                    NewLine(f.Indent + "SELECT ".Length);
                }
            }
            while (m_frames.Count > 0)
            {
                EndSelectList(m_frames.Pop());
            }
            return m_segments;
        }

        private bool SelectItemsOnLines
        {
            get { return m_options.SelectItemInNewLine; }
        }

        private static Clause ClauseOf(string word)
        {
            switch (word)
            {
                case "SELECT": return Clause.Select;
                case "WHERE": case "HAVING": return Clause.Where;
                default: return Clause.Other;
            }
        }

        private bool IsClauseStart(Token t, Token next)
        {
            string word = t.Upper;
            if ((word == "GROUP" || word == "ORDER") && next != null && next.Is("BY")) return true;
            if (!ClauseWords.Contains(word)) return false;
            if (word == "INTO") return m_prev == null || !m_prev.Is("INSERT") && !m_prev.Is("MERGE");
            if (word == "FROM") return m_prev == null || !m_prev.Is("DELETE");
            // WITH starts a clause only as a common table expression before a statement.
            if (word == "WITH") return m_prev == null || m_prev.Is(";");
            return true;
        }

        private bool IsJoinStart(Token t, Token next)
        {
            if (m_prev != null && m_prev.Kind == TokenKind.Word && JoinWords.Contains(m_prev.Upper)) return false;
            if (t.Is("JOIN")) return true;
            return JoinWords.Contains(t.Upper) && next != null
                && (next.Is("JOIN") || next.Is("APPLY") || next.Is("OUTER"));
        }

        /// <summary>Pads the aliases of the select items laid out on their own lines to one column.</summary>
        private void EndSelectList(Frame f)
        {
            if (f.AliasMarks.Count > 1 && m_options.AlignAliasInSelectList)
            {
                int column = f.AliasMarks.Max(m => m[1]);
                for (int k = f.AliasMarks.Count - 1; k >= 0; k--)
                {
                    int[] mark = f.AliasMarks[k];
                    if (mark[1] < column)
                    {
                        m_segments.Insert(mark[0], new Segment(new string(' ', column - mark[1]), -1));
                    }
                }
                RecountColumn();
            }
            f.AliasMarks.Clear();
        }

        private void RecountColumn()
        {
            int column = 0;
            for (int k = m_segments.Count - 1; k >= 0; k--)
            {
                string text = m_segments[k].Text;
                int nl = text.LastIndexOf('\n');
                column += nl < 0 ? text.Length : text.Length - nl - 1;
                if (nl >= 0) break;
            }
            m_column = column;
        }

        private void NewLine(int indent)
        {
            if (!m_lineEmpty)
            {
                m_segments.Add(new Segment("\n", -1));
                m_lineEmpty = true;
                m_column = 0;
            }
            m_lineIndent = indent;
        }

        private void WriteToken(Token t)
        {
            bool space = !m_lineEmpty && NeedsSpace(t);
            int element = t.IsKeyword ? TFmtOpt.Keyword : t.Kind == TokenKind.String ? TFmtOpt.StringLiteral : -1;
            Write(t.IsKeyword ? t.Upper : t.Text, element, space);
            m_prevUnary = (t.Is("-") || t.Is("+"))
                && (m_prev == null || m_prev.IsKeyword || m_prev.Kind == TokenKind.Symbol && !m_prev.Is(")"));
            m_prevPrev = m_prev;
            m_prev = t;
        }

        private bool NeedsSpace(Token t)
        {
            if (m_prev == null || m_prevUnary) return false;
            if (t.Is(",") || t.Is(";") || t.Is(")") || t.Is(".") || t.Is("::")) return false;
            if (m_prev.Is("(") || m_prev.Is(".") || m_prev.Is("::")) return false;
            // Arithmetic keeps the spacing it was written with ("N/A"); a sign follows an operator or keyword.
            if (Arithmetic.Contains(t.Text)) return t.SpaceBefore || m_prev.Kind == TokenKind.Symbol || m_prev.IsKeyword;
            if (Arithmetic.Contains(m_prev.Text)) return t.SpaceBefore;
            if (t.Is("("))
            {
                // A call: name(...) or CAST(...); but INSERT INTO t (a, b) keeps its space.
                bool name = m_prev.Kind == TokenKind.QuotedName || m_prev.Kind == TokenKind.Word
                    && (!m_prev.IsKeyword || FunctionKeywords.Contains(m_prev.Upper));
                return !name || m_prevPrev != null && (m_prevPrev.Is("INTO") || m_prevPrev.Is("TABLE"));
            }
            return true;
        }

        private void Write(string text, int element, bool space)
        {
            if (m_blankLine && m_segments.Count > 0)
            {
                m_segments.Add(new Segment("\n", -1));
            }
            m_blankLine = false;
            if (m_lineEmpty && m_lineIndent > 0)
            {
                m_segments.Add(new Segment(new string(' ', m_lineIndent), -1));
                m_column = m_lineIndent;
            }
            else if (space)
            {
                m_segments.Add(new Segment(" ", -1));
                m_column++;
            }
            m_segments.Add(new Segment(text, element));
            int nl = text.LastIndexOf('\n');
            m_column = nl < 0 ? m_column + text.Length : text.Length - nl - 1;
            m_lineEmpty = false;
        }
    }
}
