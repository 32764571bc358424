// Stand-in for the commercial General SQL Parser (gudusoft.gsqlparser): T-SQL tokenizer of the
// formatter.
using System.Collections.Generic;

namespace gudusoft.gsqlparser
{
    internal enum TokenKind
    {
        Space, LineComment, BlockComment, String, QuotedName, Number, Word, Variable, Symbol
    }

    internal class Token
    {
        public Token(TokenKind kind, string text)
        {
            Kind = kind;
            Text = text;
            Upper = text.ToUpperInvariant();
        }

        public TokenKind Kind { get; private set; }
        public string Text { get; private set; }
        public string Upper { get; private set; }

        /// <summary>Whether white space stood before the token in the source.</summary>
        public bool SpaceBefore { get; set; }

        public bool IsKeyword
        {
            get { return Kind == TokenKind.Word && SqlTokenizer.Keywords.Contains(Upper); }
        }

        public bool Is(string upper)
        {
            return (Kind == TokenKind.Word || Kind == TokenKind.Symbol) && Upper == upper;
        }
    }

    internal static class SqlTokenizer
    {
        internal static readonly HashSet<string> Keywords = new HashSet<string>(
            ("ADD ALL ALTER AND ANY APPLY AS ASC AUTHORIZATION BACKUP BEGIN BETWEEN BREAK BROWSE BULK BY CASCADE CASE " +
             "CATCH CHECK CHECKPOINT CLOSE CLUSTERED COALESCE COLLATE COLUMN COMMIT COMPUTE CONSTRAINT CONTAINS " +
             "CONTINUE CONVERT CREATE CROSS CURRENT CURRENT_DATE CURRENT_TIME CURRENT_TIMESTAMP CURRENT_USER CURSOR " +
             "DATABASE DEALLOCATE DECLARE DEFAULT DELETE DENY DESC DISTINCT DROP ELSE END ESCAPE EXCEPT EXEC EXECUTE " +
             "EXISTS EXIT FETCH FOR FOREIGN FROM FULL FUNCTION GOTO GRANT GROUP HAVING HOLDLOCK IDENTITY IF IN INDEX " +
             "INNER INSERT INTERSECT INTO IS JOIN KEY KILL LEFT LIKE MERGE NOCHECK NOLOCK NONCLUSTERED NOT NULL " +
             "NULLIF OF OFF OFFSETS ON OPEN OPTION OR ORDER OUTER OVER PARTITION PERCENT PIVOT PRIMARY PRINT PROC " +
             "PROCEDURE RAISERROR RECONFIGURE REFERENCES RETURN REVOKE RIGHT ROLLBACK ROWCOUNT SAVE SCHEMA SELECT " +
             "SESSION_USER SET SOME SYSTEM_USER TABLE TIES TOP TRAN TRANSACTION TRIGGER TRUNCATE TRY TRY_CONVERT " +
             "UNION UNIQUE UNPIVOT UPDATE USE USER VALUES VIEW WAITFOR WHEN WHERE WHILE WITH THEN CAST").Split(' '));

        internal static List<Token> Tokenize(string sql)
        {
            var tokens = new List<Token>();
            int i = 0;
            int n = sql.Length;
            while (i < n)
            {
                char c = sql[i];
                char next = i + 1 < n ? sql[i + 1] : '\0';
                int start = i;
                TokenKind kind;
                if (char.IsWhiteSpace(c))
                {
                    kind = TokenKind.Space;
                    while (i < n && char.IsWhiteSpace(sql[i])) i++;
                }
                else if (c == '-' && next == '-')
                {
                    kind = TokenKind.LineComment;
                    while (i < n && sql[i] != '\r' && sql[i] != '\n') i++;
                }
                else if (c == '/' && next == '*')
                {
                    // T-SQL block comments nest.
                    kind = TokenKind.BlockComment;
                    int depth = 0;
                    while (i < n)
                    {
                        if (sql[i] == '/' && i + 1 < n && sql[i + 1] == '*') { depth++; i += 2; }
                        else if (sql[i] == '*' && i + 1 < n && sql[i + 1] == '/') { depth--; i += 2; if (depth == 0) break; }
                        else i++;
                    }
                }
                else if (c == '\'' || ((c == 'N' || c == 'n') && next == '\''))
                {
                    kind = TokenKind.String;
                    i = ReadQuoted(sql, c == '\'' ? i : i + 1, '\'');
                }
                else if (c == '[' || c == '"')
                {
                    kind = TokenKind.QuotedName;
                    i = ReadQuoted(sql, i, c == '[' ? ']' : '"');
                }
                else if (char.IsDigit(c) || (c == '.' && char.IsDigit(next)))
                {
                    kind = TokenKind.Number;
                    if (c == '0' && (next == 'x' || next == 'X'))
                    {
                        i += 2;
                        while (i < n && IsHexDigit(sql[i])) i++;
                    }
                    else
                    {
                        while (i < n && (char.IsDigit(sql[i]) || sql[i] == '.')) i++;
                        if (i < n && (sql[i] == 'e' || sql[i] == 'E'))
                        {
                            int j = i + 1;
                            if (j < n && (sql[j] == '+' || sql[j] == '-')) j++;
                            if (j < n && char.IsDigit(sql[j]))
                            {
                                i = j;
                                while (i < n && char.IsDigit(sql[i])) i++;
                            }
                        }
                    }
                }
                else if (IsWordChar(c) && !char.IsDigit(c))
                {
                    kind = c == '@' ? TokenKind.Variable : TokenKind.Word;
                    while (i < n && IsWordChar(sql[i])) i++;
                }
                else
                {
                    kind = TokenKind.Symbol;
                    i += IsTwoCharOperator(c, next) ? 2 : 1;
                }
                tokens.Add(new Token(kind, sql.Substring(start, i - start)));
            }
            return tokens;
        }

        /// <summary>Reads from the opening quote at <paramref name="i"/>; a doubled closing quote is part of the text.</summary>
        private static int ReadQuoted(string sql, int i, char close)
        {
            i++;
            while (i < sql.Length)
            {
                if (sql[i] == close)
                {
                    if (i + 1 < sql.Length && sql[i + 1] == close) { i += 2; continue; }
                    return i + 1;
                }
                i++;
            }
            return i;
        }

        private static bool IsWordChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#' || c == '$';
        }

        private static bool IsHexDigit(char c)
        {
            return char.IsDigit(c) || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');
        }

        private static bool IsTwoCharOperator(char c, char next)
        {
            switch (c)
            {
                case '<': return next == '=' || next == '>';
                case '>': return next == '=';
                case '!': return next == '=' || next == '<' || next == '>';
                case ':': return next == ':';
                case '+': case '-': case '*': case '/': case '%': case '&': case '|': case '^': return next == '=';
                default: return false;
            }
        }
    }
}
