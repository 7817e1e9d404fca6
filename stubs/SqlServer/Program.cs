// Замена SQL Server (stubs/SqlServer): точка входа TDS-слушателя.
// Запуск:  dotnet SqlServer.dll [порт_TDS [порт_PostgreSQL]]
//   порт TDS:        аргумент 1, иначе переменная SB_SQL_PORT, иначе 14330 (слушает только 127.0.0.1);
//   PostgreSQL:      аргумент 2 или SB_PG_PORT (54330), хост SB_PG_HOST (127.0.0.1);
//   база по умолчанию (если клиент не указал Initial Catalog): SB_PG_DB (smartbudget);
//   SB_SQL_TRACE=1 — печатать каждый переведённый оператор и вызов RPC.
// Клиент: "Data Source=127.0.0.1,14330;Initial Catalog=smartbudget;User ID=budget;Password=budget".
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStub
{
    static class Program
    {
        public static string PgHost = Env("SB_PG_HOST", "127.0.0.1");
        public static int PgPort = int.Parse(Env("SB_PG_PORT", "54330"));
        public static string DefaultDatabase = Env("SB_PG_DB", "smartbudget");
        static readonly bool trace = Env("SB_SQL_TRACE", "") == "1";
        static readonly object logLock = new object();

        static string Env(string name, string def) { var v = Environment.GetEnvironmentVariable(name); return string.IsNullOrEmpty(v) ? def : v; }

        public static void Log(string s) { lock (logLock) Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + s); }
        public static void Trace(string s) { if (trace) Log(s); }

        // Тип .NET из PostgreSQL -> тип колонки TDS (см. TokenWriter.TypeInfo); прочее уходит строкой.
        public static Type ClrFor(Type t)
        {
            if (t == typeof(int) || t == typeof(long) || t == typeof(short) || t == typeof(bool) || t == typeof(decimal) ||
                t == typeof(double) || t == typeof(float) || t == typeof(DateTime) || t == typeof(byte[])) return t;
            if (t == typeof(byte)) return typeof(short);
            if (t == typeof(DateTimeOffset) || t == typeof(DateOnly)) return typeof(DateTime);
            return typeof(string);
        }

        static int Main(string[] args)
        {
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            int port = int.Parse(args.Length > 0 ? args[0] : Env("SB_SQL_PORT", "14330"));
            if (args.Length > 1) PgPort = int.Parse(args[1]);
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Log("заглушка SQL Server слушает 127.0.0.1:" + port + ", PostgreSQL " + PgHost + ":" + PgPort);
            while (true)
            {
                var c = listener.AcceptTcpClient();
                c.NoDelay = true;
                new Thread(() => new Session(c).Run()) { IsBackground = true }.Start();
            }
        }
    }
}
