// SQL Server stand-in: splits T-SQL text into tokens, dropping comments.
using System.Collections.Generic;
using System.Text;

namespace System.Data.SqlClient
{
    /// <summary>
    /// Splits T-SQL text into word, bracketed-name, variable, number, string and symbol tokens,
    /// skipping whitespace and comments, and Join puts the tokens back together with single spaces
    /// between them.
    /// </summary>
    internal enum TokenKind { Word, Name, Variable, Number, String, Symbol }

    internal sealed class Token
    {
        public Token(TokenKind kind, string text)
        {
            Kind = kind;
            Text = text;
        }

        public TokenKind Kind { get; }

        public string Text { get; }

        /// <summary>An identifier without its [brackets] or "quotes".</summary>
        public string Bare => Kind == TokenKind.Name ? Text.Substring(1, Text.Length - 2) : Text;

        public bool Is(string word) =>
            (Kind == TokenKind.Word || Kind == TokenKind.Variable) && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);

        public bool IsSymbol(string symbol) => Kind == TokenKind.Symbol && Text == symbol;

        public bool IsName => Kind == TokenKind.Word || Kind == TokenKind.Name;

        public override string ToString() => Text;
    }

    internal static class TSqlLexer
    {
        private static readonly string[] TwoCharSymbols = { "<=", ">=", "<>", "!=", "!<", "!>", "||", "+=", "-=" };

        public static List<Token> Lex(string sql)
        {
            var tokens = new List<Token>();
            int i = 0;
            while (i < sql.Length)
            {
                char c = sql[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && At(sql, i + 1) == '-')
                {
                    while (i < sql.Length && sql[i] != '\n') i++;
                    continue;
                }
                if (c == '/' && At(sql, i + 1) == '*')
                {
                    int close = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    // An unclosed block comment silently swallows the rest of the text in this
                    // stub, whereas SQL Server raises error 113 for a missing end comment mark.
                    i = close < 0 ? sql.Length : close + 2;
                    continue;
                }
                int start = i;
                if ((c == 'N' || c == 'n') && At(sql, i + 1) == '\'')
                {
                    i++;
                    start = i;
                    c = '\'';
                }
                if (c == '\'')
                {
                    i = Quoted(sql, i, '\'');
                    tokens.Add(new Token(TokenKind.String, sql.Substring(start, i - start)));
                }
                else if (c == '[')
                {
                    i = Quoted(sql, i, ']');
                    tokens.Add(new Token(TokenKind.Name, sql.Substring(start, i - start)));
                }
                else if (c == '"')
                {
                    i = Quoted(sql, i, '"');
                    tokens.Add(new Token(TokenKind.Name, "[" + sql.Substring(start + 1, i - start - 2) + "]"));
                }
                else if (c == '@')
                {
                    i++;
                    if (At(sql, i) == '@') i++;
                    while (i < sql.Length && IsWordChar(sql[i])) i++;
                    tokens.Add(new Token(TokenKind.Variable, sql.Substring(start, i - start)));
                }
                else if (char.IsDigit(c) || (c == '.' && char.IsDigit(At(sql, i + 1))))
                {
                    while (i < sql.Length && (char.IsDigit(sql[i]) || sql[i] == '.')) i++;
                    if (i < sql.Length && (sql[i] == 'e' || sql[i] == 'E') && (char.IsDigit(At(sql, i + 1)) || At(sql, i + 1) == '-' || At(sql, i + 1) == '+'))
                    {
                        i += 2;
                        while (i < sql.Length && char.IsDigit(sql[i])) i++;
                    }
                    tokens.Add(new Token(TokenKind.Number, sql.Substring(start, i - start)));
                }
                else if (char.IsLetter(c) || c == '_' || c == '#')
                {
                    while (i < sql.Length && IsWordChar(sql[i])) i++;
                    tokens.Add(new Token(TokenKind.Word, sql.Substring(start, i - start)));
                }
                else
                {
                    string two = i + 1 < sql.Length ? sql.Substring(i, 2) : null;
                    string symbol = Array.IndexOf(TwoCharSymbols, two) >= 0 ? two : c.ToString();
                    i += symbol.Length;
                    tokens.Add(new Token(TokenKind.Symbol, symbol));
                }
            }
            return tokens;
        }

        public static string Join(IEnumerable<Token> tokens)
        {
            var text = new StringBuilder();
            foreach (Token t in tokens)
            {
                if (text.Length > 0) text.Append(' ');
                text.Append(t.Text);
            }
            return text.ToString();
        }

        private static char At(string s, int i) => i < s.Length ? s[i] : '\0';

        private static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '$' || c == '#';

        private static int Quoted(string sql, int i, char close)
        {
            i++;
            while (i < sql.Length)
            {
                if (sql[i] == close)
                {
                    if (At(sql, i + 1) == close) { i += 2; continue; }
                    return i + 1;
                }
                i++;
            }
            throw new SqlException(105, "Unclosed quotation mark after the character string '" + sql + "'.");
        }
    }
}
