// Stands in for SQL Server (TDS listener handing work to PostgreSQL).
// This file: settings and the listener; each client connection gets a Session and a thread.
using System.Net;
using System.Net.Sockets;
using Npgsql;

namespace CysaRio.AgencyPortal.SqlServerStandIn
{
    static class Program
    {
        /// <summary>PORTAL_PG_CONNECTION, with the session settings T-SQL semantics need.</summary>
        public static string PgConnectionString;

        static void Print(Stmt stmt, string indent)
        {
            switch (stmt)
            {
                case SqlStmt s: foreach (var st in TSql.Translate(s.Toks)) Console.WriteLine(indent + st + ";"); break;
                case BlockStmt b: foreach (var inner in b.Body) Print(inner, indent); break;
                case DeclareStmt d: Console.WriteLine($"{indent}{d.Name} {d.PgType} := {(d.Init == null ? "NULL" : TSql.Expression(d.Init, "{0}"))}"); break;
                case SetStmt s: Console.WriteLine($"{indent}{s.Name} {s.Op} {TSql.Expression(s.Expr, "{0}")}"); break;
                case IfStmt f:
                    Console.WriteLine($"{indent}IF {TSql.Expression(f.Cond, "{0}")}");
                    Print(f.Then, indent + "    ");
                    if (f.Else != null) { Console.WriteLine(indent + "ELSE"); Print(f.Else, indent + "    "); }
                    break;
            }
        }

        static void Main(string[] args)
        {
            if (args.Length > 0 && args[0] == "--translate")
            {
                // Prints the PostgreSQL that the T-SQL on standard input becomes (for writing and debugging SQL).
                foreach (var stmt in TSql.Parse(TSql.Tokenize(Console.In.ReadToEnd()))) Print(stmt, "");
                return;
            }
            int port = int.TryParse(Environment.GetEnvironmentVariable("PORTAL_SQL_PORT"), out int p) ? p : 14333;
            var pg = new NpgsqlConnectionStringBuilder(Environment.GetEnvironmentVariable("PORTAL_PG_CONNECTION")
                ?? "Host=127.0.0.1;Port=5432;Database=portal;Username=postgres;Password=postgres");
            // GETUTCDATE() values meet datetimeoffset columns as +00:00; the tsql helpers resolve unqualified.
            pg.Timezone = "UTC";
            pg.SearchPath = string.IsNullOrEmpty(pg.SearchPath) ? "public,tsql" : pg.SearchPath + ",tsql";
            PgConnectionString = pg.ConnectionString;

            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Session.Log($"SQL Server stand-in listening on 127.0.0.1:{port}, PostgreSQL at {pg.Host}:{pg.Port}/{pg.Database}");
            while (true)
            {
                var client = listener.AcceptTcpClient();
                client.NoDelay = true;
                new Thread(() => new Session(client).Run()) { IsBackground = true }.Start();
            }
        }
    }
}
