/*
 * Builds SQL Server connection strings from login fields, then checks two things before entry:
 * whether the application server answers, and whether the server can reach the database with those
 * credentials. TestConnection first gets a proxy through ServiceWrapper. It then calls
 * TestConnection on it and calls TestSqlConnection only when the reply is exactly KSS::OK. Every
 * reply and exception is folded into one LoginResult. Whatever fails, the result also says whether
 * offline work is allowed, which depends on HasUserCache finding navigator.xml in the user cache
 * folder.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using KSCommon.Services;
using LanvoNo.SmartBudget.KSBase;
using LanvoNo.SmartBudget.Service;
using LanvoNo.SmartBudget.WelraLor;

namespace LanvoNo.SmartBudget.KSCommon
{
    /// <summary>
    /// Вход в комплекс: проверка сервера приложений (TestConnection) и SQL сервера (TestSqlConnection).
    /// </summary>
    public static class LoginManager
    {
        #region Константы

        /// <summary>
        /// The only server reply that counts as success. It is compared with ==, so any change in
        /// case or any extra characters makes the check fail.
        /// </summary>
        private const string ServiceOk = "KSS::OK";
        /// <summary>
        /// Removed from the front of any other reply before it is shown. For example, "KSS::Access
        /// denied" becomes "Access denied". Replies without this prefix are shown unchanged.
        /// </summary>
        private const string ServicePrefix = "KSS::";
        /// <summary>
        /// Values of Rt from TestSqlConnection, compared case-sensitively. Any other value, or a
        /// null reply, ends as SqlConnectResult.Failed.
        /// </summary>
        private const string SqlSuccess = "SUCCESS";
        private const string SqlLoginFailed = "LOGIN FAILED";

        #endregion

        #region Строка соединения

        /// <summary>
        /// Строка соединения с БД по параметрам входа
        /// </summary>
        public static string BuildConnectionString(string userName, string password, string sqlServer, string dataBase)
        {
            // Null inputs become empty strings, so every keyword gets a string value. The builder
            // quotes values that contain separators, so a password like a;b does not split the
            // connection string.
            var builder = new SqlConnectionStringBuilder();
            builder.DataSource = sqlServer ?? "";
            builder.InitialCatalog = dataBase ?? "";
            builder.UserID = userName ?? "";
            builder.Password = password ?? "";
            // Fixed, so every connection string built here reports the same application name to
            // SQL Server.
            builder.ApplicationName = "SmartBudget";
            return builder.ConnectionString;
        }

        #endregion

        #region Проверка соединения

        /// <summary>
        /// Проверка доступа к серверу приложений и к БД
        /// </summary>
        /// <param name="connectionString">Строка соединения с БД</param>
        public static LoginResult TestConnection(string connectionString)
        {
            var result = new LoginResult();
            // Starts as Failed so that any exit before a SQL answer leaves it Failed, including an
            // exception in either remote call. The offline rule at the end depends on this.
            result.SqlConnectResult = SqlConnectResult.Failed;

            // Getting the proxy can fail without throwing. When S is false, U is copied as the
            // message and no remote call is made.
            ServerGetResult service = ServiceWrapper.GetService(connectionString);
            if (!service.S)
            {
                result.WebServiceAccessErrorMessage = service.U;
                // This early return skips the offline rule at the end, so here the cache check
                // alone decides AllowOffline.
                result.AllowOffline = HasUserCache();
                return result;
            }

            try
            {
                // false is passed as testDBConnection. The database is checked by the separate
                // TestSqlConnection call below, and only after this reply matches exactly.
                string answer = service.Service.TestConnection(connectionString, false);
                result.WebServiceAccessible = answer == ServiceOk;
                // A null reply leaves the message null. A reply starting with KSS:: loses only
                // that prefix.
                if (!result.WebServiceAccessible)
                    result.WebServiceAccessErrorMessage = answer != null && answer.StartsWith(ServicePrefix)
                                                              ? answer.Substring(ServicePrefix.Length)
                                                              : answer;

                if (result.WebServiceAccessible)
                {
                    SqCnTrOb sql = service.Service.TestSqlConnection(connectionString);
                    // A null reply gives an empty message and falls through to Failed below.
                    result.SqlConnectErrorMessage = sql != null ? sql.Er : "";
                    if (sql != null && sql.Rt == SqlSuccess)
                        result.SqlConnectResult = SqlConnectResult.Success;
                    else if (sql != null && sql.Rt == SqlLoginFailed)
                        result.SqlConnectResult = SqlConnectResult.LoginFailed;
                    else
                        result.SqlConnectResult = SqlConnectResult.Failed;
                }
            }
            catch (WebException ex)
            {
                // A transport failure, raised by either remote call. WebServiceAccessible is
                // forced to false even if the first call had already succeeded, and
                // SqlConnectResult keeps its starting Failed value.
                ClientLogger.Error("Сервер приложений недоступен", ex);
                result.WebServiceAccessible = false;
                result.WebServiceAccessErrorMessage = ServiceWrapper.GetWebExceptionMessage(ex);
            }
            catch (Exception ex)
            {
                // A SOAP fault arrives as SoapException, which is not a WebException, so it is
                // caught here and its Message becomes the shown text.
                ClientLogger.Error("Ошибка обращения к серверу приложений", ex);
                result.WebServiceAccessible = false;
                result.WebServiceAccessErrorMessage = ex.Message;
            }

            // Работа с кэшем возможна, если сервер недоступен, но пользователь уже работал на этой машине
            result.AllowOffline = result.SqlConnectResult == SqlConnectResult.Failed && HasUserCache();

            // Logs the three outcome flags for every path that reaches the end. The early return
            // above is not logged here.
            ClientLogger.Debug(string.Format("Проверка входа: сервис {0}, SQL {1}, offline {2}", result.WebServiceAccessible,
                                             result.SqlConnectResult, result.AllowOffline));
            return result;
        }

        /// <summary>
        /// Есть ли у пользователя кэш (навигатор) для работы без сервера
        /// </summary>
        private static bool HasUserCache()
        {
            try
            {
                // Only the presence of navigator.xml is checked, not its content.
                return File.Exists(Path.Combine(Mapper.UserCachePath, "navigator.xml"));
            }
            catch (Exception)
            {
                // Any exception while resolving the cache path or testing the file counts as no
                // cache, for example Path.Combine given a null path. This way the cache test never
                // breaks the login check.
                return false;
            }
        }

        #endregion
    }
}
