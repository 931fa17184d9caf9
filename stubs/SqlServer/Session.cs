// One TDS client connection and the PostgreSQL connection that does its work.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Npgsql;
using NpgsqlTypes;

namespace SqlServerStandIn
{
    /// <summary>A PostgreSQL function as found in pg_catalog.</summary>
    sealed class PgFunction
    {
        public string Schema, Name;
        public bool ReturnsVoid;
        public string[] ArgNames, ArgModes, ArgTypes; // all arguments in order; modes i, o, b, v, t

        public bool HasOutArgs => ArgModes.Any(m => m == "o" || m == "b");

        /// <summary>Index of the argument of that name (case-insensitive) among the given modes, or -1.</summary>
        public int Find(string name, string modes)
        {
            for (int i = 0; i < ArgNames.Length; i++)
                if (ArgNames[i].Length > 0 && string.Equals(ArgNames[i], name, StringComparison.OrdinalIgnoreCase) && modes.Contains(ArgModes[i])) return i;
            return -1;
        }
    }

    sealed class Session
    {
        static readonly ConcurrentDictionary<string, PgFunction[]> functions = new ConcurrentDictionary<string, PgFunction[]>();
        static int nextId;
        static readonly bool verbose = Environment.GetEnvironmentVariable("FLUX_TDS_LOG") == "1";

        readonly TcpClient client;
        readonly TdsStream io;
        readonly string pgConnectionString;
        readonly int id = System.Threading.Interlocked.Increment(ref nextId);
        NpgsqlConnection pg;
        string pgConnect, database;
        NpgsqlTransaction tx;
        bool txFailed;
        long txCount;

        public Session(TcpClient client, string pgConnectionString)
        {
            this.client = client;
            this.pgConnectionString = pgConnectionString;
            io = new TdsStream(client.GetStream());
        }

        void Log(string s) { if (verbose) Console.WriteLine($"[{id}] {s}"); }

        public void Run()
        {
            try
            {
                for (var msg = io.Read(); msg != null; msg = io.Read())
                {
                    var (type, status, data) = msg.Value;
                    var w = new TdsWriter();
                    bool keep = true;
                    if (type == 0x12) { io.Write(PreloginReply()); continue; }
                    if (type == 0x10) keep = Login(data, w);
                    else
                    {
                        if ((status & 0x18) != 0) Guard(w, 0xFD, "", part => ResetSession(part, (status & 0x08) != 0), TdsWriter.DoneMore);
                        switch (type)
                        {
                            case 0x03: Guard(w, 0xFE, "", part => Rpc(data, part)); break;
                            case 0x01: Guard(w, 0xFD, "", part => Batch(data, part)); break;
                            case 0x0E: Guard(w, 0xFD, "", part => TransactionRequest(data, part), 0, keepPartial: true); break;
                            case 0x06: w.Done(0xFD, TdsWriter.DoneAttn, 0, 0); break;
                            // Packet types other than prelogin, login, RPC, SQL batch, transaction
                            // manager and attention get this error in this stub; SQL Server also
                            // accepts others, such as bulk load.
                            default: w.Error(50000, 16, $"TDS packet type 0x{type:X2} is not supported by the stand-in", ""); w.Done(0xFD, TdsWriter.DoneError, 0, 0); break;
                        }
                    }
                    io.Write(w.ToArray());
                    if (!keep) break;
                }
            }
            catch (IOException) { }
            catch (Exception e) { Console.Error.WriteLine($"[{id}] connection dropped: {e}"); }
            finally
            {
                try { tx?.Dispose(); pg?.Dispose(); } catch { }
                client.Close();
                Log("closed");
            }
        }

        // ------------------------------------------------------------------ login

        static byte[] PreloginReply()
        {
            // VERSION, ENCRYPTION = NOT_SUP, INSTOPT, THREADID (empty), MARS off; then the terminator.
            var items = new (byte tok, byte[] val)[] { (0, new byte[] { 12, 0, 0x07, 0xD0, 0, 0 }), (1, new byte[] { 2 }), (2, new byte[] { 0 }), (3, new byte[0]), (4, new byte[] { 0 }) };
            var head = new List<byte>(); var body = new List<byte>();
            int start = items.Length * 5 + 1;
            foreach (var (tok, val) in items)
            {
                int off = start + body.Count;
                head.AddRange(new[] { tok, (byte)(off >> 8), (byte)off, (byte)(val.Length >> 8), (byte)val.Length });
                body.AddRange(val);
            }
            head.Add(0xFF);
            return head.Concat(body).ToArray();
        }

        bool Login(byte[] d, TdsWriter w)
        {
            string Field(int k, bool scrambled = false)
            {
                int off = BitConverter.ToUInt16(d, 36 + 4 * k), len = BitConverter.ToUInt16(d, 38 + 4 * k) * 2;
                var b = d.AsSpan(off, len).ToArray();
                if (scrambled) for (int i = 0; i < b.Length; i++) { int x = b[i] ^ 0xA5; b[i] = (byte)((x >> 4) | ((x & 0x0F) << 4)); }
                return Encoding.Unicode.GetString(b);
            }
            string user = Field(1), password = Field(2, true);
            database = Field(8);
            var csb = new NpgsqlConnectionStringBuilder(pgConnectionString);
            if (database.Length > 0) csb.Database = database;
            // The login's user and password reach PostgreSQL only when the configured connection
            // string names no user, and PostgreSQL checks them; SQL Server authenticates the login
            // itself.
            if (string.IsNullOrEmpty(csb.Username)) { csb.Username = user; csb.Password = password; }
            database = csb.Database ?? csb.Username;
            pgConnect = csb.ConnectionString;
            try { OpenPg(); }
            catch (Exception e)
            {
                w.Error(4060, 14, $"Cannot open database \"{database}\" requested by the login: {e.Message}", "");
                w.Done(0xFD, TdsWriter.DoneError, 0, 0);
                return false;
            }
            io.PacketSize = (int)Math.Clamp(BitConverter.ToUInt32(d, 8), 512u, 32767u);
            Log($"login user={user} database={database} packet={io.PacketSize}");

            w.EnvChange(1, TdsWriter.BVarCharBytes(database), TdsWriter.BVarCharBytes("master"));
            w.EnvChange(7, new byte[] { 5 }.Concat(TdsWriter.Collation).ToArray(), new byte[] { 0 }); // required by SqlClient
            var ack = new TdsWriter();
            ack.U8(1); ack.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 }); ack.BVarChar("SqlServerStandIn"); ack.Bytes(new byte[] { 12, 0, 0x07, 0xD0 });
            w.U8(0xAD); w.U16(ack.Length); w.Bytes(ack.ToArray());
            w.EnvChange(4, TdsWriter.BVarCharBytes(io.PacketSize.ToString()), TdsWriter.BVarCharBytes("4096"));
            w.Done(0xFD, 0, 0, 0);
            return true;
        }

        void OpenPg()
        {
            pg?.Dispose();
            pg = new NpgsqlConnection(pgConnect);
            pg.Open();
        }

        /// <summary>Opens the PostgreSQL connection again if it broke; an open transaction is lost then.</summary>
        void EnsurePg()
        {
            if (pg.State == ConnectionState.Open) return;
            bool hadTx = tx != null;
            tx = null; txFailed = false;
            OpenPg();
            if (hadTx) throw new InvalidOperationException("the PostgreSQL connection was lost; the transaction was rolled back");
        }

        void ResetSession(TdsWriter w, bool dropTransaction)
        {
            EnsurePg();
            if (dropTransaction && tx != null) { tx.Rollback(); tx.Dispose(); tx = null; txFailed = false; }
            if (tx == null) Exec("DISCARD ALL");
            w.EnvChange(18, new byte[] { 0 }, new byte[] { 0 });
        }

        void Exec(string sql) { using var c = new NpgsqlCommand(sql, pg, tx); c.ExecuteNonQuery(); }

        ushort InXact => tx != null ? TdsWriter.DoneInXact : (ushort)0;

        /// <summary>Runs a request part; its tokens are kept only if it succeeds, else an ERROR and a DONE with the error bit are sent.</summary>
        void Guard(TdsWriter w, byte doneToken, string proc, Action<TdsWriter> body, ushort more = 0, bool keepPartial = false)
        {
            var part = new TdsWriter();
            try { body(part); w.Bytes(part.ToArray()); }
            catch (Exception e) when (e is not IOException)
            {
                if (keepPartial) w.Bytes(part.ToArray()); // whole tokens only (transaction ENVCHANGEs)
                string msg = e.Message;
                if (e is PostgresException pe)
                {
                    msg = $"{pe.MessageText} (PostgreSQL {pe.SqlState})" + (pe.Detail != null ? " " + pe.Detail : "") + (pe.Where != null ? " [" + pe.Where + "]" : "");
                    if (tx != null) txFailed = true;
                }
                else if (e is NpgsqlException && pg.State != ConnectionState.Open) { tx = null; txFailed = false; }
                Log("error: " + msg);
                // Every failure is sent as error 50000 with severity 16 and the PostgreSQL text,
                // so a client sees SqlException.Number 50000 instead of the specific number SQL
                // Server sends.
                w.Error(50000, 16, msg, proc);
                w.Done(doneToken, (ushort)(TdsWriter.DoneError | InXact | more), doneToken == 0xFE ? (ushort)0xE0 : (ushort)0, 0);
            }
        }


        // ------------------------------------------------------------------ RPC

        void Rpc(byte[] data, TdsWriter w)
        {
            var r = new TdsReader(data);
            r.SkipAllHeaders();
            var calls = new List<(string proc, List<RpcParam> ps)>();
            while (!r.Eof)
            {
                if (calls.Count > 0) { r.U8(); if (r.Eof) break; } // batch separator between RPCs
                int nameLen = r.U16();
                string proc = nameLen == 0xFFFF ? "sp id " + r.U16() : r.Ucs2(nameLen);
                r.U16(); // option flags
                var ps = new List<RpcParam>();
                while (!r.Eof && r.B[r.P] != 0x80 && r.B[r.P] != 0xFF && r.B[r.P] != 0xFE)
                {
                    var p = new RpcParam { Name = r.BVarChar(), Status = r.U8() };
                    p.Type = r.ReadTypeInfo();
                    p.Value = r.ReadValue(p.Type);
                    ps.Add(p);
                }
                calls.Add((proc, ps));
            }
            for (int i = 0; i < calls.Count; i++)
            {
                var (proc, ps) = calls[i];
                ushort more = i < calls.Count - 1 ? TdsWriter.DoneMore : (ushort)0;
                Guard(w, 0xFE, proc, part => Call(proc, ps, part, more), more);
            }
        }

        /// <summary>
        /// Stored procedure names are resolved to visible PostgreSQL functions by lower-cased name,
        /// whereas SQL Server runs its own T-SQL procedures.
        /// </summary>
        PgFunction Lookup(string proc, List<RpcParam> ps, bool reload = false)
        {
            string key = database + "\0" + proc.ToLowerInvariant();
            if (reload || !functions.TryGetValue(key, out var found))
            {
                var list = new List<PgFunction>();
                using (var c = new NpgsqlCommand(@"
SELECT n.nspname, p.proname, p.prorettype = 'pg_catalog.void'::pg_catalog.regtype,
       coalesce(p.proargnames, '{}'::text[]),
       coalesce(p.proargmodes::text[], '{}'::text[]),
       array(SELECT pg_catalog.format_type(u.t, NULL) FROM unnest(coalesce(p.proallargtypes, p.proargtypes::oid[])) WITH ORDINALITY u(t, i) ORDER BY u.i)
FROM pg_catalog.pg_proc p JOIN pg_catalog.pg_namespace n ON n.oid = p.pronamespace
WHERE lower(p.proname) = $1 AND p.prokind = 'f' AND pg_catalog.pg_function_is_visible(p.oid)
ORDER BY p.oid", pg, tx))
                {
                    c.Parameters.Add(new NpgsqlParameter { Value = proc.ToLowerInvariant() });
                    using var rd = c.ExecuteReader();
                    while (rd.Read())
                    {
                        var types = (string[])rd.GetValue(5);
                        var names = (string[])rd.GetValue(3);
                        var modes = (string[])rd.GetValue(4);
                        list.Add(new PgFunction
                        {
                            Schema = rd.GetString(0), Name = rd.GetString(1), ReturnsVoid = rd.GetBoolean(2), ArgTypes = types,
                            ArgNames = Enumerable.Range(0, types.Length).Select(i => i < names.Length ? names[i] ?? "" : "").ToArray(),
                            ArgModes = Enumerable.Range(0, types.Length).Select(i => i < modes.Length ? modes[i] : "i").ToArray(),
                        });
                    }
                }
                if (list.Count == 0) throw new InvalidOperationException($"Could not find stored procedure '{proc}' (no PostgreSQL function {proc.ToLowerInvariant()} in database {database}).");
                found = list.ToArray();
                functions[key] = found;
            }
            // With overloads, take the one that has an argument for every parameter the client sent;
            // if the cached ones have not, the function may have been replaced since: read the catalog again.
            return found.FirstOrDefault(f => ps.All(p => f.Find(p.Name.TrimStart('@'), "iobv") >= 0))
                ?? (reload ? found[0] : Lookup(proc, ps, true));
        }

        static string Quote(string ident) => "\"" + ident.Replace("\"", "\"\"") + "\"";

        static NpgsqlDbType PgType(TypeInfo t) => t.Type switch
        {
            0x30 or 0x34 => NpgsqlDbType.Smallint,
            0x38 => NpgsqlDbType.Integer,
            0x7F => NpgsqlDbType.Bigint,
            0x26 => t.Len <= 2 ? NpgsqlDbType.Smallint : t.Len == 4 ? NpgsqlDbType.Integer : NpgsqlDbType.Bigint,
            0x32 or 0x68 => NpgsqlDbType.Boolean,
            0x3B or 0x3E or 0x6D => NpgsqlDbType.Double,
            0x3C or 0x7A or 0x6E or 0x6A or 0x6C => NpgsqlDbType.Numeric,
            0x3D or 0x3A or 0x6F or 0x2A => NpgsqlDbType.Timestamp,
            0x28 => NpgsqlDbType.Date,
            0x24 => NpgsqlDbType.Uuid,
            0xA5 or 0xAD or 0x22 => NpgsqlDbType.Bytea,
            _ => NpgsqlDbType.Text,
        };

        void Call(string proc, List<RpcParam> ps, TdsWriter w, ushort more, bool reload = false)
        {
            EnsurePg();
            var fn = Lookup(proc, ps, reload);
            var sql = new StringBuilder("SELECT * FROM ").Append(Quote(fn.Schema)).Append('.').Append(Quote(fn.Name)).Append('(');
            using var cmd = new NpgsqlCommand { Connection = pg, Transaction = tx };
            foreach (var p in ps)
            {
                string name = p.Name.TrimStart('@');
                int a = fn.Find(name, "ibv");
                if (a < 0 && fn.Find(name, "o") >= 0) continue; // an OUT-only argument is not passed
                if (cmd.Parameters.Count > 0) sql.Append(", ");
                cmd.Parameters.Add(new NpgsqlParameter { Value = p.Value ?? DBNull.Value, NpgsqlDbType = PgType(p.Type) });
                sql.Append(Quote(a >= 0 ? fn.ArgNames[a] : name.ToLowerInvariant())).Append(" => $").Append(cmd.Parameters.Count);
                if (a >= 0) sql.Append("::").Append(fn.ArgTypes[a]);
            }
            cmd.CommandText = sql.Append(')').ToString();
            Log($"rpc {proc}: {cmd.CommandText}");

            Dictionary<string, object> outValues = null;
            try
            {
                if (fn.HasOutArgs)
                {
                    using var rd = cmd.ExecuteReader();
                    outValues = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    if (rd.Read())
                        for (int i = 0; i < rd.FieldCount; i++) outValues[rd.GetName(i)] = rd.GetValue(i);
                }
                else if (fn.ReturnsVoid) cmd.ExecuteNonQuery();
                else
                {
                    using var rd = cmd.ExecuteReader();
                    ResultSets(rd, w, 0xFF);
                }
            }
            catch (PostgresException e) when (!reload && (e.SqlState == "42883" || e.SqlState == "42725"))
            {
                // The function may have been replaced since it was cached: read the catalog again and,
                // outside a transaction (which the error has aborted), call once more.
                functions.TryRemove(database + "\0" + proc.ToLowerInvariant(), out _);
                if (tx != null) throw;
                Call(proc, ps, w, more, true);
                return;
            }
            // The return status is always 0 in this stub; SQL Server sends the value of the
            // procedure's RETURN statement.
            w.U8(0x79); w.I32(0); // RETURNSTATUS
            for (int i = 0; i < ps.Count; i++)
            {
                var p = ps[i];
                if ((p.Status & 0x01) == 0) continue;
                object v = p.Value;
                if (outValues != null && outValues.TryGetValue(p.Name.TrimStart('@'), out var ov)) v = ov;
                w.ReturnValue(i, p.Name, OutType.ForClient(p.Type), v);
            }
            w.Done(0xFE, (ushort)(InXact | more), 0xE0, 0);
        }

        void ResultSets(NpgsqlDataReader rd, TdsWriter w, byte doneToken)
        {
            do
            {
                int n = rd.FieldCount;
                if (n == 0) continue;
                var names = new string[n];
                var types = new OutType[n];
                for (int i = 0; i < n; i++) { names[i] = rd.GetName(i); types[i] = OutType.ForColumn(rd.GetFieldType(i)); }
                w.ColMetadata(names, types);
                ulong rows = 0;
                var values = new object[n];
                while (rd.Read()) { rd.GetValues(values); w.Row(types, values); rows++; }
                w.Done(doneToken, (ushort)(TdsWriter.DoneMore | TdsWriter.DoneCount | InXact), 0xC1, rows);
            } while (rd.NextResult());
        }

        // ------------------------------------------------------------------ SQL batch

        void Batch(byte[] data, TdsWriter w)
        {
            var r = new TdsReader(data);
            r.SkipAllHeaders();
            string sql = Encoding.Unicode.GetString(data, r.P, data.Length - r.P);
            Log("batch: " + (sql.Length > 200 ? sql.Substring(0, 200) + "..." : sql));
            EnsurePg();
            int affected = -1;
            if (sql.Trim().Length > 0)
            {
                // The batch text reaches PostgreSQL unchanged, so it runs as PostgreSQL SQL; SQL
                // Server would parse it as T-SQL.
                using var cmd = new NpgsqlCommand(sql, pg, tx);
                using var rd = cmd.ExecuteReader();
                ResultSets(rd, w, 0xFD);
                rd.Close();
                affected = rd.RecordsAffected;
            }
            w.Done(0xFD, (ushort)((affected >= 0 ? TdsWriter.DoneCount : 0) | InXact), affected >= 0 ? (ushort)0xC5 : (ushort)0, (ulong)Math.Max(0, affected));
        }

        // ------------------------------------------------------------------ transactions

        byte[] Descriptor() { var d = new byte[9]; d[0] = 8; BitConverter.GetBytes(txCount).CopyTo(d, 1); return d; }

        void EndTransaction(TdsWriter w, bool commit)
        {
            var old = Descriptor();
            var t = tx; bool failed = txFailed;
            tx = null; txFailed = false;
            try
            {
                if (commit && !failed) t.Commit(); else t.Rollback();
            }
            catch { commit = false; failed = true; throw; }
            finally
            {
                t.Dispose();
                w.EnvChange(commit && !failed ? (byte)9 : (byte)10, new byte[] { 0 }, old);
            }
            // With XACT_ABORT off, SQL Server keeps a transaction committable after most statement
            // errors and commits the statements that succeeded; here any earlier PostgreSQL error
            // in the transaction makes the commit fail.
            if (commit && failed) throw new InvalidOperationException("The transaction could not be committed: an earlier statement in it failed, so PostgreSQL rolled it back.");
        }

        void TransactionRequest(byte[] data, TdsWriter w)
        {
            var r = new TdsReader(data);
            r.SkipAllHeaders();
            int request = r.U16();
            EnsurePg();
            switch (request)
            {
                case 5: // begin
                    {
                        int iso = r.U8();
                        r.BVarChar();
                        if (tx != null) throw new InvalidOperationException("A transaction is already open on this connection.");
                        var level = iso switch { 1 => IsolationLevel.ReadUncommitted, 3 => IsolationLevel.RepeatableRead, 4 => IsolationLevel.Serializable, 5 => IsolationLevel.Snapshot, _ => IsolationLevel.ReadCommitted };
                        tx = pg.BeginTransaction(level);
                        txFailed = false;
                        txCount++;
                        w.EnvChange(8, Descriptor(), new byte[] { 0 });
                        Log("begin");
                        break;
                    }
                case 7: // commit
                case 8: // rollback (to a savepoint if named)
                    {
                        string name = r.Eof ? "" : r.BVarChar();
                        Log(request == 7 ? "commit" : "rollback " + name);
                        if (tx == null) { if (request == 7) throw new InvalidOperationException("The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION."); break; }
                        if (request == 8 && name.Length > 0) { tx.Rollback(name); txFailed = false; break; }
                        EndTransaction(w, request == 7);
                        break;
                    }
                case 9: // save
                    {
                        string name = r.BVarChar();
                        if (tx == null) throw new InvalidOperationException("SAVE TRANSACTION needs an open transaction.");
                        tx.Save(name);
                        break;
                    }
                default:
                    // Only begin, commit, rollback and save are handled here; SQL Server also
                    // answers the other transaction manager requests, such as those for
                    // distributed transactions.
                    throw new NotSupportedException($"Transaction manager request {request} is not supported by the stand-in.");
            }
            w.Done(0xFD, InXact, 0, 0);
        }
    }
}
