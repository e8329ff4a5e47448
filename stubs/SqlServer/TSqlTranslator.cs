// SQL Server stand-in: rewrites the T-SQL constructs SQLite lacks into SQLite's own, leaving the rest as written.
using System.Collections.Generic;
using System.Linq;

namespace System.Data.SqlClient
{
    internal static class TSqlTranslator
    {
        /// <summary>The text format of a datetime, in bound values and in SQLite's date functions.</summary>
        public const string DateFormat = "'%Y-%m-%d %H:%M:%f'";

        /// <summary>The dateparts the SQL uses, as SQLite's date modifiers.</summary>
        private static readonly Dictionary<string, string> DateModifiers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["day"] = "days", ["dd"] = "days",
            ["hour"] = "hours", ["hh"] = "hours",
            ["minute"] = "minutes", ["mi"] = "minutes",
        };

        private static readonly Dictionary<string, string> DateTruncations = new Dictionary<string, string>
        {
            ["days"] = "'%Y-%m-%d'", ["hours"] = "'%Y-%m-%d %H:00:00'", ["minutes"] = "'%Y-%m-%d %H:%M:00'",
        };

        private static readonly Dictionary<string, int> UnitsPerDay = new Dictionary<string, int>
        {
            ["days"] = 1, ["hours"] = 24, ["minutes"] = 1440,
        };

        /// <summary>
        /// Turns one T-SQL statement into SQLite's SQL. Each @variable it names is added to
        /// <paramref name="variables"/>, as the lower-case name the SQLite text uses; @@ROWCOUNT
        /// becomes the variable @__rowcount. <paramref name="function"/> gives the parameters and
        /// SELECT of an inline table-valued function by name, or null.
        /// </summary>
        public static string Translate(List<Token> statement, ISet<string> variables, Func<string, Routine> function)
        {
            var tokens = new List<Token>(statement);
            DropSchemaNames(tokens);
            if (function != null) ExpandFunctions(tokens, function);
            TopToLimit(tokens);
            UnwrapSetOperands(tokens);
            var output = new List<string>();
            Emit(tokens, 0, tokens.Count, output, variables);
            return string.Join(" ", output);
        }

        /// <summary>
        /// CREATE TABLE: an IDENTITY key becomes SQLite's own, text columns compare without case, and an
        /// integer column refuses text that is not a whole number.
        /// </summary>
        public static List<Token> TranslateCreateTable(List<Token> tokens)
        {
            int open = tokens.FindIndex(t => t.IsSymbol("("));
            int close = Matching(tokens, open);
            var result = tokens.Take(open + 1).ToList();
            var parts = SplitTopLevel(tokens, open + 1, close);
            for (int p = 0; p < parts.Count; p++)
            {
                if (p > 0) result.Add(new Token(TokenKind.Symbol, ","));
                var def = parts[p];
                if (def[0].Is("CONSTRAINT") || def[0].Is("PRIMARY") || def[0].Is("UNIQUE") || def[0].Is("FOREIGN"))
                {
                    result.AddRange(def);
                    continue;
                }
                int identity = def.FindIndex(t => t.Is("IDENTITY"));
                if (identity >= 0)
                {
                    def[1] = new Token(TokenKind.Word, "INTEGER");
                    def.RemoveRange(identity, Matching(def, identity + 1) - identity + 1);
                    int key = def.FindIndex(t => t.Is("KEY"));
                    // SQL Server allows IDENTITY on a column that is not the primary key. This
                    // stub refuses that with error 102, because the column has to become SQLite's
                    // INTEGER PRIMARY KEY AUTOINCREMENT.
                    if (key < 0 || !def[key - 1].Is("PRIMARY"))
                        throw new SqlException(102, "The SQL Server stand-in needs an IDENTITY column to be its table's PRIMARY KEY.");
                    def.Insert(key + 1, new Token(TokenKind.Word, "AUTOINCREMENT"));
                }
                int afterType = def.Count > 2 && def[2].IsSymbol("(") ? Matching(def, 2) + 1 : 2;
                result.AddRange(def.Take(afterType));
                if (def[1].Bare.ToLowerInvariant().Contains("char"))
                    result.AddRange(new[] { new Token(TokenKind.Word, "COLLATE"), new Token(TokenKind.Word, "NOCASE") });
                result.AddRange(def.Skip(afterType));
                if (SqlValues.IntegerTypes.Contains(def[1].Bare))
                    result.AddRange(TSqlLexer.Lex("CHECK (__as_integer(" + def[0].Text + ", '" + def[1].Bare.ToLowerInvariant() + "') IS NOT NULL OR " + def[0].Text + " IS NULL)"));
            }
            result.Add(tokens[close]);
            return result;
        }

        public static int Matching(List<Token> tokens, int open)
        {
            int depth = 0;
            for (int i = open; i < tokens.Count; i++)
            {
                if (tokens[i].IsSymbol("(")) depth++;
                else if (tokens[i].IsSymbol(")") && --depth == 0) return i;
            }
            throw new SqlException(102, "Incorrect syntax: a parenthesis is not closed.");
        }

        public static List<List<Token>> SplitTopLevel(List<Token> tokens, int start, int end)
        {
            var parts = new List<List<Token>> { new List<Token>() };
            int depth = 0;
            for (int i = start; i < end; i++)
            {
                Token t = tokens[i];
                if (t.IsSymbol("(")) depth++;
                else if (t.IsSymbol(")")) depth--;
                if (depth == 0 && t.IsSymbol(",")) parts.Add(new List<Token>());
                else parts[parts.Count - 1].Add(t);
            }
            return parts;
        }

        /// <summary>[SafetyRally].[dbo].[T], SafetyRally..T and dbo.T all name T.</summary>
        private static void DropSchemaNames(List<Token> tokens)
        {
            for (int i = 0; i + 2 < tokens.Count; i++)
            {
                if (!tokens[i].IsName || !tokens[i + 1].IsSymbol(".")) continue;
                if (tokens[i].Bare.Equals("dbo", StringComparison.OrdinalIgnoreCase))
                {
                    tokens.RemoveRange(i, 2);
                }
                else if (tokens[i + 2].IsSymbol(".") || (tokens[i + 2].IsName && tokens[i + 2].Bare.Equals("dbo", StringComparison.OrdinalIgnoreCase) && i + 3 < tokens.Count && tokens[i + 3].IsSymbol(".")))
                {
                    tokens.RemoveRange(i, tokens[i + 2].IsSymbol(".") ? 3 : 4);
                }
            }
        }

        /// <summary>An inline table-valued function in FROM becomes its SELECT, arguments in place of parameters.</summary>
        private static void ExpandFunctions(List<Token> tokens, Func<string, Routine> function)
        {
            for (int i = 1; i + 1 < tokens.Count; i++)
            {
                if (!tokens[i].IsName || !tokens[i + 1].IsSymbol("(") || tokens[i - 1].IsSymbol(".")) continue;
                Routine routine = function(tokens[i].Bare);
                if (routine == null) continue;
                int close = Matching(tokens, i + 1);
                var args = SplitTopLevel(tokens, i + 2, close);
                var body = new List<Token> { new Token(TokenKind.Symbol, "(") };
                foreach (Token t in routine.Body)
                {
                    int p = routine.Parameters.FindIndex(x => x.Name.Equals(t.Text, StringComparison.OrdinalIgnoreCase));
                    if (t.Kind == TokenKind.Variable && p >= 0 && p < args.Count)
                    {
                        body.Add(new Token(TokenKind.Symbol, "("));
                        body.AddRange(args[p]);
                        body.Add(new Token(TokenKind.Symbol, ")"));
                    }
                    else body.Add(t);
                }
                body.Add(new Token(TokenKind.Symbol, ")"));
                tokens.RemoveRange(i, close - i + 1);
                tokens.InsertRange(i, body);
            }
        }

        /// <summary>SELECT TOP n / TOP (n) ... becomes SELECT ... LIMIT __top_rows(n), at the end of that SELECT.</summary>
        private static void TopToLimit(List<Token> tokens)
        {
            for (int i = 0; i < tokens.Count; i++)
            {
                if (!tokens[i].Is("SELECT")) continue;
                int top = i + 1;
                if (top < tokens.Count && (tokens[top].Is("DISTINCT") || tokens[top].Is("ALL"))) top++;
                if (top >= tokens.Count || !tokens[top].Is("TOP")) continue;
                int countEnd = tokens[top + 1].IsSymbol("(") ? Matching(tokens, top + 1) + 1 : top + 2;
                var limit = new List<Token> { new Token(TokenKind.Word, "LIMIT"), new Token(TokenKind.Word, "__top_rows"), new Token(TokenKind.Symbol, "(") };
                limit.AddRange(tokens.Skip(top + 1).Take(countEnd - top - 1));
                limit.Add(new Token(TokenKind.Symbol, ")"));
                tokens.RemoveRange(top, countEnd - top);
                int depth = 0, end = top;
                for (; end < tokens.Count; end++)
                {
                    Token t = tokens[end];
                    if (t.IsSymbol("(")) depth++;
                    else if (t.IsSymbol(")") && --depth < 0) break;
                    else if (depth == 0 && (t.IsSymbol(";") || t.Is("UNION") || t.Is("EXCEPT"))) break;
                }
                tokens.InsertRange(end, limit);
            }
        }

        /// <summary>UNION (SELECT ...) loses the parentheses SQLite refuses around a set operand.</summary>
        private static void UnwrapSetOperands(List<Token> tokens)
        {
            for (int i = 0; i + 2 < tokens.Count; i++)
            {
                if (!(tokens[i].Is("UNION") || tokens[i].Is("EXCEPT") || tokens[i].Is("ALL"))) continue;
                if (!tokens[i + 1].IsSymbol("(") || !tokens[i + 2].Is("SELECT")) continue;
                int close = Matching(tokens, i + 1);
                tokens.RemoveAt(close);
                tokens.RemoveAt(i + 1);
            }
        }

        private static void Emit(List<Token> tokens, int start, int end, List<string> output, ISet<string> variables)
        {
            for (int i = start; i < end; i++)
            {
                Token t = tokens[i];
                if (t.Kind == TokenKind.Variable)
                {
                    if (t.Is("@@ROWCOUNT")) { variables.Add("@__rowcount"); output.Add("@__rowcount"); }
                    else
                    {
                        string name = t.Text.ToLowerInvariant();
                        variables.Add(name);
                        output.Add(name);
                    }
                    continue;
                }
                if (t.Kind != TokenKind.Word || i + 1 >= end || !tokens[i + 1].IsSymbol("("))
                {
                    output.Add(t.Text);
                    continue;
                }
                int close = Matching(tokens, i + 1);
                var args = SplitTopLevel(tokens, i + 2, close);
                string arg(int n) => Sub(args[n], variables);
                switch (t.Text.ToUpperInvariant())
                {
                    case "ISNULL":
                        output.Add("ifnull(" + arg(0) + ", " + arg(1) + ")");
                        break;
                    case "GETDATE":
                        // In this stub, GETDATE gives local time as text in DateFormat. SQL Server
                        // returns a datetime value.
                        output.Add("(strftime(" + DateFormat + ", 'now', 'localtime'))");
                        break;
                    case "SCOPE_IDENTITY":
                        output.Add("(last_insert_rowid())");
                        break;
                    case "DATEADD":
                        output.Add("strftime(" + DateFormat + ", " + arg(2) + ", (" + arg(1) + ") || ' " + Modifier(args[0]) + "')");
                        break;
                    case "CAST" when args[0].Count > 2 && args[0][args[0].Count - 2].Is("AS") && SqlValues.IntegerTypes.Contains(args[0][args[0].Count - 1].Bare):
                        string type = args[0][args[0].Count - 1].Bare.ToLowerInvariant();
                        output.Add("CAST(__as_integer(" + Sub(args[0].GetRange(0, args[0].Count - 2), variables) + ", '" + type + "') AS " + type + ")");
                        break;
                    case "DATEDIFF":
                        output.Add(DateDiff(Modifier(args[0]), arg(1), arg(2)));
                        break;
                    default:
                        output.Add(t.Text);
                        output.Add("(");
                        for (int a = 0; a < args.Count; a++)
                        {
                            if (a > 0) output.Add(",");
                            if (args[a].Count > 0) output.Add(Sub(args[a], variables));
                        }
                        output.Add(")");
                        break;
                }
                i = close;
            }
        }

        private static string Sub(List<Token> tokens, ISet<string> variables)
        {
            var output = new List<string>();
            Emit(tokens, 0, tokens.Count, output, variables);
            return string.Join(" ", output);
        }

        private static string Modifier(List<Token> datepart)
        {
            // Only day, hour and minute (or dd, hh, mi) are known here. DATEADD or DATEDIFF with
            // year, month, week, second or any other datepart that SQL Server accepts throws error
            // 155 in this stub.
            if (datepart.Count == 1 && DateModifiers.TryGetValue(datepart[0].Bare, out string modifier)) return modifier;
            throw new SqlException(155, "'" + TSqlLexer.Join(datepart) + "' is not a recognized datepart option.");
        }

        /// <summary>DATEDIFF counts the boundaries of the unit crossed between the two dates.</summary>
        private static string DateDiff(string unit, string from, string to)
        {
            string truncate = DateTruncations[unit];
            return "CAST(round((julianday(strftime(" + truncate + ", " + to + ")) - julianday(strftime(" + truncate + ", " + from + "))) * " + UnitsPerDay[unit] + ") AS INTEGER)";
        }
    }
}
