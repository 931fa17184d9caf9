// SqlServerStandIn: a stand-in for Microsoft SQL Server, for Selsania Flux's System.Data.SqlClient calls
// on machines where SQL Server cannot run. It listens with TDS 7.4 (the SQL Server wire protocol, no TLS)
// on 127.0.0.1 and does the work in PostgreSQL. It is generic and knows no procedure by name:
//   - an RPC call of stored procedure X runs the PostgreSQL function found in pg_catalog by lower(name) = lower(X),
//     as SELECT * FROM x(arg => $1::type, ...) with the parameters the client sent ('@' dropped, names matched
//     case-insensitively); a function with OUT/INOUT arguments answers the client's output parameters, a void
//     function answers nothing, any other function answers one result set with its columns;
//   - a SQL batch (CommandType.Text) is passed through to PostgreSQL as it is;
//   - TDS transactions are PostgreSQL transactions; PostgreSQL errors come back as SQL errors (SqlException).
// One PostgreSQL connection per client connection; the database is the login's Initial Catalog.
//
// Usage: SqlServerStandIn PORT [NPGSQL-CONNECTION-STRING]
//   The connection string defaults to $FLUX_PG, else "Host=127.0.0.1;Username=flux;Password=flux".
//   FLUX_TDS_LOG=1 logs every request to standard output.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: SqlServerStandIn PORT [NPGSQL-CONNECTION-STRING]");
                return 2;
            }
            string pg = args.Length > 1 ? args[1]
                : Environment.GetEnvironmentVariable("FLUX_PG") is { Length: > 0 } env ? env
                : "Host=127.0.0.1;Username=flux;Password=flux";

            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port} (TDS 7.4 -> PostgreSQL)");
            while (true)
            {
                var client = listener.AcceptTcpClient();
                client.NoDelay = true;
                new Thread(new Session(client, pg).Run) { IsBackground = true }.Start();
            }
        }
    }
}
