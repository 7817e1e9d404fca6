/*
 * Checks whether a SQL Server connection string can open a connection and reports the outcome in
 * one of two shapes. TestConnection returns a "KSS::"-prefixed string, with "OK" on success or the
 * exception message on failure. TestSqlConnection returns an SqCnTrOb pair of result code and
 * message instead. Both open and immediately close a throwaway connection, log failures, and turn
 * every exception into a return value rather than rethrowing. Only TestConnection assigns
 * SqlHelper.PreSqlCommand, once, from the "SqlInitCommand" setting.
 */
using LanvoNo.SmartBudget.WelraLor;
using log4net;
using Microsoft.ApplicationBlocks.Data;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Services;

namespace LanvoNo.SmartBudget.Services
{
    /// <summary>
    /// Сервис Аутентификации/Авторизации
    /// </summary>
    public static class AuthorizationService
    {
        /// <summary>
        /// Static and shared by all callers; once set, later calls skip reading "SqlInitCommand"
        /// and assigning SqlHelper.PreSqlCommand.
        /// </summary>
        private static bool m_sqlInitialized = false;

        /// <summary>
        /// Попытка установки соединения.
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="testDBConnection"></param>
        /// <returns></returns>
        [Obsolete("Метод сервиса напрямую не использовать, usage: LoginManager.TestConnection")]
        public static string TestConnection(string connectionString, bool testDBConnection)
        {
            #region --CODE--
            try
            {
                
                // With testDBConnection false, the method returns success without logging,
                // touching the database or running the one-time setup below.
                if (!testDBConnection)
                {
                    return string.Format("{0}::OK", "KSS");
                }
                Logger.Info(string.Format("Попытка установки соединения [{0}].", Utils.CleanConnectionString(connectionString)));
                if (!m_sqlInitialized)
                {
                    SqlHelper.PreSqlCommand = Utils.GetConfigSettingValue("SqlInitCommand");
                    m_sqlInitialized = true;
                }
                // The connection serves only as a probe: if Open succeeds, server and credentials
                // are accepted, and the using block disposes it even if Close throws.
                using (IDbConnection dbConnection = new SqlConnection(connectionString))
                {
                    // Ожидаемая ошибка при попытке соединения.
                    // Если нет ошибки то входим
                    dbConnection.Open();
                    dbConnection.Close();
                    return "KSS::OK";
                }
            }
            catch (SqlException ex)
            {
                // SqlException is caught ahead of the general handler so the log gets the detailed
                // SQL message, while the caller still gets only ex.Message after the "KSS::"
                // prefix.
                Logger.Error(string.Format("Ошибка при попытке соединения [{0}] [{1}]", Utils.CleanConnectionString(connectionString), SqlCommon.DetailedSqlExceptionMessage(ex)), ex);
                return string.Format("KSS::{0}", ex.Message);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Ошибка при попытке соединения [{0}].", Utils.CleanConnectionString(connectionString)), ex);
                return string.Format("KSS::{0}", ex.Message);
            }
            #endregion
        }

        /// <summary>
        /// Получить информацию о соединении
        /// Result = SUCCESS, FAILED, LOGIN FAILED
        /// ErrorMessage Отсылаемое из БД сообщение
        /// </summary>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public static SqCnTrOb TestSqlConnection(string connectionString)
        {
            Logger.Debug(string.Format("Проверка соединения {0}", Utils.GetConnParams(connectionString)));
            try
            {
                //Пытаемся подключиться
                using (SqlConnection dbConnection = new SqlConnection(connectionString))
                {
                    // Пытаемся подключиться
                    dbConnection.Open();
                    dbConnection.Close();
                    Logger.Debug("Соединение установлено. " + Utils.GetConnParams(connectionString));
                    return new SqCnTrOb("SUCCESS", string.Empty);
                }
            }
            catch (SqlException ex)
            {
                Logger.Error(string.Format("Не удалось установить соединение [{0}]", Utils.CleanConnectionString(connectionString)), ex);
                // Any other SqlException number is reported as "FAILED"; non-SQL exceptions below
                // also map to "FAILED".
                if (ex.Number == 18456) /// 18456- User ID hasn't permission
                {
                    return new SqCnTrOb("LOGIN FAILED", ex.Message);
                }
                return new SqCnTrOb("FAILED", ex.Message);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Ошибка при попытке соединения [{0}].", Utils.CleanConnectionString(connectionString)), ex);
                return new SqCnTrOb("FAILED", ex.Message);
            }
        }

    }

    /// <summary>
    /// Результат проверки SQL соединения
    /// </summary>
    public struct SqCnTrOb
    {
        public string Rt;// Результат
        public string Er;// Сообщение об ошибке

        /// <summary>
        /// Internal, so outside this assembly the struct can only be obtained from these methods or
        /// as a default value with null fields.
        /// </summary>
        internal SqCnTrOb(string result, string errorMessage)
        {
            Rt = result;
            Er = errorMessage;
        }
    }
    
}
