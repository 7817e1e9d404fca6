// Замена SQL Server (stubs/SqlServer): одно TDS-соединение = одно соединение PostgreSQL (Npgsql).
// PRELOGIN (шифрование не поддерживается) -> LOGIN7 (пароль проверяет PostgreSQL) -> пакеты SQL и RPC.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Npgsql;

namespace SqlServerStub
{
    // Прочитанный результат запроса PostgreSQL.
    class ResultData
    {
        public List<ColInfo> Cols = new List<ColInfo>();
        public List<string> PgTypes = new List<string>();
        public List<object[]> Rows = new List<object[]>();
        public int Affected = -1;
    }

    // Сведения о функции PostgreSQL, которая играет роль процедуры.
    class ProcInfo
    {
        public string Schema, Name, RetType; public bool RetSet;
        public List<string> ArgNames = new List<string>(); public List<char> ArgModes = new List<char>();
        public bool HasOut => ArgModes.Any(m => m == 'o' || m == 'b');
    }

    class ReturnSignal : Exception { }

    class Session
    {
        readonly TcpClient client;
        readonly TdsStream tds;
        NpgsqlConnection pg;
        string user;
        bool inTx;                       // открыта транзакция PostgreSQL (BEGIN TRAN пользователя)
        readonly List<string> notices = new List<string>();

        public Session(TcpClient c) { client = c; tds = new TdsStream(c.GetStream()); }

        // Сообщения читает отдельный поток: ATTENTION (отмена по таймауту) должен прерывать идущий запрос.
        readonly System.Collections.Concurrent.BlockingCollection<TdsMessage> inbox = new System.Collections.Concurrent.BlockingCollection<TdsMessage>();
        volatile bool attention;
        volatile NpgsqlCommand current;

        void ReadLoop()
        {
            try
            {
                while (true)
                {
                    var m = tds.Read();
                    if (m.Type == Tds.PktAttention) { attention = true; Program.Trace("ATTENTION"); try { current?.Cancel(); } catch { } }
                    inbox.Add(m);
                }
            }
            catch (Exception) { try { current?.Cancel(); } catch { } inbox.CompleteAdding(); }   // клиент ушёл: запрос прерываем
        }

        public void Run()
        {
            new System.Threading.Thread(ReadLoop) { IsBackground = true }.Start();
            try
            {
                foreach (var m in inbox.GetConsumingEnumerable())
                {
                    if (m.Reset && pg != null) ResetSession();
                    switch (m.Type)
                    {
                        case Tds.PktPrelogin: Prelogin(); break;
                        case Tds.PktLogin7: if (!Login(m.Data)) return; break;
                        case Tds.PktBatch: Batch(m.Data); break;
                        case Tds.PktRpc: Rpc(m.Data); break;
                        case Tds.PktAttention:
                            { attention = false; var w = new TokenWriter(); w.Done(Tds.TokDone, Tds.DoneAttn, 0, 0); tds.Write(Tds.PktReply, w.ToArray()); break; }
                        default:
                            {
                                var w = new TokenWriter(); w.Message(true, 40000, 16, "Запрос TDS типа " + m.Type + " не поддержан заглушкой SQL Server");
                                w.Done(Tds.TokDone, Tds.DoneError, 0, 0); Send(w); break;
                            }
                    }
                }
            }
            catch (System.IO.IOException) { }
            catch (Exception ex) { Program.Log("сеанс прерван: " + ex); }
            finally { try { pg?.Dispose(); } catch { } client.Close(); }
        }

        // Ответ на запрос, прерванный ATTENTION, не отправляется: клиент ждёт только DONE с флагом ATTN.
        void Send(TokenWriter w) { if (!attention) tds.Write(Tds.PktReply, w.ToArray()); }

        // ---------- PRELOGIN и LOGIN7 ----------
        void Prelogin()
        {
            // VERSION, ENCRYPTION = NOT_SUP, INSTOPT, THREADID, MARS, терминатор
            byte[][] opts = { new byte[] { 16, 0, 0x10, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            var w = new TokenWriter(); int off = opts.Length * 5 + 1;
            for (int i = 0; i < opts.Length; i++) { w.U8(i); w.U8(off >> 8); w.U8(off); w.U8(opts[i].Length >> 8); w.U8(opts[i].Length); off += opts[i].Length; }
            w.U8(0xFF);
            foreach (var o in opts) w.Raw(o);
            Send(w);
        }

        bool Login(byte[] d)
        {
            string Str(int pos) { int o = BitConverter.ToUInt16(d, pos), l = BitConverter.ToUInt16(d, pos + 2); return Encoding.Unicode.GetString(d, o, l * 2); }
            int packet = BitConverter.ToInt32(d, 8);
            user = Str(40);
            int po = BitConverter.ToUInt16(d, 44), pl = BitConverter.ToUInt16(d, 46);
            var pw = new byte[pl * 2];
            for (int i = 0; i < pw.Length; i++) { int b = d[po + i] ^ 0xA5; pw[i] = (byte)(((b << 4) | (b >> 4)) & 0xFF); }
            string password = Encoding.Unicode.GetString(pw);
            string db = Str(68); if (db == "") db = Program.DefaultDatabase;

            var w = new TokenWriter();
            try
            {
                var csb = new NpgsqlConnectionStringBuilder
                {
                    Host = Program.PgHost, Port = Program.PgPort, Username = user, Password = password, Database = db,
                    Pooling = false, SearchPath = "dbo,public", CommandTimeout = 0, ApplicationName = "tds-stub", Timeout = 15
                };
                pg = new NpgsqlConnection(csb.ConnectionString);
                pg.Notice += (s, e) => notices.Add(e.Notice.MessageText);
                pg.Open();
            }
            catch (Exception ex)
            {
                var pe = ex as PostgresException;
                // Only a missing database (SQLSTATE 3D000) gives error 4060 here. Every other
                // failure, including PostgreSQL being unreachable, reaches the client as login
                // failure 18456, whereas a real SQL Server uses 18456 only for rejected logins.
                if (pe != null && pe.SqlState == "3D000")
                    w.Message(true, 4060, 11, "Cannot open database \"" + db + "\" requested by the login. The login failed.");
                else
                    w.Message(true, 18456, 14, "Login failed for user '" + user + "'.");
                Program.Log("вход " + user + " не выполнен: " + ex.Message);
                w.Done(Tds.TokDone, Tds.DoneError, 0, 0); Send(w);
                return false;
            }
            if (packet >= 512 && packet <= 32767) tds.PacketSize = packet; else packet = tds.PacketSize;
            w.EnvChange(1, db, "master");
            w.Message(false, 5701, 0, "Changed database context to '" + db + "'.");
            w.EnvCollation();
            w.EnvChange(2, "us_english", "");
            w.LoginAck("Microsoft SQL Server");
            w.EnvChange(4, packet.ToString(), "4096");
            w.Done(Tds.TokDone, 0, 0, 0);
            // ответ на LOGIN7 уходит пакетами по 4096, дальше — согласованного размера
            int keep = tds.PacketSize; tds.PacketSize = 4096; Send(w); tds.PacketSize = keep;
            return true;
        }

        // Сброс соединения из пула (флаг RESETCONNECTION): временные таблицы пропадают, как в SQL Server.
        void ResetSession()
        {
            // Only an open transaction is rolled back and temporary tables are dropped. A real SQL
            // Server connection reset also restores the rest of the session state.
            try { if (inTx) Exec("ROLLBACK"); inTx = false; Exec("DISCARD TEMP"); } catch (Exception ex) { Program.Log("сброс: " + ex.Message); }
        }

        static int SkipAllHeaders(byte[] d)
        {
            if (d.Length >= 4) { int total = BitConverter.ToInt32(d, 0); if (total >= 4 && total <= d.Length && total < 1024) return total; }
            return 0;
        }

        // ---------- пакет SQL ----------
        void Batch(byte[] d)
        {
            int p = SkipAllHeaders(d);
            string sql = Encoding.Unicode.GetString(d, p, d.Length - p);
            var w = new TokenWriter();
            // The whole batch runs inside one Guard, so the first failing statement ends it. A
            // real SQL Server goes on with the next statement after many statement-level errors,
            // such as a key violation.
            bool ok = Guard(w, () => RunNodes(TSql.Parse(sql), new Dictionary<string, SqlVar>(), w, Tds.TokDone));
            w.Done(Tds.TokDone, ok ? (ushort)0 : Tds.DoneError, 0, 0);
            Send(w);
        }

        // Выполняет действие; ошибка -> токен ERROR, откат транзакции PostgreSQL.
        bool Guard(TokenWriter w, Action a)
        {
            try { a(); FlushNotices(w); return true; }
            catch (ReturnSignal) { FlushNotices(w); return true; }
            catch (Exception ex)
            {
                FlushNotices(w);
                // PostgreSQL errors outside the SQLSTATE list below, and errors raised by the stub
                // itself without a number, are reported as 50000. Every error goes out with
                // severity 16, while SQL Server uses other severities for some of these numbers,
                // such as 14 for 2627 and 13 for 1205.
                int num = 50000; string msg = ex.Message;
                if (ex is SqlError se) num = se.Number;
                else if (ex is PostgresException pe)
                {
                    msg = pe.MessageText;
                    switch (pe.SqlState)
                    {
                        case "42P01": num = 208; break;
                        case "42703": num = 207; break;
                        case "42883": num = 2812; break;
                        case "42601": num = 102; break;
                        case "23505": num = 2627; break;
                        case "23503": num = 547; break;
                        case "23502": num = 515; break;
                        case "22012": num = 8134; break;
                        case "40P01": num = 1205; break;
                    }
                }
                else if (!(ex is NpgsqlException)) Program.Log("ошибка заглушки: " + ex);
                Program.Trace("ОШИБКА " + num + ": " + msg);
                // Any error rolls back the open PostgreSQL transaction and clears inTx, since
                // PostgreSQL refuses further commands in a failed transaction. SQL Server, with
                // XACT_ABORT off, keeps the transaction open after most statement errors.
                try { if (pg.FullState == System.Data.ConnectionState.Open && inTx) Exec("ROLLBACK"); } catch { }
                inTx = false;
                if (pg.FullState != System.Data.ConnectionState.Open) { try { pg.Open(); } catch { } }
                w.Message(true, num, 16, msg);
                return false;
            }
        }

        void FlushNotices(TokenWriter w)
        {
            foreach (var n in notices) w.Message(false, 0, 0, n);
            notices.Clear();
        }

        // ---------- выполнение разобранного пакета ----------
        void RunNodes(List<Node> nodes, Dictionary<string, SqlVar> vars, TokenWriter w, byte done)
        {
            foreach (var n in nodes) RunNode(n, vars, w, done);
        }

        void RunNode(Node n, Dictionary<string, SqlVar> vars, TokenWriter w, byte done)
        {
            if (n == null) return;
            if (n is BlockNode b) { RunNodes(b.Body, vars, w, done); return; }
            if (n is IfNode f)
            {
                var c = Scalar("select case when (" + TSql.Translate(f.Cond, vars) + ") then 1 else 0 end");
                RunNode(Convert.ToInt32(c) == 1 ? f.Then : f.Else, vars, w, done);
                return;
            }
            var st = (StmtNode)n; var t = st.Toks;
            if (st.BareExec) { ExecCall(t, 0, vars, w, done); return; }
            switch (t[0].U)
            {
                case "EXEC": case "EXECUTE": ExecCall(t, 1, vars, w, done); return;
                case "DECLARE": Declare(t, vars); return;
                case "SET":
                    if (t.Count > 2 && t[1].K == TK.Var && t[2].IsOp("="))
                        Assign(vars, t[1].T, Scalar("select " + TSql.Translate(t.Skip(3).ToList(), vars)));
                    // SET options are accepted and ignored. For example, NOCOUNT ON still leaves
                    // row counts in every DONE that Emit writes, unlike SQL Server.
                    return;   // SET ARITHABORT ON, SET NOCOUNT ON и т.п. — без действия
                case "SELECT":
                    {
                        int i = 1;
                        if (t.Count > 2 && t[1].Is("TOP")) i = t[2].IsOp("(") ? 5 : 3;
                        if (t.Count > i + 1 && t[i].K == TK.Var && t[i + 1].IsOp("=")) { SelectAssign(t, i, vars); return; }
                        break;
                    }
                // PRINT sends nothing here, whereas SQL Server returns its text to the client as
                // an informational message.
                case "PRINT": return;
                case "RETURN": throw new ReturnSignal();
                // GO is skipped here. A real SQL Server would reject it as a syntax error, because
                // client tools split batches on GO before sending them.
                case "GO": return;
                // Every BEGIN issues a PostgreSQL BEGIN and keeps no nesting count, so a single
                // COMMIT or ROLLBACK ends everything. SQL Server instead counts nested BEGIN TRAN
                // in @@TRANCOUNT and commits only at the outermost COMMIT.
                case "BEGIN": Exec("BEGIN"); inTx = true; return;        // BEGIN TRAN
                // COMMIT or ROLLBACK with no open transaction is silently ignored here. SQL Server
                // raises error 3902 or 3903 in that case.
                case "COMMIT": if (inTx) Exec("COMMIT"); inTx = false; return;
                case "ROLLBACK": if (inTx) Exec("ROLLBACK"); inTx = false; return;
                case "WHILE": throw new SqlError(40000, "WHILE не поддержан заглушкой SQL Server");
            }
            RunSql(TSql.Translate(t, vars), w, done, t[0].U);
        }

        void Declare(List<Tok> t, Dictionary<string, SqlVar> vars)
        {
            foreach (var item in TSql.SplitCommas(t, 1, t.Count))
            {
                if (item.Count < 2 || item[0].K != TK.Var) throw new SqlError(102, "Incorrect syntax near 'declare'.");
                int k = 1; if (item[k].Is("AS")) k++;
                if (item[k].Is("TABLE")) throw new SqlError(40000, "Табличные переменные не поддержаны заглушкой SQL Server");
                var v = new SqlVar { Type = item[k].T };
                vars[item[0].T] = v;
                int eq = item.FindIndex(x => x.IsOp("="));
                if (eq > 0) Assign(vars, item[0].T, Scalar("select " + TSql.Translate(item.Skip(eq + 1).ToList(), vars)));
            }
        }

        void Assign(Dictionary<string, SqlVar> vars, string name, object value)
        {
            if (!vars.TryGetValue(name, out var v)) throw new SqlError(137, "Must declare the scalar variable \"@" + name + "\".");
            v.Value = TSql.Coerce(value, v.Type);
        }

        // select @a = x, @b = y from ... : значения берутся из последней строки.
        void SelectAssign(List<Tok> t, int start, Dictionary<string, SqlVar> vars)
        {
            int from = t.Count, depth = 0;
            for (int i = start; i < t.Count; i++)
            {
                if (t[i].IsOp("(")) depth++; else if (t[i].IsOp(")")) depth--;
                else if (depth == 0 && t[i].Is("FROM")) { from = i; break; }
            }
            // ORDER BY верхнего уровня (нужен для накопления строки)
            int order = -1; depth = 0;
            for (int i = from; i < t.Count; i++)
            {
                if (t[i].IsOp("(")) depth++; else if (t[i].IsOp(")")) depth--;
                else if (depth == 0 && t[i].Is("ORDER") && i + 1 < t.Count && t[i + 1].Is("BY")) { order = i; break; }
            }
            var items = TSql.SplitCommas(t, start, from);
            // select @s = @s + x from ... order by ... — накопление по строкам: @s || string_agg(x, '' order by ...)
            if (items.Count == 1 && items[0].Count > 4 && items[0][2].K == TK.Var && items[0][2].T == items[0][0].T && items[0][3].IsOp("+"))
            {
                string ord = order < 0 ? "" : " " + TSql.Translate(t.Skip(order).ToList(), vars);
                string agg = "coalesce(string_agg((" + TSql.Translate(items[0].Skip(4).ToList(), vars) + ")::text, ''" + ord + "), '')";
                var rest = t.Skip(from).Take((order < 0 ? t.Count : order) - from).ToList();
                var v = Scalar("select " + TSql.Lit(vars[items[0][0].T].Value) + " || " + agg + " " + TSql.Translate(rest, vars));
                Assign(vars, items[0][0].T, v);
                return;
            }
            var names = new List<string>(); var q = t.Take(start).ToList();
            foreach (var item in items)
            {
                if (names.Count > 0) q.Add(new Tok { K = TK.Op, T = "," });
                names.Add(item[0].T); q.AddRange(item.Skip(2));
            }
            q.AddRange(t.Skip(from));
            var r = Query(TSql.Translate(q, vars));
            if (r.Rows.Count > 0) { var last = r.Rows[r.Rows.Count - 1]; for (int i = 0; i < names.Count; i++) Assign(vars, names[i], last[i]); }
        }

        // exec [@rc =] P args | exec('динамический SQL')
        void ExecCall(List<Tok> t, int i, Dictionary<string, SqlVar> vars, TokenWriter w, byte done)
        {
            if (i < t.Count && t[i].IsOp("("))
            {
                var expr = t.Skip(i + 1).Take(t.Count - i - 2).ToList();
                var text = Convert.ToString(Scalar("select " + TSql.Translate(expr, vars)), CultureInfo.InvariantCulture);
                RunNodes(TSql.Parse(text), new Dictionary<string, SqlVar>(), w, done);
                return;
            }
            string retVar = null;
            if (i + 1 < t.Count && t[i].K == TK.Var && t[i + 1].IsOp("=")) { retVar = t[i].T; i += 2; }
            string name = null;
            if (i < t.Count && (t[i].K == TK.Word || t[i].K == TK.QIdent))
            {
                name = t[i++].T;
                // Schema and database qualifiers are dropped and only the last name part is kept.
                // So dbo.P and P in any other schema resolve alike through FindProc.
                while (i < t.Count && t[i].IsOp("."))
                {
                    i++;
                    if (i < t.Count && (t[i].K == TK.Word || t[i].K == TK.QIdent)) name = t[i++].T;
                }
            }
            if (name == null) throw new SqlError(102, "Incorrect syntax near 'exec'.");
            var args = new List<ProcArg>();
            if (i < t.Count)
                foreach (var a in TSql.SplitCommas(t, i, t.Count))
                {
                    if (a.Count == 0) continue;
                    if (a.Count > 2 && a[0].K == TK.Var && a[1].IsOp("="))
                    {
                        var pa = TSql.Arg(a.Skip(2).ToList(), vars); pa.Name = a[0].T; args.Add(pa);
                    }
                    else args.Add(TSql.Arg(a, vars));
                }
            var outputs = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            int status = CallProc(name, args, w, done, outputs);
            if (retVar != null) Assign(vars, retVar, status);
            foreach (var a in args)
                if (a.Output && a.OutVar != null && outputs.TryGetValue(a.Name, out var v)) Assign(vars, a.OutVar, v);
        }

        // ---------- вызов функции PostgreSQL в роли процедуры ----------
        ProcInfo FindProc(string name)
        {
            // Procedures are PostgreSQL functions, matched case-insensitively in dbo first and
            // then in public. Among overloads, the one with the most arguments wins, whereas SQL
            // Server resolves a procedure by schema and exact name.
            using var cmd = new NpgsqlCommand(@"select n.nspname, p.proname, p.proretset, p.prorettype::regtype::text,
                       coalesce(p.proargnames, array[]::text[]), coalesce(p.proargmodes::text[], array[]::text[]), p.pronargs
                from pg_proc p join pg_namespace n on n.oid = p.pronamespace
                where lower(p.proname) = lower(@n) and n.nspname in ('dbo', 'public') and p.prokind = 'f'
                order by (n.nspname = 'dbo') desc, p.pronargs desc limit 1", pg);
            cmd.Parameters.AddWithValue("n", name);
            using var rd = cmd.ExecuteReader();
            if (!rd.Read()) return null;
            var pi = new ProcInfo { Schema = rd.GetString(0), Name = rd.GetString(1), RetSet = rd.GetBoolean(2), RetType = rd.GetString(3) };
            pi.ArgNames.AddRange((string[])rd.GetValue(4));
            var modes = (string[])rd.GetValue(5);
            int n = Math.Max(pi.ArgNames.Count, rd.GetInt16(6));
            for (int i = 0; i < n; i++) pi.ArgModes.Add(i < modes.Length ? modes[i][0] : 'i');
            while (pi.ArgNames.Count < n) pi.ArgNames.Add("");
            return pi;
        }

        static string Q(string ident) => "\"" + ident.Replace("\"", "\"\"") + "\"";

        // Возвращает код возврата (колонка return_value), выходные параметры кладёт в outputs.
        int CallProc(string name, List<ProcArg> args, TokenWriter w, byte done, Dictionary<string, object> outputs)
        {
            var pi = FindProc(name) ?? throw new SqlError(2812, "Could not find stored procedure '" + name + "'.");
            var prms = Enumerable.Range(0, pi.ArgNames.Count).Where(k => pi.ArgModes[k] != 't').ToList();
            var parts = new List<string>(); int pos = 0;
            bool named = pi.ArgNames.Any(x => x != "");
            foreach (var a in args)
            {
                int k;
                if (a.Name == null)
                {
                    if (pos >= prms.Count) throw new SqlError(8144, "Procedure or function " + name + " has too many arguments specified.");
                    k = prms[pos++]; a.Name = pi.ArgNames[k];
                }
                else
                {
                    k = prms.FirstOrDefault(x => string.Equals(pi.ArgNames[x], a.Name, StringComparison.OrdinalIgnoreCase), -1);
                    if (k < 0) throw new SqlError(8145, "@" + a.Name + " is not a parameter for procedure " + name + ".");
                    a.Name = pi.ArgNames[k];
                }
                if (pi.ArgModes[k] == 'o' || a.Default) continue;
                parts.Add(named ? Q(a.Name) + " => " + a.Sql : a.Sql);
            }
            string sql = "select * from " + Q(pi.Schema) + "." + Q(pi.Name) + "(" + string.Join(", ", parts) + ")";
            int status = 0;
            bool wrap = !inTx;                       // курсоры (refcursor) живут только внутри транзакции
            if (wrap) { Exec("BEGIN"); inTx = true; }
            if (pi.RetType == "void") Exec(sql);
            else
            {
                var r = Query(sql);
                if (pi.HasOut && !pi.RetSet)
                {
                    var row = r.Rows.Count > 0 ? r.Rows[0] : new object[r.Cols.Count];
                    for (int c = 0; c < r.Cols.Count; c++)
                    {
                        string cn = r.Cols[c].Name;
                        if (r.PgTypes[c] == "refcursor") { if (row[c] is string cur) Emit(Query("fetch all from " + Q(cur)), w, done, "SELECT"); }
                        else if (cn.Equals("return_value", StringComparison.OrdinalIgnoreCase)) status = row[c] == null || row[c] is DBNull ? 0 : Convert.ToInt32(row[c]);
                        else outputs[cn] = row[c];
                    }
                }
                else if (pi.RetType == "refcursor")
                {
                    foreach (var row in r.Rows) if (row[0] is string cur) Emit(Query("fetch all from " + Q(cur)), w, done, "SELECT");
                }
                else Emit(r, w, done, "SELECT");
            }
            if (wrap) { Exec("COMMIT"); inTx = false; }
            return status;
        }

        // ---------- RPC: sp_executesql и процедуры по имени ----------
        void Rpc(byte[] d)
        {
            var r = new TdsReader(d, SkipAllHeaders(d));
            var w = new TokenWriter();
            while (!r.Eof)
            {
                string name = null; int procId = 0;
                int nl = r.U16();
                if (nl == 0xFFFF) procId = r.U16(); else name = r.Ucs2(nl);
                r.U16();
                var ps = new List<RpcParam>();
                while (!r.Eof && r.B[r.Pos] != 0x80 && r.B[r.Pos] != 0xFF && r.B[r.Pos] != 0xFE)
                {
                    var p = new RpcParam { Name = r.BVarChar() };
                    p.Output = (r.U8() & 1) != 0;
                    p.Value = TdsValues.ReadTyped(r, out p.Type);
                    ps.Add(p);
                }
                bool last = r.Eof; if (!r.Eof) r.Pos++;
                if (name != null) { name = name.Replace("[", "").Replace("]", ""); name = name.Substring(name.LastIndexOf('.') + 1); }
                // Of the numbered system procedures, only sp_executesql (ID 10) is handled here.
                // Others that SQL Server supports, such as sp_prepare and sp_execute, fail with
                // error 2812.
                if (procId == 10 || string.Equals(name, "sp_executesql", StringComparison.OrdinalIgnoreCase)) name = "sp_executesql";
                else if (procId != 0) name = "procid " + procId;
                Program.Trace("RPC " + name + " " + string.Join(", ", ps.Select(p => p.Name + "=" + (p.Value is DBNull ? "NULL" : p.Value))));

                int status = 0; var outputs = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                bool ok = Guard(w, () =>
                {
                    if (name == "sp_executesql")
                    {
                        if (ps.Count == 0) throw new SqlError(201, "Procedure or function 'sp_executesql' expects parameter '@statement'.");
                        var vars = new Dictionary<string, SqlVar>();
                        var types = DeclTypes(ps.Count > 1 ? ps[1].Value as string : null);
                        for (int k = 2; k < ps.Count; k++)
                        {
                            string pn = ps[k].Name.TrimStart('@').ToLowerInvariant();
                            types.TryGetValue(pn, out var ty);
                            vars[pn] = new SqlVar { Type = ty, Value = TSql.Coerce(ps[k].Value, ty) };
                        }
                        RunNodes(TSql.Parse(Convert.ToString(ps[0].Value)), vars, w, Tds.TokDoneInProc);
                        foreach (var kv in vars) outputs[kv.Key] = kv.Value.Value;
                    }
                    else if (procId != 0) throw new SqlError(2812, "RPC " + name + " не поддержан заглушкой SQL Server");
                    else
                    {
                        var args = ps.Select(p => new ProcArg { Name = p.Name.TrimStart('@').ToLowerInvariant(), Sql = TSql.LooseLit(p.Value), Output = p.Output }).ToList();
                        status = CallProc(name, args, w, Tds.TokDoneInProc, outputs);
                    }
                });
                if (ok)
                {
                    w.ReturnStatus(status);
                    for (int k = 0; k < ps.Count; k++)
                    {
                        if (!ps[k].Output) continue;
                        outputs.TryGetValue(ps[k].Name.TrimStart('@'), out var v);
                        var c = OutCol(ps[k], ref v);
                        w.ReturnValue(k, ps[k].Name, c, v);
                    }
                }
                w.Done(Tds.TokDoneProc, (ushort)((ok ? 0 : Tds.DoneError) | (last ? 0 : Tds.DoneMore)), 0, 0);
                if (!ok) break;
            }
            Send(w);
        }

        // Типы параметров из строки объявлений sp_executesql: "@a int, @b nvarchar(10) OUTPUT".
        static Dictionary<string, string> DeclTypes(string decl)
        {
            var r = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(decl)) return r;
            var t = TSql.Lex(decl);
            foreach (var item in TSql.SplitCommas(t, 0, t.Count))
                if (item.Count >= 2 && item[0].K == TK.Var) r[item[0].T] = item[item[1].Is("AS") && item.Count > 2 ? 2 : 1].T;
            return r;
        }

        // Тип выходного параметра: как объявил клиент; значение приводится к нему.
        static ColInfo OutCol(RpcParam p, ref object v)
        {
            Type t;
            switch (p.Type)
            {
                case Tds.IntN: case Tds.Int4: t = p.Value is long ? typeof(long) : typeof(int); break;
                case Tds.Int8: t = typeof(long); break;
                case Tds.Int2: case Tds.Int1: t = typeof(int); break;
                case Tds.BitN: case Tds.Bit: t = typeof(bool); break;
                case Tds.FltN: case Tds.Flt8: case Tds.Flt4: t = typeof(double); break;
                case Tds.DecimalN: case Tds.NumericN: case Tds.MoneyN: case Tds.Money: t = typeof(decimal); break;
                case Tds.DateTimeN: case Tds.DateTime: case Tds.Date: case Tds.DateTime2: t = typeof(DateTime); break;
                case Tds.BigVarBinary: case Tds.BigBinary: case Tds.Image: t = typeof(byte[]); break;
                default: t = typeof(string); break;
            }
            if (v != null && !(v is DBNull) && v.GetType() != t)
            {
                try { v = t == typeof(string) ? Convert.ToString(v, CultureInfo.InvariantCulture) : t == typeof(bool) ? TSql.Coerce(v, "bit") : Convert.ChangeType(v, t, CultureInfo.InvariantCulture); }
                catch { t = Program.ClrFor(v.GetType()); }
            }
            var c = new ColInfo { Name = p.Name, ClrType = t };
            if (v is decimal dv) c.Scale = (byte)((decimal.GetBits(dv)[3] >> 16) & 0xFF);
            if (v is string s && s.Length > 4000) c.Max = true;
            if (v is byte[] b && b.Length > 8000) c.Max = true;
            return c;
        }

        // ---------- обращения к PostgreSQL ----------
        void Exec(string sql)
        {
            Program.Trace("PG> " + sql);
            using var cmd = new NpgsqlCommand(sql, pg); current = cmd;
            try { cmd.ExecuteNonQuery(); } finally { current = null; }
        }

        object Scalar(string sql)
        {
            Program.Trace("PG> " + sql);
            using var cmd = new NpgsqlCommand(sql, pg); current = cmd;
            try { return cmd.ExecuteScalar() ?? DBNull.Value; } finally { current = null; }
        }

        ResultData Query(string sql)
        {
            Program.Trace("PG> " + sql);
            using var cmd = new NpgsqlCommand(sql, pg); current = cmd;
            try { return Read(cmd); } finally { current = null; }
        }

        ResultData Read(NpgsqlCommand cmd)
        {
            using var rd = cmd.ExecuteReader();
            var r = new ResultData();
            if (rd.FieldCount > 0)
            {
                for (int i = 0; i < rd.FieldCount; i++)
                {
                    string n = rd.GetName(i);
                    r.Cols.Add(new ColInfo { Name = n == "?column?" ? "" : n, ClrType = Program.ClrFor(SafeType(rd, i)) });
                    r.PgTypes.Add(rd.GetDataTypeName(i));
                }
                while (rd.Read())
                {
                    var row = new object[rd.FieldCount];
                    for (int i = 0; i < row.Length; i++) row[i] = Value(rd, i, r.Cols[i]);
                    r.Rows.Add(row);
                }
            }
            while (rd.NextResult()) { }
            r.Affected = rd.RecordsAffected;
            return r;
        }

        static Type SafeType(NpgsqlDataReader rd, int i)
        {
            try { return rd.GetFieldType(i); } catch { return typeof(string); }
        }

        static object Value(NpgsqlDataReader rd, int i, ColInfo c)
        {
            if (rd.IsDBNull(i)) return DBNull.Value;
            object v;
            try { v = rd.GetValue(i); }
            catch (Exception) { try { v = rd.GetFieldValue<double>(i); c.ClrType = typeof(string); } catch { v = "?"; } }
            if (v is DateTimeOffset dto) v = dto.LocalDateTime;
            else if (v is DateOnly dd) v = dd.ToDateTime(TimeOnly.MinValue);
            else if (v is DateTime dt && dt.Kind == DateTimeKind.Utc) v = dt.ToLocalTime();
            if (c.ClrType == typeof(string) && !(v is string))
                v = v is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : v is Array a ? "{" + string.Join(",", a.Cast<object>()) + "}" : v.ToString();
            return v;
        }

        // Отправляет результат: COLMETADATA + ROW-ы + DONE с числом строк.
        void Emit(ResultData r, TokenWriter w, byte done, string head)
        {
            if (r.Cols.Count == 0)
            {
                ushort cmd = head == "INSERT" ? (ushort)0xC3 : head == "DELETE" ? (ushort)0xC4 : head == "UPDATE" ? (ushort)0xC5 : (ushort)0;
                if (r.Affected >= 0) w.Done(done, Tds.DoneMore | Tds.DoneCount, cmd, r.Affected);
                return;
            }
            for (int i = 0; i < r.Cols.Count; i++)
            {
                var c = r.Cols[i];
                if (c.ClrType == typeof(decimal))
                    c.Scale = (byte)Math.Min(18, r.Rows.Select(x => x[i] is decimal d ? (decimal.GetBits(d)[3] >> 16) & 0xFF : 0).DefaultIfEmpty(0).Max());
                else if (c.ClrType == typeof(string)) c.Max = r.Rows.Any(x => x[i] is string s && s.Length > 4000);
                else if (c.ClrType == typeof(byte[])) c.Max = r.Rows.Any(x => x[i] is byte[] b && b.Length > 8000);
            }
            w.ColMetadata(r.Cols);
            foreach (var row in r.Rows) w.Row(r.Cols, row);
            w.Done(done, Tds.DoneMore | Tds.DoneCount, 0xC1, r.Rows.Count);
        }

        void RunSql(string sql, TokenWriter w, byte done, string head) => Emit(Query(sql), w, done, head);
    }
}
