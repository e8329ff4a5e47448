// SQL Server stand-in: runs T-SQL batches and stored procedures on SQLite. Procedures, views and inline
// table-valued functions are kept in the database file; a procedure's body runs statement by statement,
// its parameters and declared variables bound by name, its SELECTs handed to the reader.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    internal sealed class ResultSet
    {
        public ResultSet(string[] names, bool[] typed, List<object[]> rows)
        {
            Names = names;
            Typed = typed;
            Rows = rows;
        }

        public string[] Names { get; }

        /// <summary>Whether each column has a declared type, whose CLR type the reader insists on.</summary>
        public bool[] Typed { get; }

        public List<object[]> Rows { get; }
    }

    internal sealed class BatchResult
    {
        public List<ResultSet> ResultSets { get; } = new List<ResultSet>();

        /// <summary>Rows changed by INSERT, UPDATE and DELETE; -1 when none ran.</summary>
        public int RecordsAffected { get; set; } = -1;
    }

    internal sealed class RoutineParameter
    {
        public string Name;
        public string Type;
        public List<Token> Default;
        public bool Output;
    }

    /// <summary>A stored procedure or inline table-valued function, parsed from its CREATE text.</summary>
    internal sealed class Routine
    {
        public string Name;
        public bool IsFunction;
        public List<RoutineParameter> Parameters = new List<RoutineParameter>();
        public List<Token> Body;
    }

    internal static class SqlValues
    {
        public static DateTime ToDateTime(object value) =>
            value is DateTime d ? d : DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);

        /// <summary>The CLR value SQL Server gives for a value of the declared type; null type = untyped.</summary>
        public static object FromSqlite(object value, string type)
        {
            if (value == null || value is DBNull) return DBNull.Value;
            string t = (type ?? "").ToLowerInvariant();
            int paren = t.IndexOf('(');
            // Lengths and precisions are dropped here, so a value is never cut to fit. SQL Server
            // truncates 'abcdef' assigned to a varchar(3) variable to 'abc', but this code keeps
            // all six characters.
            if (paren >= 0) t = t.Substring(0, paren);
            switch (t.Trim())
            {
                case "int": case "integer": return Convert.ToInt32(value, CultureInfo.InvariantCulture);
                case "smallint": return Convert.ToInt16(value, CultureInfo.InvariantCulture);
                case "tinyint": return Convert.ToByte(value, CultureInfo.InvariantCulture);
                case "bigint": return Convert.ToInt64(value, CultureInfo.InvariantCulture);
                // Text must parse as a whole number here, so 'true' throws FormatException,
                // whereas SQL Server converts the strings TRUE and FALSE to bit.
                case "bit": return Convert.ToBoolean(value is string s ? long.Parse(s, CultureInfo.InvariantCulture) : value, CultureInfo.InvariantCulture);
                case "float": return Convert.ToDouble(value, CultureInfo.InvariantCulture);
                case "real": return Convert.ToSingle(value, CultureInfo.InvariantCulture);
                case "decimal": case "numeric": case "money": case "smallmoney": return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                case "datetime": case "date": case "smalldatetime": case "datetime2": return ToDateTime(value);
                case "char": case "varchar": case "nchar": case "nvarchar": case "text": case "ntext":
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
                case "":
                    // Untyped integers in int range become int. So an expression over bigint
                    // columns, such as a + 0, arrives as int where SQL Server returns bigint;
                    // values beyond int range stay long.
                    return value is long l && l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : value;
                default:
                    return value;
            }
        }

        /// <summary>The integer types, whose conversion from text SQL Server checks and SQLite does not.</summary>
        public static readonly HashSet<string> IntegerTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "int", "bigint", "smallint", "tinyint" };

        /// <summary>
        /// SQL Server's checks that SQLite lacks, as functions the translated SQL calls: __top_rows(n) for
        /// TOP's row count, __as_integer(value, type) for a value cast to, or stored in, an integer type.
        /// Their messages become SQL Server's error numbers (TSqlEngine.Translate).
        /// </summary>
        public static void AddFunctions(SqliteConnection connection)
        {
            connection.CreateFunction("__top_rows", (long rows) => rows >= 0 ? rows : throw new ArgumentException("A TOP or FETCH clause contains an invalid value."), true);
            connection.CreateFunction("__as_integer", (object value, string type) => ToInteger(value, type), true);
        }

        /// <summary>Text must be a whole number, as SQL Server converts it; other values are left to SQLite's CAST.</summary>
        private static object ToInteger(object value, string type)
        {
            if (!(value is string text)) return value;
            // Any text in long range passes this check, even for int or tinyint. '3000000000' is
            // accepted here, while SQL Server fails its conversion to int with an overflow error.
            if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out long number)) return number;
            throw new FormatException(type == "bigint"
                ? "Error converting data type varchar to bigint."
                : "Conversion failed when converting the varchar value '" + text + "' to data type " + type + ".");
        }

        public static object ToSqlite(object value)
        {
            switch (value)
            {
                case null: return DBNull.Value;
                // Kept to the millisecond, so a value ending in .001 stays .001. SQL Server rounds
                // datetime to .000, .003 or .007, and datetime2 keeps the 100-nanosecond ticks
                // that this format drops.
                case DateTime d: return d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                case bool b: return b ? 1L : 0L;
                case Enum e: return Convert.ToInt64(e, CultureInfo.InvariantCulture);
                case float f: return (double)f;
                // Decimals travel as double, so digits beyond about 15 significant ones are lost,
                // unlike SQL Server's exact decimal: 12345678901234567.89 does not come back
                // unchanged.
                case decimal m: return (double)m;
                default: return value;
            }
        }
    }

    internal sealed class TSqlEngine
    {
        private static readonly ConcurrentDictionary<string, Routine> Parsed = new ConcurrentDictionary<string, Routine>();

        /// <summary>Words that begin a statement; a simple statement also ends before one of these.</summary>
        private static readonly HashSet<string> StatementWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "DECLARE", "IF", "WHILE", "RETURN", "BEGIN",
        };

        private static readonly HashSet<string> ConditionEnd = new HashSet<string>(StatementWords, StringComparer.OrdinalIgnoreCase)
        {
            "SET", "SELECT", "INSERT", "UPDATE", "DELETE", "WITH",
        };

        private readonly SqlConnection connection;
        private BatchResult result;

        public TSqlEngine(SqlConnection connection)
        {
            this.connection = connection;
        }

        private sealed class Scope
        {
            public readonly Dictionary<string, RoutineParameter> Declared = new Dictionary<string, RoutineParameter>(StringComparer.OrdinalIgnoreCase);
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            public readonly HashSet<string> SentAsNull = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            public int RowCount;
            public int? ReturnValue;
            public bool Returned;
        }

        public BatchResult ExecuteBatch(string text, SqlParameterCollection parameters)
        {
            result = new BatchResult();
            List<Token> tokens = TSqlLexer.Lex(text);
            if (tokens.Count > 1 && tokens[0].Is("CREATE") && (tokens[1].Is("PROCEDURE") || tokens[1].Is("PROC") || tokens[1].Is("FUNCTION")))
            {
                Routine routine = ParseRoutine(tokens);
                Run("CREATE TABLE IF NOT EXISTS __routines (name TEXT PRIMARY KEY COLLATE NOCASE, kind TEXT, definition TEXT)", new Dictionary<string, object>());
                if (Query("SELECT name FROM __routines WHERE name = @name", new Dictionary<string, object> { ["@name"] = routine.Name }).Rows.Count > 0)
                    throw new SqlException(2714, "There is already an object named '" + routine.Name + "' in the database.");
                Run("INSERT INTO __routines (name, kind, definition) VALUES (@name, @kind, @definition)", new Dictionary<string, object>
                {
                    ["@name"] = routine.Name, ["@kind"] = routine.IsFunction ? "F" : "P", ["@definition"] = text,
                });
                return result;
            }
            var scope = new Scope();
            // Batch parameters are never added to Declared, so SET @p = 1 on one throws 137 here,
            // while SQL Server lets a parameterized batch assign to its parameters.
            foreach (SqlParameter p in parameters.Items)
            {
                if (p.Value == null) scope.SentAsNull.Add(p.ParameterName);
                else scope.Values[p.ParameterName] = p.Value;
            }
            RunStatements(tokens, scope);
            return result;
        }

        public BatchResult ExecuteProcedure(string name, SqlParameterCollection parameters)
        {
            result = new BatchResult();
            string bare = TSqlLexer.Lex(name).Last(t => t.IsName).Bare;
            Routine routine = LoadRoutine(bare, false)
                ?? throw new SqlException(2812, "Could not find stored procedure '" + bare + "'.");
            var scope = new Scope();
            var supplied = parameters.Items.Where(p => p.Direction != ParameterDirection.ReturnValue).ToList();
            foreach (SqlParameter p in supplied)
            {
                if (!routine.Parameters.Any(d => d.Name.Equals(p.ParameterName, StringComparison.OrdinalIgnoreCase)))
                    throw new SqlException(8145, p.ParameterName + " is not a parameter for procedure " + routine.Name + ".");
            }
            foreach (RoutineParameter declared in routine.Parameters)
            {
                scope.Declared[declared.Name] = declared;
                SqlParameter p = supplied.FirstOrDefault(x => x.ParameterName.Equals(declared.Name, StringComparison.OrdinalIgnoreCase));
                // A value that does not convert, such as 'abc' for an int parameter, throws
                // FormatException from Convert here, where SqlClient raises SqlException 8114.
                if (p != null && p.Direction != ParameterDirection.Output && p.Value != null)
                    scope.Values[declared.Name] = SqlValues.FromSqlite(SqlValues.ToSqlite(p.Value), declared.Type);
                else if (declared.Default != null)
                    scope.Values[declared.Name] = SqlValues.FromSqlite(Evaluate(declared.Default, scope), declared.Type);
                else if (p != null && p.Direction == ParameterDirection.Output)
                    scope.Values[declared.Name] = DBNull.Value;
                else
                    throw new SqlException(201, "Procedure or function '" + routine.Name + "' expects parameter '" + declared.Name + "', which was not supplied.");
            }
            RunStatements(routine.Body, scope);
            foreach (SqlParameter p in parameters.Items)
            {
                if (p.Direction == ParameterDirection.ReturnValue) p.Value = scope.ReturnValue ?? 0;
                else if (p.Direction == ParameterDirection.Output || p.Direction == ParameterDirection.InputOutput)
                    p.Value = scope.Values[p.ParameterName];
            }
            return result;
        }

        /// <summary>Parses the whole text first, so a syntax error runs nothing, then runs it until RETURN.</summary>
        private void RunStatements(List<Token> tokens, Scope scope)
        {
            var block = new Block();
            for (int pos = 0; pos < tokens.Count;)
            {
                object statement = ParseStatement(tokens, ref pos);
                if (statement != null) block.Statements.Add(statement);
            }
            Execute(block, scope);
        }

        private Routine LoadRoutine(string name, bool function)
        {
            ResultSet found;
            try
            {
                found = Query("SELECT definition FROM __routines WHERE name = @name AND kind = @kind",
                    new Dictionary<string, object> { ["@name"] = name, ["@kind"] = function ? "F" : "P" });
            }
            catch (SqlException e) when (e.Number == 208)
            {
                return null;
            }
            if (found.Rows.Count == 0) return null;
            return Parsed.GetOrAdd((string)found.Rows[0][0], text => ParseRoutine(TSqlLexer.Lex(text)));
        }

        private static Routine ParseRoutine(List<Token> tokens)
        {
            var routine = new Routine { IsFunction = tokens[1].Is("FUNCTION") };
            int pos = 2;
            while (pos + 1 < tokens.Count && tokens[pos + 1].IsSymbol(".")) pos += 2;
            // The schema is skipped, so dbo.p and another schema's p share one name and the second
            // CREATE fails with 2714, where SQL Server allows both.
            routine.Name = tokens[pos++].Bare;
            if (pos < tokens.Count && tokens[pos].IsSymbol("(")) pos++;
            while (pos < tokens.Count && tokens[pos].Kind == TokenKind.Variable)
            {
                var p = new RoutineParameter { Name = tokens[pos++].Text };
                if (tokens[pos].Is("AS")) pos++;
                int typeStart = pos++;
                if (pos < tokens.Count && tokens[pos].IsSymbol("(")) pos = TSqlTranslator.Matching(tokens, pos) + 1;
                p.Type = TSqlLexer.Join(tokens.Skip(typeStart).Take(pos - typeStart));
                if (tokens[pos].IsSymbol("="))
                {
                    int start = ++pos;
                    while (!(tokens[pos].IsSymbol(",") || tokens[pos].IsSymbol(")") || tokens[pos].Is("OUTPUT") || tokens[pos].Is("OUT") || tokens[pos].Is("AS"))) pos++;
                    p.Default = tokens.Skip(start).Take(pos - start).ToList();
                }
                if (tokens[pos].Is("OUTPUT") || tokens[pos].Is("OUT")) { p.Output = true; pos++; }
                routine.Parameters.Add(p);
                if (tokens[pos].IsSymbol(",")) pos++;
            }
            while (pos < tokens.Count && !tokens[pos].Is("AS")) pos++;
            pos++;
            if (routine.IsFunction)
            {
                if (tokens[pos].Is("RETURN")) pos++;
                int end = tokens.Count;
                while (end > pos && tokens[end - 1].IsSymbol(";")) end--;
                if (tokens[pos].IsSymbol("(") && TSqlTranslator.Matching(tokens, pos) == end - 1) { pos++; end--; }
                routine.Body = tokens.Skip(pos).Take(end - pos).ToList();
            }
            else routine.Body = tokens.Skip(pos).ToList();
            return routine;
        }

        // ---- parsing: statements become Block, If, While or a token list run as one statement ----

        private sealed class Block { public List<object> Statements = new List<object>(); }

        private sealed class IfStatement { public List<Token> Condition; public object Then; public object Else; public bool Loop; }

        private object ParseStatement(List<Token> tokens, ref int pos)
        {
            Token first = tokens[pos];
            if (first.IsSymbol(";")) { pos++; return null; }
            if (first.Is("BEGIN"))
            {
                pos++;
                var block = new Block();
                while (pos < tokens.Count && !tokens[pos].Is("END"))
                {
                    object statement = ParseStatement(tokens, ref pos);
                    if (statement != null) block.Statements.Add(statement);
                }
                pos++;
                return block;
            }
            if (first.Is("IF") || first.Is("WHILE"))
            {
                int start = ++pos, depth = 0;
                for (; pos < tokens.Count; pos++)
                {
                    if (tokens[pos].IsSymbol("(")) depth++;
                    else if (tokens[pos].IsSymbol(")")) depth--;
                    else if (depth == 0 && tokens[pos].Kind == TokenKind.Word && ConditionEnd.Contains(tokens[pos].Text)) break;
                }
                var statement = new IfStatement { Condition = tokens.Skip(start).Take(pos - start).ToList(), Loop = first.Is("WHILE") };
                statement.Then = ParseStatement(tokens, ref pos);
                while (pos < tokens.Count && tokens[pos].IsSymbol(";")) pos++;
                if (!statement.Loop && pos < tokens.Count && tokens[pos].Is("ELSE"))
                {
                    pos++;
                    statement.Else = ParseStatement(tokens, ref pos);
                }
                return statement;
            }
            // RETURN, DECLARE and SET hold no query outside parentheses, so they also end before one.
            HashSet<string> ends = first.Is("RETURN") || first.Is("DECLARE") || first.Is("SET") ? ConditionEnd : StatementWords;
            int from = pos++, caseDepth = 0, parens = 0;
            for (; pos < tokens.Count; pos++)
            {
                Token t = tokens[pos];
                if (t.IsSymbol("(")) parens++;
                else if (t.IsSymbol(")")) parens--;
                if (parens > 0) continue;
                if (t.IsSymbol(";")) break;
                if (t.Is("CASE")) caseDepth++;
                else if (t.Is("END") && caseDepth > 0) caseDepth--;
                else if (caseDepth == 0 && (t.Is("END") || t.Is("ELSE") || (t.Kind == TokenKind.Word && ends.Contains(t.Text)))) break;
            }
            return tokens.Skip(from).Take(pos - from).ToList();
        }

        // ---- execution ----

        private void Execute(object statement, Scope scope)
        {
            switch (statement)
            {
                case Block block:
                    foreach (object s in block.Statements)
                    {
                        Execute(s, scope);
                        if (scope.Returned) return;
                    }
                    return;
                case IfStatement test:
                    if (!test.Loop)
                    {
                        object branch = IsTrue(test.Condition, scope) ? test.Then : test.Else;
                        if (branch != null) Execute(branch, scope);
                        return;
                    }
                    while (!scope.Returned && IsTrue(test.Condition, scope)) Execute(test.Then, scope);
                    return;
                default:
                    ExecuteSimple((List<Token>)statement, scope);
                    return;
            }
        }

        private void ExecuteSimple(List<Token> s, Scope scope)
        {
            // SET options other than IDENTITY_INSERT change nothing below. So after SET NOCOUNT
            // ON, ExecuteNonQuery still returns the rows changed, where SqlClient gets -1.
            Token first = s[0];
            if (first.Is("RETURN"))
            {
                // RETURN NULL makes Convert.ToInt32 throw InvalidCastException, where SQL Server
                // returns status 0 with a warning. A value is also accepted in a plain batch,
                // which SQL Server rejects with error 178.
                scope.ReturnValue = s.Count > 1 ? Convert.ToInt32(Evaluate(s.Skip(1).ToList(), scope), CultureInfo.InvariantCulture) : 0;
                scope.Returned = true;
            }
            else if (first.Is("DECLARE"))
            {
                foreach (List<Token> part in TSqlTranslator.SplitTopLevel(s, 1, s.Count))
                {
                    int eq = part.FindIndex(t => t.IsSymbol("="));
                    var declared = new RoutineParameter { Name = part[0].Text, Type = TSqlLexer.Join(part.Skip(part[1].Is("AS") ? 2 : 1).Take((eq < 0 ? part.Count : eq) - (part[1].Is("AS") ? 2 : 1))) };
                    // A repeated DECLARE overwrites silently, where SQL Server fails with error
                    // 134. A DECLARE without an initializer inside a WHILE body resets the
                    // variable to NULL on each pass, which SQL Server does not do.
                    scope.Declared[declared.Name] = declared;
                    scope.Values[declared.Name] = eq < 0 ? DBNull.Value : SqlValues.FromSqlite(Evaluate(part.Skip(eq + 1).ToList(), scope), declared.Type);
                }
            }
            else if (first.Is("SET") && s.Count > 2 && s[1].Kind == TokenKind.Variable)
            {
                Assign(scope, s[1].Text, Evaluate(s.Skip(3).ToList(), scope));
                scope.RowCount = 1;
            }
            else if (first.Is("SET") && s.Count > 3 && s[1].Is("IDENTITY_INSERT"))
            {
                // SQLite takes explicit keys anyway; as on SQL Server, one table a session may have it ON.
                string table = s[s.Count - 2].Bare;
                // ON is accepted for any table name, even one without an identity column, where
                // SQL Server fails with error 8106.
                if (s[s.Count - 1].Is("OFF"))
                {
                    if (string.Equals(connection.IdentityInsert, table, StringComparison.OrdinalIgnoreCase)) connection.IdentityInsert = null;
                }
                else if (connection.IdentityInsert != null && !string.Equals(connection.IdentityInsert, table, StringComparison.OrdinalIgnoreCase))
                    throw new SqlException(8107, "IDENTITY_INSERT is already ON for table '" + connection.IdentityInsert + "'. Cannot perform SET operation for table '" + table + "'.");
                else connection.IdentityInsert = table;
            }
            else if (first.Is("SET"))
            {
                // Other SET options (NOCOUNT, TRANSACTION ISOLATION LEVEL, ...) have no SQLite counterpart.
            }
            else if (first.Is("SELECT") && IsAssignment(s))
            {
                SelectAssign(s, scope);
            }
            else if (first.Is("CREATE") && s.Count > 2 && s[1].Is("DATABASE"))
            {
                connection.CreateDatabase(s[2].Bare);
            }
            else if (first.Is("CREATE") && s.Count > 1 && s[1].Is("TABLE"))
            {
                RunStatement(TSqlTranslator.TranslateCreateTable(s), scope, null);
            }
            else
            {
                RunStatement(s, scope, result);
            }
        }

        private static bool IsAssignment(List<Token> s)
        {
            int i = 1;
            if (s[i].Is("TOP")) i = s[i + 1].IsSymbol("(") ? TSqlTranslator.Matching(s, i + 1) + 1 : i + 2;
            return i + 1 < s.Count && s[i].Kind == TokenKind.Variable && s[i + 1].IsSymbol("=");
        }

        /// <summary>SELECT @a = x, @b = y FROM ...: each row assigns in turn, so the last row wins.</summary>
        private void SelectAssign(List<Token> s, Scope scope)
        {
            int start = 1;
            if (s[1].Is("TOP")) start = s[2].IsSymbol("(") ? TSqlTranslator.Matching(s, 2) + 1 : 3;
            int from = start, depth = 0;
            for (; from < s.Count; from++)
            {
                if (s[from].IsSymbol("(")) depth++;
                else if (s[from].IsSymbol(")")) depth--;
                else if (depth == 0 && s[from].Is("FROM")) break;
            }
            var statement = s.Take(start).ToList();
            var targets = new List<string>();
            foreach (List<Token> item in TSqlTranslator.SplitTopLevel(s, start, from))
            {
                if (targets.Count > 0) statement.Add(new Token(TokenKind.Symbol, ","));
                targets.Add(item[0].Text);
                statement.AddRange(item.Skip(2));
            }
            statement.AddRange(s.Skip(from));
            var rows = new BatchResult();
            RunStatement(statement, scope, rows);
            List<object[]> found = rows.ResultSets[0].Rows;
            if (found.Count > 0)
                for (int c = 0; c < targets.Count; c++) Assign(scope, targets[c], found[found.Count - 1][c]);
            scope.RowCount = found.Count;
        }

        private void Assign(Scope scope, string name, object value)
        {
            if (!scope.Declared.TryGetValue(name, out RoutineParameter declared))
                throw new SqlException(137, "Must declare the scalar variable \"" + name + "\".");
            scope.Values[name] = SqlValues.FromSqlite(value is DateTime d ? SqlValues.ToSqlite(d) : value, declared.Type);
        }

        private bool IsTrue(List<Token> condition, Scope scope)
        {
            var test = new List<Token> { new Token(TokenKind.Word, "CASE"), new Token(TokenKind.Word, "WHEN") };
            test.AddRange(condition);
            test.AddRange(TSqlLexer.Lex("THEN 1 ELSE 0 END"));
            return Convert.ToInt64(Evaluate(test, scope), CultureInfo.InvariantCulture) == 1;
        }

        private object Evaluate(List<Token> expression, Scope scope)
        {
            var select = new List<Token> { new Token(TokenKind.Word, "SELECT") };
            select.AddRange(expression);
            var rows = new BatchResult();
            int rowCount = scope.RowCount;
            RunStatement(select, scope, rows);
            scope.RowCount = rowCount;
            return rows.ResultSets[0].Rows[0][0];
        }

        /// <summary>Runs one statement; rows it returns go to <paramref name="into"/> (none when null).</summary>
        private void RunStatement(List<Token> statement, Scope scope, BatchResult into)
        {
            var names = new HashSet<string>();
            string sql = TSqlTranslator.Translate(statement, names, name => LoadRoutine(name, true));
            var values = new Dictionary<string, object>();
            foreach (string name in names)
            {
                if (name == "@__rowcount") values[name] = scope.RowCount;
                else if (scope.Values.TryGetValue(name, out object value)) values[name] = value;
                else if (scope.SentAsNull.Contains(name))
                    throw new SqlException(8178, "The parameterized query expects the parameter '" + name + "', which was not supplied.");
                else throw new SqlException(137, "Must declare the scalar variable \"" + name + "\".");
            }
            BatchResult target = into ?? new BatchResult();
            int before = target.ResultSets.Count;
            int changed = Run(sql, values, target);
            bool returnedRows = target.ResultSets.Count > before;
            scope.RowCount = returnedRows ? target.ResultSets[target.ResultSets.Count - 1].Rows.Count : Math.Max(changed, 0);
            if (changed >= 0 && !returnedRows && IsDml(statement))
                result.RecordsAffected = Math.Max(result.RecordsAffected, 0) + changed;
        }

        private static bool IsDml(List<Token> statement) =>
            statement.Any(t => t.Is("INSERT") || t.Is("UPDATE") || t.Is("DELETE")) && !statement[0].Is("CREATE");

        private ResultSet Query(string sql, Dictionary<string, object> values)
        {
            var rows = new BatchResult();
            Run(sql, values, rows);
            return rows.ResultSets[0];
        }

        /// <summary>Runs SQLite SQL; a SQLite error becomes the SqlException SQL Server raises for the case.</summary>
        private int Run(string sql, Dictionary<string, object> values, BatchResult into = null)
        {
            using (SqliteCommand command = connection.Sqlite.CreateCommand())
            {
                command.CommandText = sql;
                command.Transaction = connection.Transaction?.Sqlite;
                foreach (var pair in values) command.Parameters.AddWithValue(pair.Key, SqlValues.ToSqlite(pair.Value));
                try
                {
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.FieldCount == 0) return reader.RecordsAffected;
                        var names = new string[reader.FieldCount];
                        var types = new string[reader.FieldCount];
                        var typed = new bool[reader.FieldCount];
                        for (int i = 0; i < names.Length; i++)
                        {
                            names[i] = reader.GetName(i);
                            types[i] = DeclaredType(reader, i);
                            typed[i] = types[i] != null;
                        }
                        var rows = new List<object[]>();
                        while (reader.Read())
                        {
                            var row = new object[names.Length];
                            for (int i = 0; i < row.Length; i++) row[i] = SqlValues.FromSqlite(reader.GetValue(i), types[i]);
                            rows.Add(row);
                        }
                        into?.ResultSets.Add(new ResultSet(names, typed, rows));
                        return -1;
                    }
                }
                catch (SqliteException e)
                {
                    throw Translate(e, sql);
                }
            }
        }

        /// <summary>
        /// The column's declared type; null for an expression, for which SQLite names only the storage
        /// class of the value (and for an IDENTITY key, declared INTEGER: an int either way).
        /// </summary>
        private static string DeclaredType(SqliteDataReader reader, int i)
        {
            string type = reader.GetDataTypeName(i);
            return type == "INTEGER" || type == "REAL" || type == "TEXT" || type == "BLOB" ? null : type;
        }

        private static SqlException Translate(SqliteException e, string sql)
        {
            // The SQLite message and the SQL text are appended, so messages differ from SQL
            // Server's own text even where the numbers match.
            string message = e.Message + " [" + sql + "]";
            switch (e.SqliteExtendedErrorCode)
            {
                // SQLite's 2067 also covers unique indexes, so a duplicate in one gives 2627 here,
                // where SQL Server gives 2601 for a unique index.
                case 1555: case 2067: return new SqlException(2627, "Violation of PRIMARY KEY or UNIQUE KEY constraint. " + message, e);
                case 787: case 275: return new SqlException(547, "The statement conflicted with a FOREIGN KEY or CHECK constraint. " + message, e);
                case 1299: return new SqlException(515, "Cannot insert the value NULL into a column that does not allow nulls. " + message, e);
            }
            if (e.Message.Contains("Conversion failed")) return new SqlException(245, message, e);
            if (e.Message.Contains("Error converting data type")) return new SqlException(8114, message, e);
            if (e.Message.Contains("TOP or FETCH")) return new SqlException(1014, message, e);
            if (e.Message.Contains("no such table")) return new SqlException(208, "Invalid object name. " + message, e);
            if (e.Message.Contains("no such column")) return new SqlException(207, "Invalid column name. " + message, e);
            if (e.Message.Contains("no such function")) return new SqlException(195, "Not a recognized built-in function name. " + message, e);
            if (e.Message.Contains("syntax error")) return new SqlException(102, "Incorrect syntax. " + message, e);
            if (e.Message.Contains("already exists")) return new SqlException(2714, "There is already an object with that name in the database. " + message, e);
            // Any other failure gets 50000, where SQL Server would give its specific error number;
            // SQL Server uses 50000 for RAISERROR with a message string.
            return new SqlException(50000, message, e);
        }
    }
}
