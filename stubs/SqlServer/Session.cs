// Stands in for SQL Server (TDS listener handing work to PostgreSQL).
// This file: one client connection: login, SQL batches, RPC calls (stored procedures and
// sp_executesql), transaction requests and attention, each run on its own PostgreSQL connection.
using System.Buffers.Binary;
using System.Data;
using System.Net.Sockets;
using Npgsql;

namespace CysaRio.AgencyPortal.SqlServerStandIn
{
    /// <summary>A T-SQL variable or parameter: its value and the PostgreSQL type it is bound as.</summary>
    sealed class Variable(string pgType, object value)
    {
        public string PgType = pgType;
        public object Value = value;
    }

    /// <summary>An RPC parameter as the client sent it.</summary>
    sealed record Param(string Name, bool Output, SqlType Type, object Value);

    /// <summary>An error to report to the client as an ERROR token.</summary>
    sealed class TdsError(int number, string message) : Exception(message)
    {
        public int Number = number;
    }

    sealed class Session(TcpClient client)
    {
        const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
        static readonly bool Verbose = Environment.GetEnvironmentVariable("PORTAL_SQL_LOG") == "1";
        static volatile bool helpersLoaded;
        static readonly object helpersGate = new();

        TdsConnection tds;
        NpgsqlConnection pg;
        NpgsqlTransaction tx;          // the client's transaction (TDS transaction manager requests)
        NpgsqlTransaction implicitTx;  // a procedure call that returns cursors, or a batch that locks tables, runs in one of its own
        long txId;
        volatile NpgsqlCommand running;          // the statement an attention cancels
        Dictionary<string, string> names = [];   // original spellings, to restore result column case

        public static void Log(string message) => Console.Error.WriteLine($"{DateTime.UtcNow:HH:mm:ss.fff} {message}");

        public void Run()
        {
            using var _ = client;
            tds = new TdsConnection(client.GetStream());
            // Requests are read on their own thread, so that an attention (cancel) can stop the
            // PostgreSQL statement still running for the request before it.
            var queue = new System.Collections.Concurrent.BlockingCollection<(byte Type, byte Status, byte[] Data)>();
            new Thread(() =>
            {
                try
                {
                    while (tds.Read() is { } m)
                    {
                        if (m.Type == 0x06) try { running?.Cancel(); } catch (Exception) { }
                        queue.Add(m);
                    }
                }
                catch (Exception) { }   // the session has ended
                finally { queue.CompleteAdding(); }
            }) { IsBackground = true }.Start();
            try
            {
                foreach (var msg in queue.GetConsumingEnumerable())
                {
                    var w = new TokenWriter();
                    switch (msg.Type)
                    {
                        case 0x12: tds.Send(4, PreLoginReply()); continue;
                        case 0x10:
                            int packetSize = Login(msg.Data, w);
                            tds.Send(4, w.ToArray());
                            if (packetSize == 0) return;
                            tds.PacketSize = packetSize;
                            continue;
                        case 0x06: w.Done(Done, TokenWriter.DoneAttn, 0, 0); break;
                        default:
                            // A reset only rolls back the client's transaction here. SQL Server's
                            // connection reset also drops the session's temporary objects and
                            // restores its SET options.
                            if ((msg.Status & 0x08) != 0 && tx != null) { tx.Rollback(); tx = null; }   // RESETCONNECTION
                            // Only SQL batches, RPC calls and transaction manager requests are
                            // served. Any other message type, bulk load among them, gets error
                            // 50000 in this stub, while SQL Server handles it.
                            if (msg.Type == 0x01) Batch(msg.Data, w);
                            else if (msg.Type == 0x03) Rpc(msg.Data, w);
                            else if (msg.Type == 0x0E) TransactionRequest(msg.Data, w);
                            else { w.Message(0xAA, 50000, 16, $"TDS message type {msg.Type} is not supported by the stand-in"); w.Done(Done, TokenWriter.DoneError, 0, 0); }
                            break;
                    }
                    tds.Send(4, w.ToArray());
                }
            }
            catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException) { }
            catch (Exception e) { Log("session ended: " + e); }
            finally { pg?.Dispose(); }
        }

        /// <summary>
        /// The reply always says encryption is not supported, so the login and the whole session
        /// travel without TLS in this stub. SQL Server offers encryption at pre-login and can
        /// insist on it.
        /// </summary>
        static byte[] PreLoginReply()
        {
            // VERSION 16.0.1000, ENCRYPTION = NOT_SUP (no TLS), INSTOPT = 0, MARS = off.
            (byte Token, byte[] Data)[] options = [(0, [16, 0, 0x03, 0xE8, 0, 0]), (1, [2]), (2, [0]), (4, [0])];
            var w = new TokenWriter();
            int offset = options.Length * 5 + 1;
            foreach (var (token, data) in options)
            {
                w.Byte(token); w.Byte((byte)(offset >> 8)); w.Byte((byte)offset); w.Byte(0); w.Byte((byte)data.Length);
                offset += data.Length;
            }
            w.Byte(0xFF);
            foreach (var (_, data) in options) w.Bytes(data);
            return w.ToArray();
        }

        /// <summary>Accepts any login; returns the packet size to use, or 0 when PostgreSQL cannot be reached.</summary>
        int Login(byte[] d, TokenWriter w)
        {
            string Field(int at) => System.Text.Encoding.Unicode.GetString(d,
                BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(at)), BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(at + 2)) * 2);
            int packetSize = Math.Clamp((int)BinaryPrimitives.ReadUInt32LittleEndian(d.AsSpan(8)), 512, 32767);
            string database = Field(68);
            try
            {
                pg = new NpgsqlConnection(Program.PgConnectionString);
                pg.Open();
                LoadHelpers();
            }
            catch (Exception e)
            {
                Log("login failed: " + e.Message);
                w.Message(0xAA, 18456, 14, "Login failed: the SQL Server stand-in could not open its PostgreSQL session: " + e.Message);
                w.Done(Done, TokenWriter.DoneError, 0, 0);
                return 0;
            }
            // The database the client asks for is reported as current without any check that it
            // exists. SQL Server refuses the login when it has no such database.
            w.EnvChange(1, database.Length > 0 ? database : "portal", "master");
            w.EnvChangeBytes(7, SqlType.DefaultCollation, []);
            w.EnvChange(2, "us_english", "");
            w.EnvChange(4, packetSize.ToString(), "4096");
            w.Sized(0xAD, x => { x.Byte(1); x.Bytes([0x74, 0x00, 0x00, 0x04]); x.BVarChar("Microsoft SQL Server"); x.Bytes([16, 0, 0x03, 0xE8]); });
            w.Done(Done, 0, 0, 0);
            return packetSize;
        }

        /// <summary>Creates the tsql helper schema (tsql.sql) once per process.</summary>
        void LoadHelpers()
        {
            if (helpersLoaded) return;
            lock (helpersGate)
            {
                if (helpersLoaded) return;
                using var stream = typeof(Session).Assembly.GetManifestResourceStream("tsql.sql");
                using var cmd = new NpgsqlCommand(new StreamReader(stream).ReadToEnd(), pg);
                cmd.ExecuteNonQuery();
                helpersLoaded = true;
            }
        }

        // ---- requests ----

        void Batch(byte[] data, TokenWriter w)
        {
            var r = new Reader(data);
            r.SkipAllHeaders();
            string sql = r.Unicode((data.Length - r.Pos) / 2);
            if (Verbose) Log("batch: " + sql);
            bool ok = RunText(sql, NewVariables(), w, Done);
            w.Done(Done, ok ? 0 : TokenWriter.DoneError, 0, 0);
        }

        void Rpc(byte[] data, TokenWriter w)
        {
            var r = new Reader(data);
            r.SkipAllHeaders();
            while (r.More)
            {
                int nameLength = r.UShort(), procId = 0;
                string name = nameLength == 0xFFFF ? null : r.Unicode(nameLength);
                if (name == null) procId = r.UShort();
                r.UShort();   // option flags
                var ps = new List<Param>();
                bool ok = true;
                try
                {
                    while (r.More && r.Peek is not (0xFF or 0xFE))
                    {
                        string pname = r.BVarChar();
                        byte status = r.Byte();
                        var type = SqlType.ReadInfo(r);
                        ps.Add(new Param(pname, (status & 1) != 0, type, type.ReadValue(r)));
                    }
                }
                catch (NotSupportedException e)
                {
                    w.Message(0xAA, 50000, 16, e.Message);
                    w.Done(DoneProc, TokenWriter.DoneError, 0, 0);
                    return;
                }
                bool last = !r.More;
                if (!last) r.Byte();
                string bare = name?.Replace("[", "").Replace("]", "");
                // Of the system procedure ids, only 10 (sp_executesql) is run, and every other id
                // ends in error 50000. SQL Server also serves the others, such as sp_prepare,
                // sp_execute and the cursor procedures.
                if (procId == 10 || (bare != null && (bare.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || bare.Equals("sys.sp_executesql", StringComparison.OrdinalIgnoreCase))))
                    ok = ExecuteSql(ps, w);
                else if (name == null)
                    ok = Fail(w, new TdsError(50000, $"system procedure id {procId} is not supported by the stand-in"), DoneInProc);
                else
                    ok = CallProcedure(name, ps, w);
                w.Done(DoneProc, (ok ? 0 : TokenWriter.DoneError) | (last ? 0 : TokenWriter.DoneMore), 0, 0);
            }
        }

        void TransactionRequest(byte[] data, TokenWriter w)
        {
            var r = new Reader(data);
            r.SkipAllHeaders();
            int type = r.UShort();
            try
            {
                switch (type)
                {
                    case 5:   // TM_BEGIN_XACT
                        byte isolation = r.Byte();
                        r.BVarChar();
                        Begin(isolation, w);
                        break;
                    case 7 or 8:   // TM_COMMIT_XACT, TM_ROLLBACK_XACT
                        string savepoint = r.BVarChar();
                        int flags = r.More ? r.Byte() : 0;
                        if (type == 8 && savepoint.Length > 0) { tx?.Rollback(savepoint); break; }
                        var ending = tx;
                        tx = null;
                        bool committed = false;
                        try { if (type == 7) { ending?.Commit(); committed = true; } else ending?.Rollback(); }
                        finally { w.EnvChangeBytes((byte)(committed ? 9 : 10), [], BitConverter.GetBytes(txId)); }   // a failed commit rolled back
                        if ((flags & 1) != 0) { byte level = r.Byte(); r.BVarChar(); Begin(level, w); }
                        break;
                    case 9:   // TM_SAVE_XACT
                        tx?.Save(r.BVarChar());
                        break;
                    default:
                        // Only begin, commit, rollback and save are served in this stub. SQL
                        // Server also answers the distributed-transaction requests, such as
                        // propagate, promote and the DTC address, which land here as errors.
                        throw new TdsError(50000, $"transaction request {type} is not supported by the stand-in");
                }
                w.Done(Done, 0, 0, 0);
            }
            catch (Exception e) when (e is PostgresException or TdsError or NpgsqlException)
            {
                Fail(w, e, Done);
                w.Done(Done, TokenWriter.DoneError, 0, 0);
            }
        }

        void Begin(byte isolation, TokenWriter w)
        {
            // PostgreSQL runs read uncommitted as read committed. So the dirty reads that SQL
            // Server allows at level 1 never happen here.
            tx = pg.BeginTransaction(isolation switch
            {
                1 => IsolationLevel.ReadUncommitted,
                3 or 5 => IsolationLevel.RepeatableRead,
                4 => IsolationLevel.Serializable,
                _ => IsolationLevel.ReadCommitted,
            });
            w.EnvChangeBytes(8, BitConverter.GetBytes(++txId), []);
        }

        // ---- T-SQL text ----

        static Dictionary<string, Variable> NewVariables() =>
            new(StringComparer.OrdinalIgnoreCase) { ["@@ROWCOUNT"] = new Variable("integer", 0) };

        bool ExecuteSql(List<Param> ps, TokenWriter w)
        {
            if (ps.Count == 0) return Fail(w, new TdsError(50000, "sp_executesql expects @stmt"), DoneInProc);
            var vars = NewVariables();
            // Each argument is bound with the type it was sent as, and the parameter definition in
            // the second argument is never read. SQL Server declares the parameters from that
            // definition and converts the arguments to it.
            foreach (var p in ps.Skip(2)) vars[p.Name] = new Variable(p.Type.PgType, p.Value);
            bool ok = RunText(Convert.ToString(ps[0].Value), vars, w, DoneInProc);
            w.Byte(0x79); w.Int(0);
            for (int k = 2; k < ps.Count; k++)
                if (ps[k].Output) w.ReturnValue(k, ps[k].Name, ps[k].Type.ForOutput(vars[ps[k].Name].Value), vars[ps[k].Name].Value);
            return ok;
        }

        /// <summary>Runs a T-SQL batch statement by statement; false (after an ERROR token) when it failed.</summary>
        bool RunText(string sql, Dictionary<string, Variable> vars, TokenWriter w, byte done)
        {
            try
            {
                var toks = TSql.Tokenize(sql);
                names = new Dictionary<string, string>(StringComparer.Ordinal);
                TSql.CollectNames(toks, names);
                // Tables hinted UPDLOCK or HOLDLOCK stay locked until the batch ends (or the client's
                // transaction does), so that two batches cannot both pass the same NOT EXISTS.
                var locked = TSql.LockedTables(toks);
                // The hint becomes a whole-table SHARE ROW EXCLUSIVE lock. SQL Server takes row or
                // key-range locks for UPDLOCK and HOLDLOCK, so here a batch also waits for batches
                // that touch other rows of the same table.
                bool own = locked.Count > 0 && tx == null;
                if (own) implicitTx = pg.BeginTransaction();
                try
                {
                    foreach (var table in locked)
                    {
                        using var lockCmd = Command(new PgStatement { Sql = $"LOCK TABLE {table} IN SHARE ROW EXCLUSIVE MODE" }, vars);
                        Guarded(() => lockCmd.ExecuteNonQuery());
                    }
                    foreach (var stmt in TSql.Parse(toks)) Execute(stmt, vars, w, done);
                    if (own) implicitTx.Commit();
                }
                finally
                {
                    if (own) { implicitTx.Dispose(); implicitTx = null; }
                }
                return true;
            }
            catch (Exception e) when (e is not (IOException or SocketException)) { return Fail(w, e, done); }
        }

        void Execute(Stmt stmt, Dictionary<string, Variable> vars, TokenWriter w, byte done)
        {
            switch (stmt)
            {
                case SqlStmt s when s.Toks.Count > 2 && s.Toks[0].Is("SELECT") && s.Toks[1].Kind == K.Var && s.Toks[2].Text == "=":
                    AssignFromSelect(s.Toks, vars);
                    break;
                case SqlStmt s:
                    foreach (var st in TSql.Translate(s.Toks)) RunStatement(st, vars, w, done);
                    break;
                case BlockStmt b:
                    foreach (var inner in b.Body) Execute(inner, vars, w, done);
                    break;
                case IfStmt f:
                    var test = TSql.Expression(f.Cond, "SELECT COALESCE(({0}), false)");
                    if ((bool)Scalar(test, vars)) Execute(f.Then, vars, w, done);
                    else if (f.Else != null) Execute(f.Else, vars, w, done);
                    break;
                case DeclareStmt d:
                    vars[d.Name] = new Variable(d.PgType, DBNull.Value);
                    if (d.Init != null) vars[d.Name].Value = Scalar(TSql.Expression(d.Init, $"SELECT CAST(({{0}}) AS {d.PgType})"), vars);
                    break;
                case SetStmt s:
                    if (!vars.TryGetValue(s.Name, out var v)) throw new TdsError(137, $"Must declare the scalar variable \"{s.Name}\".");
                    List<Tok> expr = s.Op == "=" ? s.Expr
                        : [new Tok(K.Var, s.Name), new Tok(K.Op, s.Op[..1]), new Tok(K.Open, "("), .. s.Expr, new Tok(K.Close, ")")];
                    v.Value = Scalar(TSql.Expression(expr, $"SELECT CAST(({{0}}) AS {v.PgType})"), vars);
                    break;
            }
        }

        /// <summary>SELECT @a = x, @b = y [FROM ...]: the variables take the values of the last row.</summary>
        void AssignFromSelect(List<Tok> t, Dictionary<string, Variable> vars)
        {
            var targets = new List<Variable>();
            var select = new List<Tok> { t[0] };
            int i = 1, depth = 0;
            for (; i < t.Count && !(depth == 0 && t[i].Is("FROM")); i++)
            {
                if (depth == 0 && (i == 1 || t[i - 1].Kind == K.Comma) && t[i].Kind == K.Var && t[i + 1].Text == "=")
                {
                    if (!vars.TryGetValue(t[i].Text, out var v)) throw new TdsError(137, $"Must declare the scalar variable \"{t[i].Text}\".");
                    targets.Add(v);
                    int end = i + 2;
                    for (int d = 0; end < t.Count && !(d == 0 && (t[end].Kind == K.Comma || t[end].Is("FROM"))); end++)
                        d += t[end].Kind == K.Open ? 1 : t[end].Kind == K.Close ? -1 : 0;
                    select.AddRange([new Tok(K.Word, "CAST"), new Tok(K.Open, "("), .. t.GetRange(i + 2, end - i - 2), new Tok(K.Word, "AS"), new Tok(K.Word, v.PgType), new Tok(K.Close, ")")]);
                    i = end - 1;
                    continue;
                }
                depth += t[i].Kind == K.Open ? 1 : t[i].Kind == K.Close ? -1 : 0;
                select.Add(t[i]);
            }
            select.AddRange(t.Skip(i));
            using var cmd = Command(TSql.Translate(select)[0], vars);
            Guarded(() =>
            {
                using var reader = cmd.ExecuteReader();
                int rows = 0;
                while (reader.Read())
                {
                    rows++;
                    for (int k = 0; k < targets.Count; k++) targets[k].Value = reader.GetValue(k);
                }
                vars["@@ROWCOUNT"].Value = rows;
                return rows;
            });
        }

        void RunStatement(PgStatement st, Dictionary<string, Variable> vars, TokenWriter w, byte done)
        {
            using var cmd = Command(st, vars);
            Guarded(() =>
            {
                using var reader = cmd.ExecuteReader();
                long count;
                int curCmd = st.Verb switch
                {
                    "INSERT" or "MERGE" => TokenWriter.CmdInsert, "UPDATE" => TokenWriter.CmdUpdate,
                    "DELETE" => TokenWriter.CmdDelete, _ => TokenWriter.CmdSelect,
                };
                if (reader.FieldCount > 0)
                {
                    var (cols, types, rows) = ReadAll(reader);
                    w.ResultSet(cols, types, rows);
                    reader.Close();
                    count = curCmd == TokenWriter.CmdSelect ? rows.Count : reader.RecordsAffected;
                }
                else
                {
                    reader.Close();
                    count = Math.Max(0, reader.RecordsAffected);
                }
                vars["@@ROWCOUNT"].Value = (int)count;
                w.Done(done, TokenWriter.DoneMore | TokenWriter.DoneCount, curCmd, count);
                return 0;
            });
        }

        object Scalar(PgStatement st, Dictionary<string, Variable> vars)
        {
            using var cmd = Command(st, vars);
            return Guarded(() => cmd.ExecuteScalar()) ?? DBNull.Value;
        }

        NpgsqlCommand Command(PgStatement st, Dictionary<string, Variable> vars)
        {
            if (Verbose) Log("pg: " + st.Sql);
            var cmd = running = new NpgsqlCommand(st.Sql, pg, tx ?? implicitTx);
            foreach (var name in st.Vars)
            {
                if (!vars.TryGetValue(name, out var v)) throw new TdsError(137, $"Must declare the scalar variable \"{name}\".");
                cmd.Parameters.Add(Bind(v.Value, v.PgType));
            }
            return cmd;
        }

        /// <summary>A parameter of the given PostgreSQL type, with the value in the form Npgsql writes for it.</summary>
        static NpgsqlParameter Bind(object value, string pgType)
        {
            string type = pgType.Split('(')[0] switch
            {
                "text" or "varchar" or "char" => "citext",   // compares ignoring case, as SQL Server's default collation does
                "timestamptz" => "timestamp with time zone",
                "timestamp" => "timestamp without time zone",
                "time" => "time without time zone",
                var other => other,
            };
            value = (value, type) switch
            {
                (null, _) => DBNull.Value,
                (DateTimeOffset o, "timestamp with time zone") => o.ToUniversalTime(),
                (DateTime d, "timestamp with time zone") => DateTime.SpecifyKind(d, DateTimeKind.Utc),
                (DateTimeOffset o, "timestamp without time zone" or "date") => o.DateTime,
                (DateTime d, "timestamp without time zone") => DateTime.SpecifyKind(d, DateTimeKind.Unspecified),
                _ => value,
            };
            return new NpgsqlParameter { Value = value, DataTypeName = type };
        }

        /// <summary>
        /// Inside a client transaction each statement runs under a savepoint, so that a failed
        /// statement leaves the transaction usable, as in SQL Server.
        /// </summary>
        T Guarded<T>(Func<T> run)
        {
            // Any PostgreSQL error, a deadlock reported as 1205 among them, undoes only the failed
            // statement here. SQL Server rolls back the whole transaction of a deadlock victim.
            if (tx == null) return run();
            tx.Save("tds_statement");
            try { return run(); }
            catch (PostgresException) { tx.Rollback("tds_statement"); throw; }
        }

        (List<string> Names, List<SqlType> Types, List<object[]> Rows) ReadAll(NpgsqlDataReader reader)
        {
            int n = reader.FieldCount;
            var oids = Enumerable.Range(0, n).Select(reader.GetDataTypeOID).ToArray();
            var rows = new List<object[]>();
            while (reader.Read())
            {
                var row = new object[n];
                for (int i = 0; i < n; i++)
                {
                    if (reader.IsDBNull(i)) { row[i] = DBNull.Value; continue; }
                    row[i] = oids[i] switch
                    {
                        1184 => reader.GetFieldValue<DateTimeOffset>(i),
                        1114 or 1082 => reader.GetFieldValue<DateTime>(i),
                        1083 => reader.GetFieldValue<TimeSpan>(i),
                        1700 or 790 => reader.GetFieldValue<decimal>(i),
                        2278 => DBNull.Value,
                        23 or 20 or 21 or 16 or 700 or 701 or 2950 or 17 => reader.GetValue(i),
                        _ => reader.GetValue(i) switch
                        {
                            string s => s,
                            Array a => "{" + string.Join(",", a.Cast<object>()) + "}",
                            var o => Convert.ToString(o, System.Globalization.CultureInfo.InvariantCulture),
                        },
                    };
                }
                rows.Add(row);
            }
            var types = Enumerable.Range(0, n).Select(i => SqlType.ForPostgres(oids[i], rows.Select(r => r[i]))).ToList();
            var cols = Enumerable.Range(0, n).Select(i => names.GetValueOrDefault(reader.GetName(i), reader.GetName(i))).ToList();
            return (cols, types, rows);
        }

        // ---- stored procedures ----

        /// <summary>
        /// Runs [Schema].[Name] as the PostgreSQL function schema.name, following the convention
        /// written at the top of db/000_schemas.sql.
        /// </summary>
        bool CallProcedure(string procName, List<Param> ps, TokenWriter w)
        {
            try
            {
                var parts = TSql.Tokenize(procName).Where(t => t.Kind is K.Word or K.Quoted).Select(t => t.Text.ToLowerInvariant()).ToList();
                string schema = parts.Count > 1 ? parts[^2] : "public", name = parts[^1];
                if (schema == "dbo") schema = "public";
                var args = new List<(string Name, string Mode, string Type)>();
                string source = null;
                int defaults = 0;
                bool cursors = false;
                using (var meta = new NpgsqlCommand("""
                    SELECT p.oid, p.prosrc, p.pronargdefaults, a.name, a.mode::text, format_type(a.type, NULL), format_type(p.prorettype, NULL)
                    FROM pg_proc p JOIN pg_namespace n ON n.oid = p.pronamespace
                    LEFT JOIN LATERAL unnest(coalesce(p.proallargtypes, p.proargtypes::oid[]), p.proargnames,
                        coalesce(p.proargmodes, array_fill('i'::"char", ARRAY[p.pronargs::int])))
                        WITH ORDINALITY AS a(type, name, mode, ord) ON true
                    WHERE n.nspname = $1 AND p.proname = $2
                    ORDER BY p.oid, a.ord
                    """, pg, tx ?? implicitTx))
                {
                    meta.Parameters.Add(new NpgsqlParameter { Value = schema });
                    meta.Parameters.Add(new NpgsqlParameter { Value = name });
                    using var r = Guarded(() => meta.ExecuteReader());
                    uint oid = 0;
                    while (r.Read())
                    {
                        if (oid != 0 && r.GetFieldValue<uint>(0) != oid) break;
                        oid = r.GetFieldValue<uint>(0);
                        source = r.GetString(1);
                        defaults = r.GetInt16(2);
                        cursors |= r.GetString(6) == "refcursor";
                        if (!r.IsDBNull(3)) args.Add((r.GetString(3), r.GetString(4), r.GetString(5)));
                    }
                }
                if (source == null) throw new TdsError(2812, $"Could not find stored procedure '{procName}'.");
                names = new Dictionary<string, string>(StringComparer.Ordinal);
                TSql.CollectNames(TSql.Tokenize(source), names);

                // Named notation: only the parameters the function declares, cast to their types.
                var call = new List<string>();
                var binds = new List<NpgsqlParameter>();
                var inputs = args.Where(a => a.Mode is "i" or "b" or "v").ToList();
                for (int k = 0; k < inputs.Count; k++)
                {
                    var p = ps.FirstOrDefault(p => ("p_" + p.Name.TrimStart('@')).Equals(inputs[k].Name, StringComparison.OrdinalIgnoreCase));
                    if (p == null)
                    {
                        if (k < inputs.Count - defaults && inputs[k].Mode != "b")
                            throw new TdsError(201, $"Procedure or function '{procName}' expects parameter '@{inputs[k].Name[2..]}', which was not supplied.");
                        continue;
                    }
                    binds.Add(Bind(p.Value, p.Type.PgType));
                    call.Add($"\"{inputs[k].Name}\" => ${binds.Count}::{inputs[k].Type}");
                }
                // An argument the function does not declare is only logged and dropped here. An
                // undeclared output argument comes back with the value it was sent with. SQL
                // Server refuses such a call with error 8145.
                foreach (var p in ps.Where(p => !p.Output && !inputs.Any(a => a.Name.Equals("p_" + p.Name.TrimStart('@'), StringComparison.OrdinalIgnoreCase))))
                    Log($"{procName}: parameter {p.Name} is not declared by {schema}.{name}; ignored");

                cursors |= args.Any(a => a.Mode is "o" or "b" or "t" && a.Type == "refcursor");
                if (cursors && tx == null) implicitTx = pg.BeginTransaction();
                try
                {
                    var st = new PgStatement { Sql = $"SELECT * FROM \"{schema}\".\"{name}\"({string.Join(", ", call)})" };
                    if (Verbose) Log("pg: " + st.Sql);
                    using var cmd = running = new NpgsqlCommand(st.Sql, pg, tx ?? implicitTx);
                    cmd.Parameters.AddRange(binds.ToArray());
                    List<string> cols; List<SqlType> types; List<object[]> rows;
                    List<uint> oids;
                    using (var reader = Guarded(() => cmd.ExecuteReader()))
                    {
                        oids = Enumerable.Range(0, reader.FieldCount).Select(reader.GetDataTypeOID).ToList();
                        (cols, types, rows) = ReadAll(reader);
                    }
                    var outputs = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                    var data = new List<int>();
                    var cursorCols = new List<int>();
                    for (int i = 0; i < cols.Count; i++)
                    {
                        if (oids[i] == 2278) continue;   // RETURNS void
                        if (ps.Any(p => p.Output && ("p_" + p.Name.TrimStart('@')).Equals(cols[i], StringComparison.OrdinalIgnoreCase))) outputs[cols[i]] = i;
                        else if (oids[i] == 1790) cursorCols.Add(i);
                        else data.Add(i);
                    }
                    if (data.Count > 0)
                    {
                        var projected = rows.Select(row => data.Select(i => row[i]).ToArray()).ToList();
                        w.ResultSet(data.Select(i => cols[i]).ToList(), data.Select(i => types[i]).ToList(), projected);
                        w.Done(DoneInProc, TokenWriter.DoneMore | TokenWriter.DoneCount, TokenWriter.CmdSelect, rows.Count);
                    }
                    foreach (var row in rows)
                        foreach (int i in cursorCols)
                        {
                            if (row[i] is not string cursor) continue;
                            string quoted = "\"" + cursor.Replace("\"", "\"\"") + "\"";
                            using (var fetch = new NpgsqlCommand($"FETCH ALL FROM {quoted}", pg, tx ?? implicitTx))
                            using (var reader = fetch.ExecuteReader())
                            {
                                var (fc, ft, fr) = ReadAll(reader);
                                w.ResultSet(fc, ft, fr);
                                w.Done(DoneInProc, TokenWriter.DoneMore | TokenWriter.DoneCount, TokenWriter.CmdSelect, fr.Count);
                            }
                            using var close = new NpgsqlCommand($"CLOSE {quoted}", pg, tx ?? implicitTx);
                            close.ExecuteNonQuery();
                        }
                    implicitTx?.Commit();
                    // The return status is always 0 here, whatever the function did. SQL Server
                    // sends the value of the procedure's RETURN statement.
                    w.Byte(0x79); w.Int(0);   // RETURNSTATUS
                    for (int k = 0; k < ps.Count; k++)
                    {
                        if (!ps[k].Output) continue;
                        object value = outputs.TryGetValue("p_" + ps[k].Name.TrimStart('@'), out int i)
                            ? (rows.Count > 0 ? rows[0][i] : DBNull.Value) : ps[k].Value;
                        w.ReturnValue(k, ps[k].Name, ps[k].Type.ForOutput(value), value);
                    }
                    return true;
                }
                finally
                {
                    implicitTx?.Dispose();
                    implicitTx = null;
                }
            }
            catch (Exception e) when (e is not (IOException or SocketException)) { return Fail(w, e, DoneInProc); }
        }

        /// <summary>Writes an ERROR token (a PostgreSQL error carries its own message) and returns false.</summary>
        bool Fail(TokenWriter w, Exception e, byte done)
        {
            (int number, string message) = e switch
            {
                PostgresException pe => (pe.SqlState switch
                {
                    "23505" => 2627, "23503" => 547, "23502" => 515, "40P01" or "40001" => 1205,
                    "22001" => 8152, "22012" => 8134, "42P01" => 208, _ => 50000,
                }, pe.MessageText + (pe.Detail != null ? " (" + pe.Detail + ")" : "")),
                TdsError te => (te.Number, te.Message),
                _ => (50000, "SQL Server stand-in: " + e.Message),
            };
            if (e is not (PostgresException or TdsError)) Log("error: " + e);
            else if (Verbose) Log("error: " + message);
            // Every error goes out with class 16. SQL Server gives each error its own class, such
            // as 14 for 2627 and 13 for 1205.
            w.Message(0xAA, number, 16, message);
            w.Done(done, TokenWriter.DoneError | TokenWriter.DoneMore, 0, 0);
            return false;
        }
    }
}
