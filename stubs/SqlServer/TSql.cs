// Stands in for SQL Server (TDS listener handing work to PostgreSQL).
// This file: T-SQL text is split into statements (DECLARE, SET, IF/ELSE, BEGIN/END and plain SQL)
// and each plain statement is rewritten as PostgreSQL. The helpers it calls (tsql.isnull,
// tsql.len, tsql.dateadd, tsql.scope_identity, bit = 0/1 operators, '+' on text) are in tsql.sql.
using System.Text;

namespace CysaRio.AgencyPortal.SqlServerStandIn
{
    enum K { Word, Quoted, Var, Str, Num, Op, Open, Close, Comma, Semi, Dot }

    readonly record struct Tok(K Kind, string Text)
    {
        public bool Is(string word) => Kind == K.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
        public bool IsAny(params string[] words) => Kind == K.Word && words.Any(Is);
        public string Upper => Text?.ToUpperInvariant();
    }

    abstract record Stmt;
    sealed record SqlStmt(List<Tok> Toks) : Stmt;
    sealed record BlockStmt(List<Stmt> Body) : Stmt;
    sealed record IfStmt(List<Tok> Cond, Stmt Then, Stmt Else) : Stmt;
    sealed record DeclareStmt(string Name, string PgType, List<Tok> Init) : Stmt;
    sealed record SetStmt(string Name, string Op, List<Tok> Expr) : Stmt;

    /// <summary>One PostgreSQL statement; Vars are the T-SQL variables bound as $1, $2, ... in order.</summary>
    sealed class PgStatement
    {
        public string Sql, Verb;
        public List<string> Vars = [];
        public override string ToString() => Sql;
    }

    static class TSql
    {
        public static List<Tok> Tokenize(string s)
        {
            var toks = new List<Tok>();
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && At(s, i + 1) == '-') { while (i < s.Length && s[i] != '\n') i++; continue; }
                if (c == '/' && At(s, i + 1) == '*')
                {
                    int depth = 0;
                    do
                    {
                        if (s[i] == '/' && At(s, i + 1) == '*') { depth++; i += 2; }
                        else if (s[i] == '*' && At(s, i + 1) == '/') { depth--; i += 2; }
                        else i++;
                    } while (depth > 0 && i < s.Length);
                    continue;
                }
                int start = i;
                if ((c == 'N' || c == 'n') && At(s, i + 1) == '\'') { i++; start++; c = '\''; }
                if (c == '\'' || c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : c;
                    i++;
                    while (i < s.Length && !(s[i] == close && At(s, i + 1) != close)) i += s[i] == close ? 2 : 1;
                    i++;
                    string inner = s[(start + 1)..Math.Min(i - 1, s.Length)].Replace(new string(close, 2), close.ToString());
                    toks.Add(c == '\'' ? new Tok(K.Str, s[start..Math.Min(i, s.Length)]) : new Tok(K.Quoted, inner));
                    continue;
                }
                if (c == '0' && (At(s, i + 1) == 'x' || At(s, i + 1) == 'X'))
                {
                    i += 2;
                    while (i < s.Length && Uri.IsHexDigit(s[i])) i++;
                    toks.Add(new Tok(K.Str, $"'\\x{s[(start + 2)..i]}'::bytea"));
                    continue;
                }
                if (char.IsDigit(c) || (c == '.' && char.IsDigit(At(s, i + 1))))
                {
                    while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    if (i < s.Length && (s[i] == 'e' || s[i] == 'E') && (char.IsDigit(At(s, i + 1)) || "+-".Contains(At(s, i + 1))))
                    {
                        i += 2;
                        while (i < s.Length && char.IsDigit(s[i])) i++;
                    }
                    toks.Add(new Tok(K.Num, s[start..i]));
                    continue;
                }
                if (char.IsLetter(c) || c == '_' || c == '#' || c == '@')
                {
                    i++;
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] is '_' or '#' or '$' or '@')) i++;
                    toks.Add(new Tok(c == '@' ? K.Var : K.Word, s[start..i]));
                    continue;
                }
                i++;
                K kind = c switch { '(' => K.Open, ')' => K.Close, ',' => K.Comma, ';' => K.Semi, '.' => K.Dot, _ => K.Op };
                if (kind == K.Op && i < s.Length && (s[start..(i + 1)] is "<>" or "!=" or ">=" or "<=" or "!<" or "!>" or "::" or "+=" or "-=" or "*=" or "/=" or "||"))
                    i++;
                toks.Add(new Tok(kind, s[start..i]));
            }
            return toks;
        }

        static char At(string s, int i) => i < s.Length ? s[i] : '\0';

        /// <summary>Original spellings of the identifiers in a text, to give PostgreSQL's
        /// lower-case result column names their case back.</summary>
        public static void CollectNames(IEnumerable<Tok> toks, Dictionary<string, string> names)
        {
            foreach (var t in toks)
                if ((t.Kind is K.Word or K.Quoted) && t.Text.Any(char.IsUpper)) names.TryAdd(t.Text.ToLowerInvariant(), t.Text);
        }

        /// <summary>The PostgreSQL type for a T-SQL type (INT, NVARCHAR(50), DECIMAL(10,2), ...).</summary>
        public static string MapType(List<Tok> type)
        {
            var args = type.Where(t => t.Kind == K.Num).Select(t => t.Text).ToList();
            // Some mappings differ from SQL Server. TINYINT becomes smallint, which accepts values
            // outside SQL Server's 0 to 255. CHAR or VARCHAR with no length becomes unbounded
            // text, whereas SQL Server uses length 1 in a declaration and 30 in CAST or CONVERT.
            // DATETIME and SMALLDATETIME keep PostgreSQL's microsecond precision, unlike SQL
            // Server's rounding of those types.
            return type[0].Upper switch
            {
                "INT" or "INTEGER" => "integer",
                "BIGINT" => "bigint",
                "SMALLINT" or "TINYINT" => "smallint",
                "BIT" => "boolean",
                "DECIMAL" or "NUMERIC" or "DEC" => args.Count > 0 ? $"numeric({string.Join(",", args)})" : "numeric(18,0)",
                "MONEY" => "numeric(19,4)",
                "SMALLMONEY" => "numeric(10,4)",
                "FLOAT" => args.Count > 0 && int.Parse(args[0]) <= 24 ? "real" : "double precision",
                "REAL" => "real",
                "VARCHAR" or "NVARCHAR" when args.Count > 0 => $"varchar({args[0]})",   // CONVERT(VARCHAR(10), ...) truncates
                "CHAR" or "NCHAR" when args.Count > 0 => $"char({args[0]})",
                "CHAR" or "NCHAR" or "VARCHAR" or "NVARCHAR" or "TEXT" or "NTEXT" or "SYSNAME" or "XML" => "text",
                "BINARY" or "VARBINARY" or "IMAGE" or "ROWVERSION" => "bytea",
                "DATE" => "date",
                "TIME" => "time",
                "DATETIME" or "DATETIME2" or "SMALLDATETIME" => "timestamp",
                "DATETIMEOFFSET" => "timestamptz",
                "UNIQUEIDENTIFIER" => "uuid",
                _ => string.Join(" ", type.Select(t => t.Text)).ToLowerInvariant(),
            };
        }

        public static int Match(List<Tok> t, int open)
        {
            for (int i = open, depth = 0; i < t.Count; i++)
            {
                if (t[i].Kind == K.Open) depth++;
                else if (t[i].Kind == K.Close && --depth == 0) return i;
            }
            throw new FormatException("unbalanced parentheses");
        }

        /// <summary>Index of the first token at parenthesis depth 0 (from 'from') matching the test, or -1.</summary>
        static int FindTop(List<Tok> t, int from, int to, Func<Tok, bool> test)
        {
            for (int i = from, depth = 0; i < to; i++)
            {
                if (depth == 0 && test(t[i])) return i;
                if (t[i].Kind == K.Open) depth++;
                else if (t[i].Kind == K.Close) depth--;
            }
            return -1;
        }

        // ---- statements ----

        static readonly HashSet<string> Starts = ["SELECT", "INSERT", "UPDATE", "DELETE", "MERGE", "DECLARE", "SET", "IF", "ELSE",
            "BEGIN", "END", "EXEC", "EXECUTE", "PRINT", "RETURN", "TRUNCATE", "WHILE"];

        public static List<Stmt> Parse(List<Tok> toks) => new Parser(toks).All();

        sealed class Parser(List<Tok> t)
        {
            int i;
            bool End => i >= t.Count;
            Tok Peek(int k = 0) => i + k < t.Count ? t[i + k] : new Tok(K.Semi, "");

            public List<Stmt> All()
            {
                var list = new List<Stmt>();
                while (!End) { if (Peek().Kind == K.Semi) i++; else list.Add(Statement()); }
                return list;
            }

            void SkipSemis() { while (!End && Peek().Kind == K.Semi) i++; }

            Stmt Statement()
            {
                var first = Peek();
                if (first.Is("IF"))
                {
                    i++;
                    var cond = Expression(false);
                    SkipSemis();
                    var then = Statement();
                    SkipSemis();
                    Stmt otherwise = null;
                    if (Peek().Is("ELSE")) { i++; SkipSemis(); otherwise = Statement(); }
                    return new IfStmt(cond, then, otherwise);
                }
                if (first.Is("BEGIN") && !Peek(1).IsAny("TRAN", "TRANSACTION", "TRY", "CATCH", "DISTRIBUTED"))
                {
                    i++;
                    var body = new List<Stmt>();
                    while (!End && !Peek().Is("END")) { if (Peek().Kind == K.Semi) i++; else body.Add(Statement()); }
                    i++;
                    return new BlockStmt(body);
                }
                if (first.Is("DECLARE"))
                {
                    i++;
                    var list = new List<Stmt>();
                    do
                    {
                        string name = t[i++].Text;
                        if (Peek().Is("AS")) i++;
                        var type = new List<Tok> { t[i++] };
                        if (Peek().Kind == K.Open) { int m = Match(t, i); type.AddRange(t.GetRange(i, m - i + 1)); i = m + 1; }
                        List<Tok> init = null;
                        if (Peek().Kind == K.Op && Peek().Text == "=") { i++; init = Expression(true); }
                        list.Add(new DeclareStmt(name, MapType(type), init));
                    } while (Peek().Kind == K.Comma && ++i > 0);
                    return list.Count == 1 ? list[0] : new BlockStmt(list);
                }
                if (first.Is("SET"))
                {
                    i++;
                    if (Peek().Kind != K.Var) { Expression(false); return new BlockStmt([]); }   // SET NOCOUNT ON and other options
                    string name = t[i++].Text, op = t[i++].Text;
                    return new SetStmt(name, op, Expression(false));
                }
                return new SqlStmt(Sql());
            }

            /// <summary>An expression: up to the next statement keyword, ';' or (for DECLARE lists) ','.</summary>
            List<Tok> Expression(bool stopAtComma)
            {
                var list = new List<Tok>();
                int depth = 0, cases = 0;
                while (!End)
                {
                    var x = Peek();
                    if (depth == 0 && cases == 0 && (x.Kind == K.Semi || (stopAtComma && x.Kind == K.Comma)
                        || (x.Kind == K.Word && Starts.Contains(x.Upper)))) break;
                    Track(x, ref depth, ref cases);
                    list.Add(x); i++;
                }
                return list;
            }

            static void Track(Tok x, ref int depth, ref int cases)
            {
                if (x.Kind == K.Open) depth++;
                else if (x.Kind == K.Close) depth--;
                else if (x.Is("CASE")) cases++;
                else if (x.Is("END") && cases > 0) cases--;
            }

            /// <summary>One SQL statement: it ends at ';' or where the next statement starts.</summary>
            List<Tok> Sql()
            {
                var list = new List<Tok> { t[i++] };
                string verb = list[0].Upper;
                int depth = 0, cases = 0;
                bool values = false, set = false, main = verb != "WITH";
                while (!End)
                {
                    var x = Peek();
                    if (depth == 0 && cases == 0)
                    {
                        if (x.Kind == K.Semi) { i++; break; }
                        if (x.Kind == K.Word && Starts.Contains(x.Upper))
                        {
                            bool part = verb == "MERGE"
                                || (x.Is("SELECT") && (list[^1].IsAny("UNION", "ALL", "EXCEPT", "INTERSECT") || (verb == "INSERT" && !values)))
                                || (x.Is("SET") && verb == "UPDATE" && !set)
                                || (!main && x.IsAny("SELECT", "INSERT", "UPDATE", "DELETE", "MERGE"));
                            if (!part) break;
                            if (x.Is("SET")) set = true;
                            if (!main) { main = true; verb = x.Upper; }
                        }
                        if (x.Is("VALUES")) values = true;
                    }
                    Track(x, ref depth, ref cases);
                    list.Add(x); i++;
                }
                return list;
            }
        }

        // ---- rewriting ----

        static readonly HashSet<string> Hints = ["NOLOCK", "UPDLOCK", "HOLDLOCK", "ROWLOCK", "READPAST", "TABLOCK", "TABLOCKX",
            "PAGLOCK", "XLOCK", "READCOMMITTED", "READUNCOMMITTED", "SERIALIZABLE", "REPEATABLEREAD", "NOWAIT", "INDEX", "FORCESEEK"];

        static readonly HashSet<string> BeforeTable = ["FROM", "JOIN", "INTO", "UPDATE", "USING", "MERGE", "APPLY"];

        /// <summary>
        /// The tables (as PostgreSQL names) that a batch hints WITH (UPDLOCK) or WITH (HOLDLOCK), so
        /// that the batch can lock them until it ends, as SQL Server holds those locks.
        /// </summary>
        public static List<string> LockedTables(List<Tok> t)
        {
            var tables = new List<string>();
            for (int p = 2; p + 1 < t.Count; p++)
            {
                if (t[p].Kind != K.Open || t[p + 1].Kind != K.Word || !Hints.Contains(t[p + 1].Upper)) continue;
                int close = Match(t, p);
                if (!t.GetRange(p + 1, close - p - 1).Any(x => x.IsAny("UPDLOCK", "HOLDLOCK"))) continue;
                int j = t[p - 1].Is("WITH") ? p - 2 : p - 1;   // the table, or its alias
                if (t[j - 1].Is("AS")) j -= 2;
                else if (t[j - 1].Kind is K.Word or K.Quoted && !BeforeTable.Contains(t[j - 1].Upper)) j--;
                var name = new List<string> { t[j].Text.ToLowerInvariant() };
                for (; j > 1 && t[j - 1].Kind == K.Dot; j -= 2) name.Insert(0, t[j - 2].Text.ToLowerInvariant());
                if (name.Count > 1 && name[^2] == "dbo") name[^2] = "public";
                string table = string.Join(".", name.TakeLast(2).Select(n => "\"" + n.Replace("\"", "\"\"") + "\""));
                if (!tables.Contains(table)) tables.Add(table);
            }
            return tables;
        }

        /// <summary>Rewrites one T-SQL statement as one or more PostgreSQL statements.</summary>
        public static List<PgStatement> Translate(List<Tok> toks)
        {
            string verb = toks[0].Upper;
            if (verb == "MERGE") return Merge(toks);
            if (verb is "INSERT" or "UPDATE" or "DELETE") toks = OutputToReturning(toks, verb);
            return [Emit(toks, verb)];
        }

        /// <summary>A T-SQL expression inside a PostgreSQL template such as "SELECT CAST(({0}) AS integer)".</summary>
        public static PgStatement Expression(List<Tok> expr, string template)
        {
            var st = Emit(expr, "SELECT");
            st.Sql = string.Format(template, st.Sql);
            return st;
        }

        /// <summary>INSERT/UPDATE/DELETE ... OUTPUT INSERTED.x ... becomes ... RETURNING x.</summary>
        static List<Tok> OutputToReturning(List<Tok> t, string verb)
        {
            int output = FindTop(t, 1, t.Count, x => x.Is("OUTPUT"));
            if (output < 0) return t;
            string[] ends = verb == "INSERT" ? ["VALUES", "SELECT", "DEFAULT", "EXEC", "EXECUTE"] : ["FROM", "WHERE", "OPTION"];
            int end = FindTop(t, output + 1, t.Count, x => x.IsAny(ends));
            if (end < 0) end = t.Count;
            var list = t.GetRange(output + 1, end - output - 1);
            if (FindTop(list, 0, list.Count, x => x.Is("INTO")) >= 0) throw new NotSupportedException("OUTPUT ... INTO is not supported by the stand-in");
            // PostgreSQL's RETURNING on an UPDATE gives the row after the change. So DELETED.x in
            // an UPDATE yields the new value here, unlike SQL Server, where DELETED holds the
            // value from before the update.
            return [.. t.Take(output), .. t.Skip(end), new Tok(K.Word, "RETURNING"), .. StripPseudoTables(list, null)];
        }

        /// <summary>INSERTED.x / DELETED.x become x, or alias.x when an alias is given.</summary>
        static List<Tok> StripPseudoTables(List<Tok> list, Tok? alias)
        {
            var result = new List<Tok>();
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].Kind == K.Var && list[i].Text.StartsWith("$action", StringComparison.OrdinalIgnoreCase))
                    throw new NotSupportedException("OUTPUT $action is not supported by the stand-in");
                if (list[i].IsAny("INSERTED", "DELETED") && i + 1 < list.Count && list[i + 1].Kind == K.Dot)
                {
                    if (alias.HasValue) result.Add(alias.Value); else i++;   // alias.x, or bare x
                    continue;
                }
                result.Add(list[i]);
            }
            return result;
        }

        /// <summary>
        /// MERGE becomes PostgreSQL's MERGE INTO; an OUTPUT clause becomes a second statement that
        /// selects the target rows matching the ON condition after the merge.
        /// </summary>
        static List<PgStatement> Merge(List<Tok> t)
        {
            int i = t[1].Is("INTO") ? 2 : 1, start = i;
            i++;
            while (t[i].Kind == K.Dot) i += 2;
            var target = t.GetRange(start, i - start);
            if (t[i].Is("AS")) i++;
            Tok alias = t[i].Is("USING") ? target[^1] : t[i++];
            if (!t[i].Is("USING")) throw new FormatException("MERGE: USING expected");
            int on = FindTop(t, i + 1, t.Count, x => x.Is("ON"));
            int when = FindTop(t, on + 1, t.Count, x => x.Is("WHEN"));
            int output = FindTop(t, when, t.Count, x => x.Is("OUTPUT"));
            var source = t.GetRange(i + 1, on - i - 1);
            var cond = t.GetRange(on + 1, when - on - 1);
            var whens = t.GetRange(when, (output < 0 ? t.Count : output) - when);
            for (int k = 0; k < whens.Count - 1; k++)
            {
                if (!whens[k].Is("BY")) continue;
                if (whens[k + 1].Is("SOURCE")) throw new NotSupportedException("MERGE ... WHEN NOT MATCHED BY SOURCE is not supported by PostgreSQL 15");
                if (whens[k + 1].Is("TARGET")) whens.RemoveRange(k, 2);
            }
            var As = new Tok(K.Word, "AS");
            var result = new List<PgStatement>
            {
                Emit([new Tok(K.Word, "MERGE"), new Tok(K.Word, "INTO"), .. target, As, alias, new Tok(K.Word, "USING"), .. source,
                    new Tok(K.Word, "ON"), .. cond, .. whens], "MERGE"),
            };
            // The OUTPUT rows come from a separate SELECT that runs after the merge and joins
            // target to source on the ON condition. As a result, rows the merge deleted are
            // missing, and matched rows that no WHEN clause changed still appear. DELETED.x also
            // reads the current value. This differs from SQL Server's OUTPUT, which returns
            // exactly the affected rows with their before and after values.
            if (output >= 0)
            {
                var list = StripPseudoTables(t.GetRange(output + 1, t.Count - output - 1), alias);
                result.Add(Emit([new Tok(K.Word, "SELECT"), .. list, new Tok(K.Word, "FROM"), .. target, As, alias,
                    new Tok(K.Word, "JOIN"), .. source, new Tok(K.Word, "ON"), .. cond], "SELECT"));
            }
            return result;
        }

        static PgStatement Emit(List<Tok> toks, string verb)
        {
            var e = new Emitter();
            e.Range(toks, 0, toks.Count);
            return new PgStatement { Sql = e.Text, Verb = verb, Vars = e.Vars };
        }

        sealed class Emitter
        {
            public readonly List<string> Vars = [];
            List<string> parts = [];
            public string Text
            {
                get
                {
                    var sb = new StringBuilder();
                    foreach (var p in parts)
                    {
                        if (sb.Length > 0 && sb[^1] is not ('(' or '.') && p[0] is not (')' or ',' or '.')) sb.Append(' ');
                        sb.Append(p);
                    }
                    return sb.ToString();
                }
            }

            void Out(string s) => parts.Add(s);

            string Var(string name)
            {
                int k = Vars.FindIndex(v => v.Equals(name, StringComparison.OrdinalIgnoreCase));
                if (k < 0) { Vars.Add(name); k = Vars.Count - 1; }
                return "$" + (k + 1);
            }

            /// <summary>Emits tokens [from, to); a SELECT TOP n at this level becomes a LIMIT at its end.</summary>
            public void Range(List<Tok> t, int from, int to)
            {
                List<string> limit = null;
                for (int i = from; i < to; i++)
                {
                    var x = t[i];
                    bool call = i + 1 < to && t[i + 1].Kind == K.Open;
                    switch (x.Kind)
                    {
                        case K.Open when i > from && t[i - 1].Kind is K.Word or K.Quoted && i + 1 < to && t[i + 1].Kind == K.Word && Hints.Contains(t[i + 1].Upper):
                            i = Match(t, i);   // table hint without WITH: FROM t a (NOLOCK)
                            continue;
                        case K.Open:
                            int m = Match(t, i);
                            Out("("); Range(t, i + 1, m); Out(")");
                            i = m;
                            continue;
                        case K.Quoted:
                            Out("\"" + x.Text.ToLowerInvariant().Replace("\"", "\"\"") + "\"");
                            continue;
                        case K.Var:
                            string v = x.Upper;
                            // @@IDENTITY is treated like SCOPE_IDENTITY here, although SQL
                            // Server's @@IDENTITY also sees identity values generated in other
                            // scopes such as triggers. @@TRANCOUNT and @@ERROR always read 0 here,
                            // while SQL Server reports the open transaction nesting level and the
                            // error number of the previous statement.
                            Out(v == "@@IDENTITY" ? "tsql.scope_identity()" : v == "@@TRANCOUNT" || v == "@@ERROR" ? "0" : Var(x.Text));
                            continue;
                        case not K.Word:
                            Out(x.Text);
                            continue;
                    }
                    switch (x.Upper)
                    {
                        case "SELECT" when t.Count > i + 1 && (t[i + 1].Is("TOP") || (t[i + 1].IsAny("DISTINCT", "ALL") && i + 2 < to && t[i + 2].Is("TOP"))):
                            Out("SELECT");
                            if (!t[++i].Is("TOP")) Out(t[i++].Text);
                            i++;
                            var saved = parts;
                            parts = limit = [];
                            if (t[i].Kind == K.Open) { int close = Match(t, i); Range(t, i, close + 1); i = close; }
                            else Out(t[i].Text);
                            parts = saved;
                            if (i + 1 < to && t[i + 1].IsAny("PERCENT", "WITH")) throw new NotSupportedException("TOP ... PERCENT / WITH TIES is not supported by the stand-in");
                            continue;
                        case "WITH" when call && i + 2 < to && t[i + 2].Kind == K.Word && Hints.Contains(t[i + 2].Upper):
                        case "OPTION" when call:
                            // Because the hints are dropped, NOLOCK and READUNCOMMITTED reads see
                            // only committed rows under PostgreSQL, unlike SQL Server, where those
                            // hints allow dirty reads.
                            i = Match(t, i + 1);   // table hints and query options have no PostgreSQL meaning here
                            continue;
                        case "CROSS" when i + 1 < to && t[i + 1].Is("APPLY"):
                            Out("CROSS JOIN LATERAL"); i++;
                            continue;
                        case "OUTER" when i + 1 < to && t[i + 1].Is("APPLY"):
                            Out("LEFT JOIN LATERAL");
                            int k = i + 2;
                            if (t[k].Kind == K.Open) k = Match(t, k) + 1;
                            if (k < to && t[k].Is("AS")) k++;
                            if (k < to && (t[k].Kind is K.Word or K.Quoted) && !t[k].IsAny("WHERE", "JOIN", "CROSS", "OUTER", "LEFT", "INNER", "ORDER", "GROUP")) k++;
                            if (k < to && t[k].Kind == K.Open) k = Match(t, k) + 1;
                            Range(t, i + 2, k); Out("ON true");
                            i = k - 1;
                            continue;
                        case "LIKE":
                            Out("ILIKE");   // SQL Server's default collation compares case-insensitively
                            continue;
                    }
                    if (!call) { Out(x.Text); continue; }
                    int end = Match(t, i + 1);
                    switch (x.Upper)
                    {
                        // These become PostgreSQL's transaction start time, so the value stays the
                        // same for every statement in one transaction. In SQL Server, GETDATE,
                        // GETUTCDATE and their SYS forms are read again for each statement.
                        case "GETUTCDATE" or "SYSUTCDATETIME": Out("(now() AT TIME ZONE 'UTC')"); i = end; continue;
                        case "GETDATE" or "SYSDATETIME": Out("LOCALTIMESTAMP"); i = end; continue;
                        case "SYSDATETIMEOFFSET": Out("now()"); i = end; continue;
                        case "SCOPE_IDENTITY": Out("tsql.scope_identity()"); i = end; continue;
                        case "NEWID": Out("gen_random_uuid()"); i = end; continue;
                        case "ISNULL": Out("tsql.isnull"); continue;
                        case "LEN": Out("tsql.len"); continue;
                        case "COUNT_BIG": Out("count"); continue;
                        case "SUM": Out("tsql.sum"); continue;
                        case "COUNT" when !(end + 1 < to && t[end + 1].Is("OVER")):
                            Out("CAST(count("); Range(t, i + 2, end); Out(") AS integer)");   // COUNT is int in T-SQL
                            i = end;
                            continue;
                        case "DATEADD":
                            Out("tsql.dateadd("); Out($"'{t[i + 2].Text.ToLowerInvariant()}'"); Range(t, i + 3, end); Out(")");
                            i = end;
                            continue;
                        case "CAST" or "TRY_CAST":
                            int As = -1;
                            for (int j = i + 2, depth = 0; j < end; j++)
                            {
                                if (depth == 0 && t[j].Is("AS")) As = j;
                                depth += t[j].Kind == K.Open ? 1 : t[j].Kind == K.Close ? -1 : 0;
                            }
                            Out("CAST("); Range(t, i + 2, As); Out("AS " + MapType(t.GetRange(As + 1, end - As - 1)) + ")");
                            i = end;
                            continue;
                        case "CONVERT" or "TRY_CONVERT":
                            // Any third CONVERT argument, the style, is skipped. Date and number
                            // text therefore follows PostgreSQL's cast formats, not the format SQL
                            // Server picks for that style.
                            int c1 = FindTop(t, i + 2, end, y => y.Kind == K.Comma), c2 = FindTop(t, c1 + 1, end, y => y.Kind == K.Comma);
                            Out("CAST("); Range(t, c1 + 1, c2 < 0 ? end : c2); Out("AS " + MapType(t.GetRange(i + 2, c1 - i - 2)) + ")");
                            i = end;
                            continue;
                    }
                    Out(x.Text);
                }
                if (limit != null) { Out("LIMIT"); parts.AddRange(limit); }
            }
        }
    }
}
