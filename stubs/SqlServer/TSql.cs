// Замена SQL Server (stubs/SqlServer): перевод T-SQL в SQL PostgreSQL.
// Не парсер: лексер + разбиение пакета на операторы + набор простых переписываний токенов.
// Поддержаны только формы, которые шлёт проект:
//   exec/execute/голый вызов процедуры первым оператором, именованные (@nCut = 1) и позиционные аргументы, OUTPUT, exec @rc = P;
//   exec('...' + '...') — динамический SQL; dbo. и [..]; N'..'; #temp/##temp (оба — временные таблицы PostgreSQL "#имя");
//   IF ... [ELSE ...], BEGIN ... END; declare/set/select @v = ...; SET-опции (игнорируются); top N -> limit N;
//   isnull -> coalesce; convert(тип, x) -> cast(x as тип); типы T-SQL в create/declare/cast; insert без into;
//   select ... into #x; update T set ... from tbl T, ... (псевдоним цели); хинты (nolock)/(noexpand) удаляются.
// Остальное (getdate, object_id, '+' для строк, user_id, suser_sname, len) — функции и оператор в db/schema.sql.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SqlServerStub
{
    enum TK { Word, QIdent, Str, Num, Var, Temp, Op, Bin }

    class Tok
    {
        public TK K; public string T;   // T: слово как есть; имя без [] ; строка без кавычек; @имя/#имя в нижнем регистре без @
        public string U => T.ToUpperInvariant();
        public bool Is(string w) => (K == TK.Word) && string.Equals(T, w, StringComparison.OrdinalIgnoreCase);
        public bool IsOp(string o) => K == TK.Op && T == o;
        public override string ToString() => K + ":" + T;
    }

    // Переменная пакета T-SQL (declare или параметр sp_executesql).
    class SqlVar { public string Type; public object Value = DBNull.Value; }

    // Узлы разобранного пакета.
    abstract class Node { }
    class StmtNode : Node { public List<Tok> Toks; public bool BareExec; }
    class IfNode : Node { public List<Tok> Cond; public Node Then, Else; }
    class BlockNode : Node { public List<Node> Body = new List<Node>(); }

    // Аргумент вызова процедуры.
    class ProcArg { public string Name; public string Sql; public bool Output; public string OutVar; public bool Default; }

    static class TSql
    {
        static readonly HashSet<string> StartKw = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "SELECT","INSERT","UPDATE","DELETE","CREATE","DROP","ALTER","TRUNCATE","EXEC","EXECUTE","DECLARE","SET","IF","ELSE",
          "BEGIN","END","PRINT","RETURN","COMMIT","ROLLBACK","WHILE","GO" };
        static readonly HashSet<string> Reserved = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "WITH","UNION","FROM","WHERE","AND","OR","NOT","NULL","VALUES","INTO" };

        // ---------- лексер ----------
        public static List<Tok> Lex(string s)
        {
            var r = new List<Tok>(); int i = 0, n = s.Length;
            while (i < n)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
                if (c == '/' && i + 1 < n && s[i + 1] == '*') { int e = s.IndexOf("*/", i + 2); i = e < 0 ? n : e + 2; continue; }
                if ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\'') { i++; c = '\''; }
                if (c == '\'')
                {
                    var sb = new StringBuilder(); i++;
                    while (i < n) { if (s[i] == '\'') { if (i + 1 < n && s[i + 1] == '\'') { sb.Append('\''); i += 2; continue; } i++; break; } sb.Append(s[i++]); }
                    r.Add(new Tok { K = TK.Str, T = sb.ToString() }); continue;
                }
                if (c == '[' || c == '"')
                {
                    // The first ] ends a bracketed name here, while SQL Server reads ]] inside
                    // brackets as one literal ] that belongs to the name.
                    char close = c == '[' ? ']' : '"'; int e = s.IndexOf(close, i + 1); if (e < 0) e = n;
                    r.Add(new Tok { K = TK.QIdent, T = s.Substring(i + 1, e - i - 1) }); i = e + 1; continue;
                }
                if (c == '0' && i + 1 < n && (s[i + 1] == 'x' || s[i + 1] == 'X'))
                {
                    int b = i + 2; while (b < n && Uri.IsHexDigit(s[b])) b++;
                    r.Add(new Tok { K = TK.Bin, T = s.Substring(i + 2, b - i - 2) }); i = b; continue;
                }
                if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
                {
                    int b = i; while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    if (i < n && (s[i] == 'e' || s[i] == 'E')) { i++; if (i < n && (s[i] == '+' || s[i] == '-')) i++; while (i < n && char.IsDigit(s[i])) i++; }
                    r.Add(new Tok { K = TK.Num, T = s.Substring(b, i - b) }); continue;
                }
                if (c == '@' || c == '#' || char.IsLetter(c) || c == '_')
                {
                    int b = i; i++;
                    while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@' || s[i] == '#' || s[i] == '$')) i++;
                    string w = s.Substring(b, i - b);
                    if (c == '@') r.Add(new Tok { K = TK.Var, T = w.TrimStart('@').ToLowerInvariant() });
                    else if (c == '#') r.Add(new Tok { K = TK.Temp, T = w.ToLowerInvariant() });
                    else r.Add(new Tok { K = TK.Word, T = w });
                    continue;
                }
                string two = i + 1 < n ? s.Substring(i, 2) : "";
                if (two == "<>" || two == "!=" || two == ">=" || two == "<=" || two == "||" || two == "::" || two == "+=" || two == "-=")
                { r.Add(new Tok { K = TK.Op, T = two }); i += 2; continue; }
                r.Add(new Tok { K = TK.Op, T = c.ToString() }); i++;
            }
            return r;
        }

        // ---------- разбиение на операторы ----------
        public static List<Node> Parse(string sql)
        {
            var p = new Parser { T = Lex(sql) };
            var list = new List<Node>();
            // голый вызов процедуры — первым оператором или после SET-опций (reportData.GetDS: "SET ANSI_NULLS ON ... P 1,2")
            while (p.Pos < p.T.Count) { var st = p.Statement(list.All(x => x is StmtNode s && s.Toks[0].Is("SET") && !(s.Toks.Count > 1 && s.Toks[1].K == TK.Var))); if (st != null) list.Add(st); }
            return list;
        }

        class Parser
        {
            public List<Tok> T; public int Pos;
            Tok Peek(int k = 0) => Pos + k < T.Count ? T[Pos + k] : null;

            public Node Statement(bool first)
            {
                var t = Peek();
                if (t.IsOp(";")) { Pos++; return null; }
                if (t.Is("IF"))
                {
                    Pos++; var cond = Collect(false);
                    var node = new IfNode { Cond = cond };
                    node.Then = NextStatement();
                    if (Peek() != null && Peek().Is("ELSE")) { Pos++; node.Else = NextStatement(); }
                    return node;
                }
                if (t.Is("BEGIN") && !(Peek(1) != null && (Peek(1).Is("TRAN") || Peek(1).Is("TRANSACTION"))))
                {
                    Pos++; var b = new BlockNode();
                    while (Pos < T.Count && !Peek().Is("END")) { var st = Statement(false); if (st != null) b.Body.Add(st); }
                    Pos++; return b;
                }
                bool bare = first && (t.K == TK.QIdent || (t.K == TK.Word && !StartKw.Contains(t.T) && !Reserved.Contains(t.T)));
                var toks = Collect(true);
                return new StmtNode { Toks = toks, BareExec = bare };
            }

            Node NextStatement()
            {
                while (Peek() != null && Peek().IsOp(";")) Pos++;
                return Peek() == null ? null : Statement(false);
            }

            // Собирает токены до начала следующего оператора (на нулевой глубине скобок и CASE).
            List<Tok> Collect(bool takeFirst)
            {
                var r = new List<Tok>(); int depth = 0, cases = 0;
                if (takeFirst) r.Add(T[Pos++]);
                string head = r.Count > 0 ? r[0].U : "";
                bool seenBody = false, seenSet = false;
                while (Pos < T.Count)
                {
                    var t = T[Pos];
                    // SET-опция кончается на ON/OFF: дальше может идти голый вызов процедуры
                    if (head == "SET" && r.Count > 2 && r[1].K != TK.Var && (r[r.Count - 1].Is("ON") || r[r.Count - 1].Is("OFF"))) break;
                    if (t.IsOp("(")) depth++;
                    else if (t.IsOp(")")) depth--;
                    else if (depth == 0 && t.IsOp(";")) break;
                    else if (t.Is("CASE")) cases++;
                    else if (t.Is("END") && cases > 0) { cases--; r.Add(t); Pos++; continue; }
                    else if (depth == 0 && cases == 0 && t.K == TK.Word && StartKw.Contains(t.T) && r.Count > 0)
                    {
                        var prev = r[r.Count - 1];
                        bool cont = false;
                        if (t.Is("SELECT") && head == "INSERT" && !seenBody) cont = true;
                        if (t.Is("SELECT") && (prev.Is("UNION") || prev.Is("ALL") || prev.Is("EXCEPT") || prev.Is("INTERSECT"))) cont = true;
                        if (t.Is("SET") && head == "UPDATE" && !seenSet) cont = true;
                        if (!cont) break;
                    }
                    if (depth == 0 && (t.Is("SELECT") || t.Is("VALUES"))) seenBody = true;
                    if (depth == 0 && t.Is("SET")) seenSet = true;
                    r.Add(t); Pos++;
                }
                return r;
            }
        }

        // ---------- литералы ----------
        public static string Quote(string s) => "'" + s.Replace("'", "''") + "'";

        // Литерал "неизвестного" типа PostgreSQL: подходит к параметру функции любого типа.
        public static string LooseLit(object v)
        {
            if (v == null || v is DBNull) return "NULL";
            if (v is bool b) return b ? "'1'" : "'0'";
            if (v is DateTime d) return Quote(d.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture));
            if (v is byte[] bytes) return Quote("\\x" + Convert.ToHexString(bytes));
            if (v is IFormattable f) return Quote(f.ToString(null, CultureInfo.InvariantCulture));
            return Quote(v.ToString());
        }

        // Типизированный литерал для подстановки переменной в выражение.
        public static string Lit(object v)
        {
            if (v == null || v is DBNull) return "NULL";
            if (v is bool b) return b ? "1" : "0";
            if (v is int || v is long || v is short || v is byte || v is decimal || v is double || v is float)
            {
                var s = ((IFormattable)v).ToString(null, CultureInfo.InvariantCulture);
                return s.StartsWith("-") ? "(" + s + ")" : s;
            }
            if (v is DateTime) return LooseLit(v) + "::timestamp";
            if (v is byte[]) return LooseLit(v) + "::bytea";
            return Quote(v.ToString());
        }

        // Приведение значения к объявленному типу переменной T-SQL.
        public static object Coerce(object v, string type)
        {
            if (v == null || v is DBNull || type == null) return v ?? DBNull.Value;
            string t = type.ToLowerInvariant();
            try
            {
                // Convert.ToInt32 rounds decimal and double halves to even (2.5 gives 2, 3.5 gives
                // 4) and does no smallint or tinyint range check, so 300 declared as tinyint stays
                // 300; SQL Server truncates the fraction (3.5 gives 3) and raises an overflow
                // error for out-of-range values.
                if (t.StartsWith("int") || t == "smallint" || t == "tinyint") return Convert.ToInt32(v is bool bb ? (bb ? 1 : 0) : v, CultureInfo.InvariantCulture);
                if (t == "bigint") return Convert.ToInt64(v, CultureInfo.InvariantCulture);
                if (t.StartsWith("decimal") || t.StartsWith("numeric") || t.Contains("money")) return Convert.ToDecimal(v, CultureInfo.InvariantCulture);
                if (t.StartsWith("float") || t == "real") return Convert.ToDouble(v, CultureInfo.InvariantCulture);
                if (t == "bit") return v is string s ? s.Trim() == "1" || s.Trim().ToLowerInvariant() == "true" : Convert.ToBoolean(v, CultureInfo.InvariantCulture);
                if (t.Contains("date")) return v is DateTime ? v : DateTime.Parse(v.ToString(), CultureInfo.InvariantCulture);
                // Character values are not cut to the declared length here, whereas SQL Server
                // silently truncates on assignment, so 'abcdef' set into varchar(3) becomes 'abc'
                // there but stays whole here.
                if (t.Contains("char") || t.Contains("text")) return v is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : v.ToString();
            }
            catch (Exception) { }
            return v;
        }

        // ---------- перевод выражений и простых операторов ----------
        static readonly Dictionary<string, string> TypeMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["datetime"] = "timestamp", ["smalldatetime"] = "timestamp", ["datetime2"] = "timestamp", ["bit"] = "smallint",
            ["tinyint"] = "smallint", ["nvarchar"] = "varchar", ["nchar"] = "char", ["ntext"] = "text", ["image"] = "bytea",
            ["varbinary"] = "bytea", ["binary"] = "bytea", ["money"] = "numeric(19,4)", ["smallmoney"] = "numeric(10,4)",
            ["uniqueidentifier"] = "uuid", ["float"] = "float8", ["sysname"] = "varchar(128)"
        };

        static string Ident(string name) => "\"" + name.ToLowerInvariant().Replace("\"", "\"\"") + "\"";

        // Имя типа T-SQL (токены) -> PostgreSQL.
        static List<string> MapType(List<Tok> t, ref int i)
        {
            var outp = new List<string>();
            var w = t[i++]; string pg;
            bool mapped = TypeMap.TryGetValue(w.T, out pg);
            outp.Add(mapped ? pg : w.T);
            if (i < t.Count && t[i].IsOp("("))
            {
                int j = i; var inner = new List<string>();
                while (j < t.Count && !t[j].IsOp(")")) { inner.Add(t[j].T); j++; }
                bool max = inner.Any(x => x.Equals("max", StringComparison.OrdinalIgnoreCase));
                // Dropping the argument turns float(24) into float8 and removes the precision of
                // datetime2(3); in SQL Server float(1) to float(24) is the 4-byte real.
                bool drop = max || (mapped && (pg == "bytea" || pg.Contains("(") || pg == "timestamp" || pg == "smallint" || pg == "float8" || pg == "text"));
                if (!drop) { outp.Add("("); outp.AddRange(inner.Skip(1)); outp.Add(")"); }
                i = j + 1;
            }
            return outp;
        }

        // Перевод списка токенов оператора в текст PostgreSQL. vars — переменные пакета.
        public static string Translate(List<Tok> toks, Dictionary<string, SqlVar> vars)
        {
            toks = FixUpdateFrom(toks);
            var o = new List<string>();
            var limits = new Stack<string>(); limits.Push(null);
            string head = toks.Count > 0 ? toks[0].U : "";
            bool typeCtx = head == "CREATE" || head == "ALTER" || head == "DECLARE";
            for (int i = 0; i < toks.Count; i++)
            {
                var t = toks[i];
                Tok next = i + 1 < toks.Count ? toks[i + 1] : null;
                switch (t.K)
                {
                    case TK.Str: o.Add(Quote(t.T)); continue;
                    case TK.Num: o.Add(t.T); continue;
                    case TK.Bin: o.Add("'\\x" + t.T + "'::bytea"); continue;
                    case TK.QIdent: o.Add(Ident(t.T)); continue;
                    case TK.Temp: o.Add(Ident(t.T)); continue;
                    case TK.Var:
                        if (t.T.StartsWith("@")) { o.Add(GlobalVar(t.T)); continue; }
                        if (vars == null || !vars.TryGetValue(t.T, out var v)) throw new SqlError(137, "Must declare the scalar variable \"@" + t.T + "\".");
                        o.Add(Lit(v.Value)); continue;
                    case TK.Op:
                        if (t.T == "(")
                        {
                            // хинты таблиц: (nolock), (noexpand), with (nolock)
                            if (next != null && i + 2 < toks.Count && toks[i + 2].IsOp(")") && (next.Is("nolock") || next.Is("noexpand") || next.Is("readpast") || next.Is("rowlock") || next.Is("holdlock")))
                            { if (o.Count > 0 && o[o.Count - 1].Equals("with", StringComparison.OrdinalIgnoreCase)) o.RemoveAt(o.Count - 1); i += 2; continue; }
                            limits.Push(null); o.Add("("); continue;
                        }
                        if (t.T == ")") { var lim = limits.Count > 1 ? limits.Pop() : null; if (lim != null) o.Add(lim); o.Add(")"); continue; }
                        o.Add(t.T); continue;
                }
                // слова
                string u = t.U;
                if (u == "ISNULL" && next != null && next.IsOp("(")) { o.Add("coalesce"); continue; }
                if (u == "CONVERT" && next != null && next.IsOp("("))
                {
                    // convert(тип, выражение[, стиль]) -> cast(выражение as тип)
                    int j = i + 2; var type = MapType(toks, ref j);
                    int d = 0, k = ++j; var expr = new List<Tok>();
                    for (; k < toks.Count; k++)
                    {
                        if (toks[k].IsOp("(")) d++;
                        else if (toks[k].IsOp(")")) { if (d == 0) break; d--; }
                        else if (d == 0 && toks[k].IsOp(",")) { while (k < toks.Count && !(toks[k].IsOp(")"))) k++; break; }
                        expr.Add(toks[k]);
                    }
                    o.Add("cast(" + Translate(expr, vars) + " as " + string.Join(" ", type).Replace(" ( ", "(").Replace(" )", ")") + ")");
                    i = k; continue;
                }
                if (u == "TOP" && next != null)
                {
                    // top N / top (N) -> limit N в конце текущего уровня скобок
                    string n; if (next.IsOp("(")) { n = toks[i + 2].K == TK.Var ? Translate(new List<Tok> { toks[i + 2] }, vars) : toks[i + 2].T; i += 3; }
                    else { n = next.K == TK.Var ? Translate(new List<Tok> { next }, vars) : next.T; i += 1; }
                    // PERCENT is discarded, so top 10 percent becomes limit 10, which means ten
                    // rows instead of ten percent of the rows as SQL Server returns.
                    if (i + 1 < toks.Count && toks[i + 1].Is("PERCENT")) i++;
                    limits.Pop(); limits.Push(" limit " + n); continue;
                }
                if (u == "INSERT" && next != null && !next.Is("INTO")) { o.Add("insert into"); continue; }
                if (u == "INTO" && next != null && next.K == TK.Temp && head == "SELECT") { o.Add("into temp"); continue; }
                if (u == "CREATE" && next != null && next.Is("TABLE") && i + 2 < toks.Count && toks[i + 2].K == TK.Temp) { o.Add("create temp"); continue; }
                // Each DROP TABLE not already followed by IF becomes drop table if exists, so
                // dropping a missing table raises no error here, unlike SQL Server.
                if (u == "DROP" && next != null && next.Is("TABLE") && i + 2 < toks.Count && !toks[i + 2].Is("IF")) { o.Add("drop table if exists"); i++; continue; }
                if ((typeCtx || (o.Count > 0 && o[o.Count - 1].Equals("as", StringComparison.OrdinalIgnoreCase))) && TypeMap.ContainsKey(t.T) && (next == null || !next.IsOp(".")))
                {
                    o.AddRange(MapType(toks, ref i)); i--; continue;
                }
                if (typeCtx && (u == "VARCHAR" || u == "CHAR") && next != null && next.IsOp("(") && i + 2 < toks.Count && toks[i + 2].Is("MAX")) { o.Add("text"); i += 3; continue; }
                if (u == "GETDATE" || u == "SUSER_SNAME") { o.Add(t.T); continue; }
                o.Add(t.T);
            }
            var last = limits.Count > 0 ? limits.Pop() : null;
            if (last != null) o.Add(last);
            return Join(o);
        }

        static string GlobalVar(string name)
        {
            switch (name.TrimStart('@'))
            {
                // @@rowcount and @@error are fixed at 0 here, while SQL Server reports the rows
                // affected by, and the error number of, the last statement.
                case "rowcount": return "0";
                case "error": return "0";
                case "spid": return "pg_backend_pid()";
                case "identity": return "lastval()";
                case "version": return "version()";
                default: return "NULL";
            }
        }

        static string Join(List<string> o)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < o.Count; i++)
            {
                string s = o[i];
                if (sb.Length > 0 && s != "." && s != "," && s != ")" && !(s == "(" && i > 0 && IsName(o[i - 1])) && sb[sb.Length - 1] != '.' && sb[sb.Length - 1] != '(')
                    sb.Append(' ');
                sb.Append(s);
            }
            return sb.ToString();
        }

        static bool IsName(string s) => s.Length > 0 && (char.IsLetterOrDigit(s[s.Length - 1]) || s[s.Length - 1] == '_' || s[s.Length - 1] == '"');

        // UPDATE T SET ... FROM tbl T, ...  или  UPDATE tbl SET ... FROM tbl T, ... -> UPDATE tbl AS T SET ... FROM ...
        static List<Tok> FixUpdateFrom(List<Tok> t)
        {
            if (t.Count < 4 || !t[0].Is("UPDATE")) return t;
            int from = -1, depth = 0;
            for (int i = 1; i < t.Count; i++)
            {
                if (t[i].IsOp("(")) depth++; else if (t[i].IsOp(")")) depth--;
                else if (depth == 0 && t[i].Is("FROM")) { from = i; break; }
            }
            if (from < 0) return t;
            string target = t[1].T.ToLowerInvariant();
            int end = t.Count; depth = 0;
            for (int i = from + 1; i < t.Count; i++)
            {
                if (t[i].IsOp("(")) depth++; else if (t[i].IsOp(")")) depth--;
                else if (depth == 0 && (t[i].Is("WHERE") || t[i].Is("OPTION"))) { end = i; break; }
            }
            // элементы списка FROM через запятую (join-и не разбираем)
            var items = new List<List<Tok>>(); var cur = new List<Tok>(); depth = 0;
            for (int i = from + 1; i < end; i++)
            {
                if (t[i].IsOp("(")) depth++; else if (t[i].IsOp(")")) depth--;
                if (depth == 0 && t[i].IsOp(",")) { items.Add(cur); cur = new List<Tok>(); continue; }
                cur.Add(t[i]);
            }
            items.Add(cur);
            foreach (var it in items)
            {
                if (it.Count == 0 || it.Any(x => x.Is("JOIN"))) continue;
                string tbl = it[0].T.ToLowerInvariant();
                string alias = it.Count >= 2 ? it[it.Count - 1].T.ToLowerInvariant() : null;
                if (it.Count >= 2 && it[0].K != TK.Op && (tbl == target || alias == target))
                {
                    var r = new List<Tok> { t[0], it[0] };
                    r.Add(new Tok { K = TK.Word, T = "AS" }); r.Add(it[it.Count - 1]);
                    // SET с префиксом псевдонима: T.col = ... -> col = ...
                    for (int i = 2; i < from; i++)
                    {
                        bool qualified = (t[i - 1].Is("SET") || t[i - 1].IsOp(",")) && i + 3 < t.Count && t[i + 1].IsOp(".") && t[i + 3].IsOp("=");
                        if (qualified) { i++; continue; }
                        r.Add(t[i]);
                    }
                    var rest = items.Where(x => x != it).ToList();
                    if (rest.Count > 0)
                    {
                        r.Add(t[from]);
                        for (int k = 0; k < rest.Count; k++) { if (k > 0) r.Add(new Tok { K = TK.Op, T = "," }); r.AddRange(rest[k]); }
                    }
                    r.AddRange(t.Skip(end));
                    return r;
                }
            }
            return t;
        }

        // Делит токены по запятым нулевой глубины.
        public static List<List<Tok>> SplitCommas(List<Tok> t, int from, int to)
        {
            var r = new List<List<Tok>>(); var cur = new List<Tok>(); int d = 0;
            for (int i = from; i < to; i++)
            {
                if (t[i].IsOp("(")) d++; else if (t[i].IsOp(")")) d--;
                if (d == 0 && t[i].IsOp(",")) { r.Add(cur); cur = new List<Tok>(); continue; }
                cur.Add(t[i]);
            }
            if (cur.Count > 0 || r.Count > 0) r.Add(cur);
            return r;
        }

        // Значение аргумента процедуры: константы и переменные — литералом "неизвестного" типа.
        public static ProcArg Arg(List<Tok> val, Dictionary<string, SqlVar> vars)
        {
            var a = new ProcArg();
            if (val.Count > 1 && (val[val.Count - 1].Is("OUTPUT") || val[val.Count - 1].Is("OUT"))) { a.Output = true; val = val.Take(val.Count - 1).ToList(); }
            if (val.Count == 1 && val[0].Is("DEFAULT")) { a.Default = true; return a; }
            if (val.Count == 1 && val[0].Is("NULL")) a.Sql = "NULL";
            else if (val.Count == 1 && val[0].K == TK.Str) a.Sql = Quote(val[0].T);
            else if (val.Count == 1 && val[0].K == TK.Num) a.Sql = Quote(val[0].T);
            else if (val.Count == 2 && val[0].IsOp("-") && val[1].K == TK.Num) a.Sql = Quote("-" + val[1].T);
            else if (val.Count == 1 && val[0].K == TK.Var && !val[0].T.StartsWith("@"))
            {
                if (vars == null || !vars.TryGetValue(val[0].T, out var v)) throw new SqlError(137, "Must declare the scalar variable \"@" + val[0].T + "\".");
                a.Sql = LooseLit(v.Value); a.OutVar = val[0].T;
            }
            else if (val.Count == 1 && val[0].K == TK.Word) a.Sql = Quote(val[0].T);   // exec P abc — строка без кавычек
            else if (val.Count == 1 && val[0].K == TK.Temp) a.Sql = Quote(val[0].T);   // exec P #tab — имя временной таблицы строкой
            else a.Sql = "(" + Translate(val, vars) + ")";
            return a;
        }
    }

    // Ошибка с номером SQL Server.
    class SqlError : Exception
    {
        public int Number;
        public SqlError(int number, string msg) : base(msg) { Number = number; }
    }
}
