/*
 * Gives the tests the addresses of the server side, read from environment variables with fixed
 * defaults. It also puts the client into its connected state and creates web service proxies.
 * Connect must run before client code reads the app server or the connection string from
 * SmartClientSettings.
 */
using System;
using KSCommon.Services;
using LanvoNo.SmartBudget.KSCommon;
using LanvoNo.SmartBudget.Service;

namespace SmartBudget.Tests
{
    /// <summary>Адреса серверной части, запущенной scripts/server.sh.</summary>
    internal static class Server
    {
        public static string Url
        {
            // SB_APP_SERVER replaces the whole service address; without it, only the HTTP port
            // comes from SB_HTTP_PORT.
            get { return Environment.GetEnvironmentVariable("SB_APP_SERVER") ?? "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("SB_HTTP_PORT") ?? "8080") + "/KSSmartService.asmx"; }
        }

        public static string SqlPort
        {
            get { return Environment.GetEnvironmentVariable("SB_SQL_PORT") ?? "14330"; }
        }

        public static string ConnectionString(string user, string password)
        {
            // User and password are inserted as given, and the five-second connect timeout makes
            // an unreachable database fail quickly.
            return string.Format("Data Source=127.0.0.1,{0};Initial Catalog=smartbudget;User ID={1};Password={2};Connect Timeout=5", SqlPort, user, password);
        }

        /// <summary>Строка соединения начального пользователя базы.</summary>
        public static string Budget
        {
            get { return ConnectionString("budget", "budget"); }
        }

        /// <summary>Подключенное состояние клиента, как после входа: сервер приложений и база.</summary>
        public static void Connect()
        {
            SmartClientSettings.AppServer = Url;
            SmartClientSettings.ConnectionString = Budget;
            // Setting the manager state to connected without a login lets tests skip the login
            // form.
            ObjectManager.State = ManagerState.Connected;
        }

        public static KSSmartService Service()
        {
            // Each call returns a new proxy pointed at Url.
            return new KSSmartService { Url = Url };
        }
    }
}
